using System;

namespace Assets.Scripts.UnityHelpers
{
    /// <summary>
    /// Hands every message box to the Implementation the game sets at start-up.
    /// </summary>
    internal static class MessageBox
    {
        public static MessageBoxShowDelegate Implementation { get; set; }

        public static void Show(string text)
        {
            Show(text, null);
        }

        public static void Show(string text, Action okAction)
        {
            Show(text, okAction, MessageBoxButtons.Ok);
        }

        public static void Show(string text, Action okAction, MessageBoxButtons buttons)
        {
            Show(text, okAction, buttons, null);
        }

        /// <summary>
        /// With cancelIsOk, closing the box without its buttons runs the ok action too.
        /// </summary>
        public static void Show(string text, Action okAction, MessageBoxButtons buttons, bool cancelIsOk)
        {
            Show(text, okAction, buttons, cancelIsOk ? okAction : null);
        }

        public static void Show(string text, Action okAction, MessageBoxButtons buttons, Action cancelAction)
        {
            Implementation(new MessageBoxShowData { Text = text, OkAction = okAction, CancelAction = cancelAction, Buttons = buttons });
        }
    }
}
