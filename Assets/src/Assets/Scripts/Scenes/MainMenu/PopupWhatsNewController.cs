/*
 * Shows a popup of release notes once per content version. ShowIfNeeded compares the version in
 * the content database's AppSettings with the one kept in PlayerPrefs. If they differ and notes
 * exist for the current language, it records the version and opens the popup, creating it from a
 * Resources prefab if none is in the scene. Awake hides the window and binds both the blocker and
 * the OK button to close it.
 */
using Assets.Scripts.UnityHelpers;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.SQLite;
using UnityEngine;

namespace Assets.Scripts.Scenes.MainMenu
{
    internal class PopupWhatsNewController : MonoBehaviour
    {
        private GameObject _ec;
        private GameObject _text;

        /// <summary>
        /// Searches the scene for a controller, instantiates the prefab if none is found, then
        /// searches again and returns that result.
        /// </summary>
        public static PopupWhatsNewController Instance
        {
            get
            {
                var instance = FindObjectOfType<PopupWhatsNewController>();
                if (instance == null)
                {
                    var go = Resources.Load<GameObject>("Windows/PopupWhatsNewCanvas");
                    Instantiate(go);
                }

                return FindObjectOfType<PopupWhatsNewController>();
            }
        }

        private void Awake()
        {
            _ec = GOHelper.FindSingle(gameObject, "EnabledContainer");
            _text = GOHelper.FindSingle(_ec, "Window/DescriptionViewArea/Text");
            GameObject blocker = GOHelper.FindSingle(_ec, "Blocker");
            GameObject btnOk = GOHelper.FindSingle(_ec, "Window/btnOk");
            blocker.OnClick(o => Close());
            btnOk.OnClick(o => Close());
            _ec.SetActive(false);
        }

        /// <summary>
        /// The version is stored before showing, so the popup appears once per version even if it
        /// is closed at once. When no notes exist, nothing is stored and the check repeats on the
        /// next launch. Example: stored 1.2 and content 1.3 with notes shows the popup and stores
        /// 1.3.
        /// </summary>
        public static void ShowIfNeeded()
        {
            string lastShown = PlayerPrefs.GetString("WhatsNewShownForVersion") ?? string.Empty;
            string currentVersion = GetStringVersion();

            if (lastShown == currentVersion)
                return;

            string whatsNew = GetWhatsNew();
            if (string.IsNullOrEmpty(whatsNew))
                return;

            PlayerPrefs.SetString("WhatsNewShownForVersion", currentVersion);
            PlayerPrefs.Save();

            Instance.ShowIsNededCore(whatsNew);
        }

        /// <summary>
        /// Takes the first row for the current language. No row yields an empty string, which
        /// ShowIfNeeded treats as nothing to show.
        /// </summary>
        private static string GetWhatsNew()
        {
            using (SQLiteConnection conn = DBHelper.ContentDB.Open())
            {
                using (SQLiteCommand command = conn.CreateCommand("SELECT * FROM WhatsNewLang WHERE LanguageId = @languageId", "@languageId", GlobalSettings.Language.Id))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                            return reader.GetValue<string>("Description");
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Falls back to "None" when AppSettings has no Version row, so the value still compares
        /// equal from one launch to the next.
        /// </summary>
        public static string GetStringVersion()
        {
            using (SQLiteConnection conn = DBHelper.ContentDB.Open())
            {
                using (SQLiteCommand command = conn.CreateCommand("SELECT * FROM AppSettings WHERE Name = 'Version'"))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                            return reader.GetValue<string>("Value");
                    }
                }
            }
            return ("None");
        }

        private void ShowIsNededCore(string text)
        {
            _text.SetText(text);
            _ec.SetActive(true);
        }

        private void Close()
        {
            _ec.SetActive(false);
        }
    }
}
