using System;

namespace Assets.Scripts.Tutorial.Steps
{
    /// <summary>
    /// A step receives the previous step's ending state, or null when that state is not relevant.
    /// </summary>
    internal interface ITutorialStep
    {
        /// <summary>
        /// Start this step. Call endCallback when player finishes this task.
        /// </summary>
        /// <param name="endCallback">Arguments: ending state. This will be used for next step. Null if state is not relevant.</param>
        void Start(Action<object> endCallback, object state);
    }
}
