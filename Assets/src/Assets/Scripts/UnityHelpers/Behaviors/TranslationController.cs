/*
 * Fills the UI Text on the same GameObject with the translation for the key in Id. RefreshTexts
 * re-applies this to all active controllers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UnityHelpers.Behaviors
{
    internal class TranslationController
        : MonoBehaviour
    {
        public string Id;

        private Text _uiText;

        private void Start()
        {
            _uiText = gameObject.GetComponent<Text>();
            ApplyTranslation();
        }

        /// <summary>
        /// Does nothing without a Text component. An empty Id shows a visible warning instead of a
        /// lookup.
        /// </summary>
        private void ApplyTranslation()
        {
            if (_uiText == null)
                return;

            if (string.IsNullOrEmpty(Id))
                _uiText.text = "Id missing for TranslationController!";
            else
                _uiText.text = TranslationHelper.GetText(Id);
        }

        /// <summary>
        /// Finds active controllers through a scene search, so objects that are inactive at the
        /// time are not updated.
        /// </summary>
        public static void RefreshTexts()
        {
            foreach (TranslationController ctrl in FindObjectsOfType<TranslationController>())
                ctrl.ApplyTranslation();
        }
    }
}
