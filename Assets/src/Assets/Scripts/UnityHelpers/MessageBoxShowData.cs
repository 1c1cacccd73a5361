/*
 * Data for showing one message box: its text, its buttons and the actions for OK and Cancel.
 */
using System;

namespace Assets.Scripts.UnityHelpers
{
    internal class MessageBoxShowData
    {
        public string Text { get; set; }
        public Action OkAction { get; set; }
        public Action CancelAction { get; set; }
        public MessageBoxButtons Buttons { get; set; }
    }
}
