/*
 * Builds a throwaway SQLite table of ability texts and checks how ObjectTextCache resolves them
 * while the global language is Russian. Ability 1 has rows for language ids 1 and 2, and ability 2
 * has only a row for id 1. The cache must return the Russian row when one exists, otherwise the
 * English row, and an empty string for a missing column or id. Dispose puts the global language
 * back to English and deletes the temporary folder.
 */
using System;
using System.IO;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.SQLite;
using Xunit;

namespace Tests.CommonTypes
{
	[Collection("GlobalState")]
	public class ObjectTextCacheTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own temporary folder.
		/// </summary>
		private readonly string _folder = Directory.CreateTempSubdirectory("texts").FullName;

		public void Dispose()
		{
			GlobalSettings.Language = Language.English;
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void ReadsTheCurrentLanguageAndFallsBackToEnglish()
		{
			var db = SQLiteDB.Create(Path.Combine(_folder, "content.sqlite3"));
			using(var connection = db.Open())
			{
				foreach(var sql in new[]
				{
					"CREATE TABLE AbilitiesLang(Id INTEGER, LanguageId INTEGER, Name TEXT, Description TEXT)",
					"INSERT INTO AbilitiesLang VALUES(1, 1, 'Fireball', 'Burns')",
					"INSERT INTO AbilitiesLang VALUES(1, 2, 'Огненный шар', 'Жжёт')",
					"INSERT INTO AbilitiesLang VALUES(2, 1, 'Heal', 'Heals')",
				})
				{
					using(var command = connection.CreateCommand(sql))
					{
						command.ExecuteNonQuery();
					}
				}
			}

			GlobalSettings.Language = Language.Russian;
			var translated = ObjectTextCache.Create(db, 1, "AbilitiesLang");
			// Ability 2 has only a language 1 row, which is the row the cache falls back to.
			var englishOnly = ObjectTextCache.Create(db, 2, "AbilitiesLang");

			Assert.Equal("Огненный шар", translated.Get("Name"));
			Assert.Equal("Жжёт", translated.Get("Description"));
			Assert.Equal("Heal", englishOnly.Get("Name"));
			// A missing column or an unknown id gives an empty string, not null.
			Assert.Equal(string.Empty, englishOnly.Get("Missing"));
			Assert.Equal(string.Empty, ObjectTextCache.Create(db, 3, "AbilitiesLang").Get("Name"));
		}
	}
}
