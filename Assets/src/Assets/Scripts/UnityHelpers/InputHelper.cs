using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UnityHelpers
{
    public static class InputHelper
    {
        /// <summary>
        /// Typed text goes into an enabled InputField on the text object itself.
        /// </summary>
        public static void RegisterForHelperInput(GameObject inputGO)
        {
            var inputField = inputGO.GetComponents<InputField>().FirstOrDefault() ?? inputGO.AddComponent<InputField>();
            inputField.enabled = true;
        }
    }
}
