/*
 * Checks the localized content database against the static catalogue: every ability, card and
 * attribute must have English text, and spot checks compare known names. Each ability tooltip is
 * also formatted with the number of arguments the battle code supplies, so a missing or extra
 * placeholder fails the test. The test runs in the GlobalState collection, so it never runs
 * alongside the other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using Xunit;

namespace Tests.CardGame
{
	[Collection("GlobalState")]
	public class ContentTests
	{
		[Fact]
		public void EveryCatalogueIdHasEnglishTextsAndTooltipsTakeTheirArguments()
		{
			var db = DBHelper.ContentDB;
			var abilities = new AbilityCollection(db);
			var templates = new CardTemplateClientCollection(db);
			var attributes = new CardAttributeCollection(db);

			Assert.Null(abilities.GetById(999));
			Assert.Null(templates.GetById(999));
			Assert.Equal("Fireball", abilities.GetById(146).Name);
			Assert.Equal("Mage", abilities.GetById(146).ClassText);
			Assert.Equal("Militia", templates.GetById(101).Name);
			Assert.All(AbilityTemplate.GetAll(), a => Assert.NotEmpty(abilities.GetById(a.Id).Name));
			Assert.All(CardTemplate.GetAll(), t => Assert.NotEmpty(templates.GetById(t.Id).Description));
			Assert.All(Enum.GetValues<CardAttributes>(), a => Assert.NotEmpty(attributes.GetById(a).Name));

			// Maps an ability id to the number of format arguments its battle tooltip receives.
			var tooltipArguments = new Dictionary<int, int>
			{
				{ 2, 4 }, { 6, 4 }, { 9, 3 }, { 16, 4 }, { 27, 3 }, { 43, 4 }, { 44, 2 }, { 48, 3 }, { 53, 4 }, { 89, 4 }, { 104, 4 }, { 108, 2 }, { 118, 3 }, { 146, 4 }
			};
			// The keys must be exactly the catalogue's ability ids below 251, in order, so adding
			// an ability in that range means adding it here too.
			Assert.Equal(AbilityTemplate.GetAll().Select(a => a.Id).Where(id => id < 251), tooltipArguments.Keys.OrderBy(id => id));
			foreach(var pair in tooltipArguments)
			{
				var ability = abilities.GetById(pair.Key);
				// The tooltip must use the highest index, for example "{3}" when there are 4
				// arguments. Formatting with that many values throws FormatException if a higher
				// index appears.
				Assert.Contains("{" + (pair.Value - 1) + "}", ability.BattleDescription);
				string.Format(CultureInfo.InvariantCulture, ability.BattleDescription, Enumerable.Range(0, pair.Value).Cast<object>().ToArray());
				// Description is formatted with Damage alone, so it may use only {0}.
				string.Format(ability.Description, ability.Damage);
			}

		}
	}
}
