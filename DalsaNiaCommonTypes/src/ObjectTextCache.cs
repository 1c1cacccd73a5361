/*
 * Lazily loads one object's localized text columns from a table with a row per object id and
 * language, then serves them by column name for the current global language. Once a load
 * completes, _hasTexts records it, hit or miss, so that language is not queried again by this
 * instance. A language with no row falls back to English.
 */
using System.Collections.Generic;
using System.Linq;
using DalsaNia.CommonTypes.DB;

namespace DalsaNia.CommonTypes
{
	public class ObjectTextCache
	{
		private ISqlDB _db;
		private int _id;
		private string _languageTable;

		private Dictionary<Language, Dictionary<string, string>> _texts = new Dictionary<Language, Dictionary<string, string>>();
		private Dictionary<Language, bool> _hasTexts = new Dictionary<Language, bool>();

		private ObjectTextCache(ISqlDB db, int id, string languageTableName)
		{
			_id = id;
			_languageTable = languageTableName;
			_db = db;
		}

		public static ObjectTextCache Create(ISqlDB db, int id, string languageTableName)
		{
			return new ObjectTextCache(db, id, languageTableName);
		}
			
		public string Get(string columnName)
		{
			var language = GlobalSettings.Language;

			if(!_hasTexts.ContainsKey(language))
			{
				LoadLanguage(language);
			}

			// Example: current language Russian with no Russian row sets _hasTexts[Russian] false,
			// so English is loaded and its text returned; if English also has no row the result is
			// an empty string.
			if(!_hasTexts[language] && language != Language.English)
			{
				language = Language.English;
			}

			if(!_hasTexts.ContainsKey(language))
			{
				LoadLanguage(language);
			}

			return GetTextCore(language, columnName);
		}

		private void LoadLanguage(Language language)
		{
			using(var connection = _db.Open())
			using(var command = connection.CreateCommand(string.Format("SELECT * FROM {0} WHERE Id = @id AND LanguageId = @language", _languageTable),
				"@id", _id, "@language", language.Id))
			using(var dataReader = command.ExecuteReader())
			{
				// Only the first matching row is read; every column except Id and LanguageId is
				// kept as text under its column name.
				if(dataReader.Read())
				{
					_hasTexts[language] = true;

					Dictionary<string, string> texts;
					if(!_texts.TryGetValue(language, out texts))
					{
						texts = new Dictionary<string, string>();
						_texts.Add(language, texts);
					}

					foreach(var columnName in dataReader.GetColumnNames().Where(c => c != "Id" && c != "LanguageId"))
					{
						texts[columnName] = dataReader.GetValue<string>(columnName);
					}
				}
				else
				{
					_hasTexts[language] = false;
				}
			}
		}

		private string GetTextCore(Language language, string columnName)
		{
			Dictionary<string, string> texts;
			if(!_texts.TryGetValue(language, out texts))
			{
				return string.Empty;
			}

			string text;
			if(!texts.TryGetValue(columnName, out text))
			{
				return string.Empty;
			}

			return text;
		}
	}
}
