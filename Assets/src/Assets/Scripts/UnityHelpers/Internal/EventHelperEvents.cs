/*
 * Five event kinds: an object click and four camera actions.
 */
namespace Assets.Scripts.UnityHelpers.Internal
{
    public enum EventHelperEvents
    {
        ObjectClick,
        CameraZoom,
        CameraPreDrag,
        CameraDrag,
        CameraRotation
    }
}
