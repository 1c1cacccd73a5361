using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using DalsaNia.CommonTypes.SQLite;
using Xunit;

namespace Tests.CardGame
{
	[Collection("GlobalState")]
	public class ContentTests : IDisposable
	{
		private readonly string _folder = Directory.CreateTempSubdirectory("content").FullName;

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		internal static SQLiteDB LoadContentDB(string folder)
		{
			var db = SQLiteDB.Create(Path.Combine(folder, "content.sqlite3"));
			using(var connection = db.Open())
			{
				var statement = new StringBuilder();
				foreach(var line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ContentDB.sql")))
				{
					statement.AppendLine(line);
					if(line.TrimEnd().EndsWith(";"))
					{
						using(var command = connection.CreateCommand(statement.ToString()))
						{
							command.ExecuteNonQuery();
						}
						statement.Clear();
					}
				}
			}
			return db;
		}

		[Fact]
		public void EveryCatalogueIdHasEnglishTextsAndTooltipsTakeTheirArguments()
		{
			var db = LoadContentDB(_folder);
			var abilities = new AbilityCollection(db);
			var templates = new CardTemplateClientCollection(db);
			var attributes = new CardAttributeCollection(db);

			Assert.Null(abilities.GetById(999));
			Assert.Null(templates.GetById(999));
			Assert.Equal("Fireball", abilities.GetById(146).Name);
			Assert.Equal("Mage", abilities.GetById(146).ClassText);
			Assert.Equal(20, abilities.GetById(146).SellPrice);
			Assert.Equal("Militia", templates.GetById(101).Name);
			Assert.Same(CardTemplate.GetById(101), templates.GetById(101).Template);
			Assert.All(AbilityTemplate.GetAll(), a => Assert.NotEmpty(abilities.GetById(a.Id).Name));
			Assert.All(CardTemplate.GetAll(), t => Assert.NotEmpty(templates.GetById(t.Id).Description));
			Assert.All(Enum.GetValues<CardAttributes>(), a => Assert.NotEmpty(attributes.GetById(a).Name));

			var tooltipArguments = new Dictionary<int, int>
			{
				{ 2, 4 }, { 6, 4 }, { 9, 3 }, { 16, 4 }, { 27, 3 }, { 43, 4 }, { 44, 2 }, { 48, 3 }, { 53, 4 }, { 89, 4 }, { 104, 4 }, { 108, 2 }, { 118, 3 }, { 146, 4 }
			};
			Assert.Equal(AbilityTemplate.GetAll().Select(a => a.Id).Where(id => id < 251), tooltipArguments.Keys.OrderBy(id => id));
			foreach(var pair in tooltipArguments)
			{
				var ability = abilities.GetById(pair.Key);
				Assert.Contains("{" + (pair.Value - 1) + "}", ability.BattleDescription);
				string.Format(CultureInfo.InvariantCulture, ability.BattleDescription, Enumerable.Range(0, pair.Value).Cast<object>().ToArray());
				string.Format(ability.Description, ability.Damage);
			}

		}
	}
}
