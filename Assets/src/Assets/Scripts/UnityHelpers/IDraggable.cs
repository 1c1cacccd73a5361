namespace Assets.Scripts.UnityHelpers
{
    /// <summary>
    /// Every phase receives ControllerDragEventArgs. Only DragStart returns a value, and that value
    /// decides whether the drag goes ahead.
    /// </summary>
    public interface IDraggable
    {
        /// <summary>
        /// Triggered when drag operation must start.
        /// </summary>
        /// <returns>true if we can start dragging. Drag operation is cancelled by return false.</returns>
        bool DragStart(ControllerDragEventArgs args);

        /// <summary>
        /// Triggered when drag operation is take place.
        /// </summary>
        void DragMove(ControllerDragEventArgs args);

        /// <summary>
        /// Triggered when drag operation end.
        /// </summary>
        void DragEnd(ControllerDragEventArgs args);
    }
}
