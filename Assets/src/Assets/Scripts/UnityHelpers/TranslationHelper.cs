/*
 * Looks up GUI text by id for GlobalSettings.Language, falls back to English, and can format the
 * result with arguments. Each lookup checks a per-language in-memory cache first. Only on a miss
 * does it query the GuiTextsLang table in TranslationDB, and it caches the answer even when no row
 * exists, so each id and language pair reaches the database once. TranslationDB must be set before
 * lookups, or a fixed notice is returned in place of text.
 */
using System.Collections.Generic;
using System.Globalization;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.DB;

// ReSharper disable once CheckNamespace
namespace Assets.Scripts.UnityHelpers
{
    internal class TranslationHelper
    {
        private static Dictionary<Language, Dictionary<string, string>> _translations = new Dictionary<Language, Dictionary<string, string>>();
        public static DalsaNia.CommonTypes.DB.ISqlDB TranslationDB { get; set; }

        public static string GetText(string id, params object[] formatArgs)
        {
            var text = GetText(id);
            // The text may be one of the fixed notices, and it is formatted like any other text.
            return string.Format(CultureInfo.InvariantCulture, text, formatArgs);
        }

        public static string GetText(string id)
        {
            if (TranslationDB == null)
                return "Translation database is not initialized.";

            var text = GetText(id, GlobalSettings.Language);
            if (!string.IsNullOrEmpty(text))
                return text;

            // An empty translation counts as missing, so an empty row in the current language also
            // falls back to English.
            if (GlobalSettings.Language != Language.English)
                text = GetText(id, Language.English);

            if (string.IsNullOrEmpty(text))
                return string.Format(CultureInfo.InvariantCulture, "Translation missing for '{0}'.", id);

            return text;
        }

        private static string GetText(string id, Language language)
        {
            Dictionary<string, string> languageTranslations;
            if (!_translations.TryGetValue(language, out languageTranslations))
            {
                languageTranslations = new Dictionary<string, string>();
                _translations.Add(language, languageTranslations);
            }

            string text;
            if (!languageTranslations.TryGetValue(id, out text))
            {
                using (var connection = TranslationDB.Open())
                using (var command = connection.CreateCommand("SELECT * FROM GuiTextsLang WHERE Id = @id AND LanguageId = @languageId",
                    "@id", id,
                    "@languageId", language.Id))
                using (var reader = command.ExecuteReader())
                    if (reader.Read())
                        text = reader.GetValue<string>("Text");

                // Caching an empty string for a missing row stops repeated queries for that id.
                if (text == null)
                    text = string.Empty;

                languageTranslations.Add(id, text);
            }

            return text;
        }
    }
}
