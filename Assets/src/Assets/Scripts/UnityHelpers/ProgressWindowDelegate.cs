/*
 * Handler signature taking a task, an exception-receiving completion callback and an error-message
 * flag.
 */
using System;

namespace Assets.Scripts.UnityHelpers
{
    internal delegate void ProgressWindowDelegate(Action task, Action<Exception> completed, bool showMessageOnError);
}
