/*
 * Checks the static game catalogue (card and ability templates, experience curves, attribute
 * values, prices, shop products and chests) for structural rules and for values that grow as they
 * should. Every check reads the catalogue through the static GetAll and GetById calls, so the
 * tests need no setup and no database. The small in-memory Card drives AttributeValueCalculator.
 * AssertIncreasing is the shared check: a curve is sampled over a range of levels, rarities or
 * merge levels and must rise strictly at every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using CardGame.SharedClientServer.ChestItems;
using Xunit;

namespace Tests.CardGame
{
	public class CatalogueTests
	{
		/// <summary>
		/// Minimal IUserCardSimple whose spent points come from a dictionary the test fills. It has
		/// no perk ability (-1), no points left to spend and no pending evolution.
		/// </summary>
		private class Card : IUserCardSimple
		{
			public Dictionary<CardAttributes, int> Points = new Dictionary<CardAttributes, int>();
			public int TemplateId { get; set; }
			public int LocalLevel { get; set; } = 1;
			public Rarities Rarity { get; set; } = Rarities.Standard;
			public int MergeLevel { get; set; }
			public int PerkAbilityId { get { return -1; } }
			public int PointsToSpend { get { return 0; } }
			public bool EvolutionPending { get { return false; } }
			/// <summary>
			/// TryGetValue leaves points at 0 for an attribute the test never set, so unset
			/// attributes count as no spent points.
			/// </summary>
			public int GetSpentPoints(CardAttributes attribute) { int points; Points.TryGetValue(attribute, out points); return points; }
		}

		/// <summary>
		/// The three attributes whose curves are checked for every template.
		/// </summary>
		private static readonly CardAttributes[] _cardAttributes = { CardAttributes.Attack, CardAttributes.Defence, CardAttributes.Health };

		/// <summary>
		/// Each value must be strictly greater than the one before it, so [1, 2, 2] fails at index
		/// 2. On failure the message lists the whole sequence. A single value passes trivially, but
		/// an empty sequence gives Enumerable.Range a count of -1, and Range throws.
		/// </summary>
		private static void AssertIncreasing(IEnumerable<float> values)
		{
			var array = values.ToArray();
			Assert.All(Enumerable.Range(1, array.Length - 1), i => Assert.True(array[i] > array[i - 1], string.Join(", ", array)));
		}

		[Fact]
		public void EveryRaceAndClassHasOneHeroAndEveryBaseCardTwoEvolutions()
		{
			// For every race, each of the three classes has exactly one hero, only the Warrior
			// hero is the strength hero, and some consumable ability exists for the class.
			foreach(Races race in Enum.GetValues(typeof(Races)))
			{
				foreach(var cardClass in new[] { CardClasses.Warrior, CardClasses.Mage, CardClasses.Healer })
				{
					var hero = Assert.Single(CardTemplate.GetAll(), t => t.IsHero && t.Race == race && t.CardClass == cardClass);
					Assert.Equal(cardClass == CardClasses.Warrior, hero.IsStrengthHero);
					Assert.Contains(AbilityTemplate.GetAll(), a => a.IsConsumable && a.CardClass == cardClass);
				}

				// Each race has exactly one non-hero card that is not evolved. Both of its
				// evolutions must be evolved, of the same race, have no further evolution
				// (EvolvesTo1 is null) and have a higher global level.
				var baseCard = Assert.Single(CardTemplate.GetAll(), t => t.Race == race && !t.IsHero && !t.IsEvolved);
				Assert.All(new[] { baseCard.EvolvesTo1, baseCard.EvolvesTo2 }, e => Assert.True(e.IsEvolved && e.Race == race && e.EvolvesTo1 == null && e.GlobalLevel > baseCard.GlobalLevel));
			}
			// Every ability id that a card references must resolve, and id 0 must resolve to no
			// card.
			Assert.All(CardTemplate.GetAll().SelectMany(t => t.AbilityIds), id => Assert.NotNull(AbilityTemplate.GetById(id)));
			Assert.Null(CardTemplate.GetById(0));
		}

		[Fact]
		public void ExperienceIsCumulativeAndGrowsWithLevelRarityAndEvolution()
		{
			// Experience is cumulative. Level 1 costs nothing, and the total to reach each of
			// levels 1 to 20 rises strictly.
			Assert.Equal(0, CardTemplate.GetHeroExperienceForLevel(1));
			AssertIncreasing(Enumerable.Range(1, 20).Select(l => (float)CardTemplate.GetHeroExperienceForLevel(l)));
			foreach(var template in CardTemplate.GetAll().Where(t => !t.IsHero))
			{
				// For each non-hero template, level 1 costs 0, the cost rises over its local
				// levels, and at level 2 it rises across rarities 1 to 6, cast from int.
				Assert.Equal(0, CardTemplate.GetExperienceForLevel(template.GlobalLevel, 1, Rarities.Standard, template.IsEvolved));
				AssertIncreasing(Enumerable.Range(1, template.MaxLocalLevel).Select(l => (float)CardTemplate.GetExperienceForLevel(template.GlobalLevel, l, Rarities.Standard, template.IsEvolved)));
				AssertIncreasing(Enumerable.Range(1, 6).Select(r => (float)CardTemplate.GetExperienceForLevel(template.GlobalLevel, 2, (Rarities)r, template.IsEvolved)));
			}
			// The same level costs more on an evolved card of global level 2 than on an unevolved
			// card of global level 1.
			Assert.True(CardTemplate.GetExperienceForLevel(2, 2, Rarities.Standard, true) > CardTemplate.GetExperienceForLevel(1, 2, Rarities.Standard, false));
		}

		[Fact]
		public void AttributesAndCardPricesGrowWithLevelRarityAndMergeLevel()
		{
			foreach(var template in CardTemplate.GetAll())
			{
				foreach(var attribute in _cardAttributes)
				{
					// Each attribute rises with local level, with rarities 1 to 6 and with merge
					// levels 0 to 4. Rarities.Invalid must give the same value as Standard.
					AssertIncreasing(Enumerable.Range(1, template.MaxLocalLevel).Select(l => template.GetAttributeValue(attribute, l, 0, Rarities.Standard)));
					AssertIncreasing(Enumerable.Range(1, 6).Select(r => template.GetAttributeValue(attribute, 1, 0, (Rarities)r)));
					AssertIncreasing(Enumerable.Range(0, 5).Select(m => template.GetAttributeValue(attribute, 1, m, Rarities.Standard)));
					Assert.Equal(template.GetAttributeValue(attribute, 1, 0, Rarities.Standard), template.GetAttributeValue(attribute, 1, 0, Rarities.Invalid));
				}
				// The upgrade price rises with local level, and the sell price rises with merge
				// level.
				AssertIncreasing(Enumerable.Range(1, template.MaxLocalLevel).Select(l => (float)template.GetUpgradePrice(l, Rarities.Standard)));
				AssertIncreasing(Enumerable.Range(0, 5).Select(m => (float)template.GetSellPrice(1, m, Rarities.Standard)));
			}

			// A non-hero card with 5 Strength points gets exactly the template's Attack for its
			// level, merge level and rarity, so those spent points do not show in its Attack.
			var unit = new Card { TemplateId = 101, LocalLevel = 2, Rarity = Rarities.Rare, MergeLevel = 1 };
			unit.Points[CardAttributes.Strength] = 5;
			Assert.Equal(CardTemplate.GetById(101).GetAttributeValue(CardAttributes.Attack, 2, 1, Rarities.Rare), AttributeValueCalculator.GetAttributeValue(CardAttributes.Attack, CardClasses.Warrior, unit));
		}

		[Fact]
		public void HeroAttributesGainPerSpentPointByClass()
		{
			// Baselines for template 11 are read before any points are set. GetSpentPoints reads
			// the dictionary on every call, so later changes show up in later calls.
			var hero = new Card { TemplateId = 11 };
			var attack = AttributeValueCalculator.GetAttributeValue(CardAttributes.Attack, CardClasses.Warrior, hero);
			var strength = AttributeValueCalculator.GetAttributeValue(CardAttributes.Strength, CardClasses.Warrior, hero);
			var critical = AttributeValueCalculator.GetAttributeValue(CardAttributes.CriticalChances, CardClasses.Warrior, hero);

			// After 3 Strength points, Strength rises by exactly 3, and each attribute rises by 3
			// times its per-point gain. Critical chance is compared to 3 decimal places because it
			// is fractional.
			hero.Points[CardAttributes.Strength] = 3;
			var gains = AttributeValueCalculator.GetGainsPerPoint(CardClasses.Warrior, CardAttributes.Strength).ToDictionary(g => g.CardAttribute, g => g.Value);
			Assert.Equal(strength + 3, AttributeValueCalculator.GetAttributeValue(CardAttributes.Strength, CardClasses.Warrior, hero));
			Assert.Equal(attack + 3 * gains[CardAttributes.Attack], AttributeValueCalculator.GetAttributeValue(CardAttributes.Attack, CardClasses.Warrior, hero));
			Assert.Equal(critical + 3 * gains[CardAttributes.CriticalChances], AttributeValueCalculator.GetAttributeValue(CardAttributes.CriticalChances, CardClasses.Warrior, hero), 3);

			// A Mage gains nothing from Strength, while Agility, Stamina and Luck give every class
			// at least one gain.
			Assert.Empty(AttributeValueCalculator.GetGainsPerPoint(CardClasses.Mage, CardAttributes.Strength));
			foreach(var cardClass in new[] { CardClasses.Warrior, CardClasses.Mage, CardClasses.Healer })
			{
				Assert.All(new[] { CardAttributes.Agility, CardAttributes.Stamina, CardAttributes.Luck }, a => Assert.NotEmpty(AttributeValueCalculator.GetGainsPerPoint(cardClass, a)));
			}
		}

		[Fact]
		public void ShopOffersEveryKindInBothModesWithPricesRisingByHeroLevel()
		{
			// Single-player and multiplayer products are checked separately. Each mode needs a
			// real-money coin pack, a chest, a hero reset, consumable abilities and a card locked
			// above hero level 1. Every coin-priced product must cost more at each hero level from
			// 1 to 20.
			foreach(var isMultiplayer in new[] { false, true })
			{
				var products = PurchaseType.GetAll().Where(p => p.IsMultiplayer == isMultiplayer).ToArray();
				Assert.Contains(products, p => p.IsRealMoney && p.Coins > 0);
				Assert.Contains(products, p => p.ChestType != null);
				Assert.Contains(products, p => p.ResetHero);
				Assert.Contains(products, p => p.ConsumableAbilitiesCount > 0);
				Assert.Contains(products, p => p.CardTemlate != null && p.MinHeroLevel > 1);
				Assert.All(products.Where(p => !p.IsRealMoney), p => AssertIncreasing(Enumerable.Range(1, 20).Select(l => (float)p.GetCoinPrice(l))));
			}
			// Product ids are unique, GetById returns the same instance that GetAll lists, an
			// unknown id gives null, and the ad reward rises with hero level.
			Assert.Equal(PurchaseType.GetAll().Count(), PurchaseType.GetAll().Select(p => p.Id).Distinct().Count());
			Assert.All(PurchaseType.GetAll(), p => Assert.Same(p, PurchaseType.GetById(p.Id)));
			Assert.Null(PurchaseType.GetById("none"));
			AssertIncreasing(Enumerable.Range(1, 20).Select(l => (float)PurchaseType.GetAdViewReward(l)));
		}

		[Fact]
		public void ChestHoldsFiveValidItemsOfTheHerosRaceAndClass()
		{
			// 50 chests of 5 items each give 250 random items, enough for every item type to
			// appear. The set records which types showed up.
			var types = new HashSet<ChestItemTypes>();
			for(int n = 0; n < 50; n++)
			{
				var chest = Chest.Create(Races.Elf, CardClasses.Healer);
				foreach(var item in Enumerable.Range(0, 5).Select(chest.GetItem))
				{
					types.Add(item.Type);
					// Only the three known item kinds get content checks. Spells must belong to
					// the Healer class and either be random or all repeat FirstAbilityId. Cards
					// must be Elf non-heroes of at least Standard rarity.
					switch(item)
					{
						case CoinsChestItem coins:
							Assert.True(coins.Coins > 0);
							break;
						case SpellsChestItem spells:
							Assert.True(spells.Count > 0);
							Assert.All(spells.AbilityIds, id => Assert.Equal(CardClasses.Healer, AbilityTemplate.GetById(id).CardClass));
							Assert.True(spells.IsRandom || spells.AbilityIds.All(id => id == spells.FirstAbilityId));
							break;
						case CardChestItem card:
							Assert.True(card.Template.Race == Races.Elf && !card.Template.IsHero && card.Rarity >= Rarities.Standard);
							break;
					}
				}
			}
			// Exactly three distinct item types must appear across all the draws.
			Assert.Equal(3, types.Count);
		}
	}
}
