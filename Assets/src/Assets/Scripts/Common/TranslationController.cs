using Assets.Scripts.UnityHelpers;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Common
{
    public class TranslationController : MonoBehaviour
    {
        public string ObjectId;
        public string Token;

        // Use this for initialization
        void Start()
        {
            string text = GetTranslation(ObjectId, Token);
            if (string.IsNullOrEmpty(text))
                return;

            GOHelper.SetText(gameObject, text);
        }

        public static string GetTranslation(string token)
        {
            return GetTranslation(null, token);
        }

        /// <summary>
        /// Looks up the text of the key "objectId.token". Without objectId the active scene decides
        /// the prefix: scene "Menu" and token "Title" give the text of "KGuiTextSceneMenu.Title".
        /// </summary>
        public static string GetTranslation(string objectId, string token)
        {
            if (string.IsNullOrEmpty(objectId))
                objectId = "KGuiTextScene" + SceneManager.GetActiveScene().name;
            return TranslationHelper.GetText(objectId + "." + token);
        }
    }
}
