/*
 * Builds the static card catalogue once. The static constructor adds three heroes per race and
 * twelve listed cards. It then links each race's card race*100+1 to the next two ids as its
 * evolutions and raises those evolutions' level values. Instances expose base attributes plus
 * formulas for attribute values, experience thresholds and coin prices. These formulas scale with
 * global level, local level, rarity and merge level.
 */
using System;
using System.Collections.Generic;
using CardGame.BattleEngine;
using DalsaNia.CommonTypes;

namespace CardGame.SharedClientServer
{
	public class CardTemplate
	{
		/// <summary>
		/// Keyed by id and sorted, so GetAll yields templates in ascending id order.
		/// </summary>
		private static readonly SortedDictionary<int, CardTemplate> _templates = new SortedDictionary<int, CardTemplate>();

		/// <summary>
		/// Base values: Attack, Defence and Health for every card, plus the hero stats that AddHero
		/// sets.
		/// </summary>
		private readonly Dictionary<CardAttributes, float> _attributes = new Dictionary<CardAttributes, float>();

		public int Id { get; private set; }
		public Races Race { get; private set; }
		public CardClasses CardClass { get; private set; }
		public bool IsHero { get; private set; }
		public bool IsStrengthHero { get { return IsHero && CardClass == CardClasses.Warrior; } }
		public bool IsEvolved { get; private set; }
		public int GlobalLevel { get; private set; }
		public int MaxLocalLevel { get; private set; }
		public CardTemplate EvolvesTo1 { get; private set; }
		public CardTemplate EvolvesTo2 { get; private set; }
		public IEnumerable<int> AbilityIds { get; private set; }

		static CardTemplate()
		{
			foreach(Races race in Enum.GetValues(typeof(Races)))
			{
				// Hero ids are race*10 plus 1 to 3; for example, race value 2 gives 21, 22 and 23.
				int id = (int)race * 10;
				AddHero(id + 1, race, CardClasses.Warrior, 24, 14, 160, 43, 27);
				AddHero(id + 2, race, CardClasses.Mage, 26, 10, 130, 89, 53);
				AddHero(id + 3, race, CardClasses.Healer, 18, 12, 150, 9, 48);
			}

			Add(101, Races.Human, CardClasses.Warrior, 22, 12, 100, 43);
			Add(102, Races.Human, CardClasses.Warrior, 28, 18, 140, 43, 27);
			Add(103, Races.Human, CardClasses.Warrior, 32, 10, 110, 2, 6);
			Add(201, Races.Orc, CardClasses.Warrior, 24, 11, 110, 43);
			Add(202, Races.Orc, CardClasses.Warrior, 34, 12, 140, 16, 43);
			Add(203, Races.Orc, CardClasses.Mage, 30, 10, 115, 89, 53);
			Add(301, Races.Elf, CardClasses.Warrior, 21, 10, 95, 2);
			Add(302, Races.Elf, CardClasses.Warrior, 29, 12, 115, 2, 6);
			Add(303, Races.Elf, CardClasses.Healer, 18, 13, 125, 9, 48);
			Add(401, Races.Ogre, CardClasses.Warrior, 26, 13, 125, 43);
			Add(402, Races.Ogre, CardClasses.Warrior, 36, 16, 160, 16, 53);
			Add(403, Races.Ogre, CardClasses.Healer, 20, 14, 140, 9, 89);

			foreach(Races race in Enum.GetValues(typeof(Races)))
			{
				// Reads ids race*100+1 to +3 through the indexer, which throws
				// KeyNotFoundException for a race without them. For example, race value 3 gives
				// card 301 with evolutions 302 and 303.
				int id = (int)race * 100;
				var template = _templates[id + 1];
				template.EvolvesTo1 = _templates[id + 2];
				template.EvolvesTo2 = _templates[id + 3];
				foreach(var evolution in new[] { template.EvolvesTo1, template.EvolvesTo2 })
				{
					evolution.IsEvolved = true;
					evolution.GlobalLevel = 2;
					// Raising global level from 1 to 2 doubles the coin prices. Together with the
					// evolved flag it quadruples the experience base.
					evolution.MaxLocalLevel = 5;
				}
			}
		}

		private CardTemplate(int id, Races race, CardClasses cardClass, int attack, int defence, int health, int[] abilityIds)
		{
			Id = id;
			Race = race;
			CardClass = cardClass;
			// Defaults for base cards; AddHero and the evolution loop overwrite them.
			GlobalLevel = 1;
			MaxLocalLevel = 3;
			AbilityIds = abilityIds;
			_attributes[CardAttributes.Attack] = attack;
			_attributes[CardAttributes.Defence] = defence;
			_attributes[CardAttributes.Health] = health;
			// A repeated id makes SortedDictionary.Add throw.
			_templates.Add(id, this);
		}

		private static CardTemplate Add(int id, Races race, CardClasses cardClass, int attack, int defence, int health, params int[] abilityIds)
		{
			return new CardTemplate(id, race, cardClass, attack, defence, health, abilityIds);
		}

		private static void AddHero(int id, Races race, CardClasses cardClass, int attack, int defence, int health, params int[] abilityIds)
		{
			var hero = Add(id, race, cardClass, attack, defence, health, abilityIds);
			hero.IsHero = true;
			hero.MaxLocalLevel = 20;
			// The main attribute follows the class: Strength for warriors, Intellect for every
			// other class.
			hero._attributes[cardClass == CardClasses.Warrior ? CardAttributes.Strength : CardAttributes.Intellect] = 5;
			hero._attributes[CardAttributes.Agility] = 3;
			hero._attributes[CardAttributes.Stamina] = 3;
			hero._attributes[CardAttributes.Luck] = 2;
			hero._attributes[CardAttributes.CriticalChances] = 0.05f;
			hero._attributes[CardAttributes.RegenerateMana] = cardClass == CardClasses.Warrior ? 0 : 0.05f;
		}

		public static CardTemplate GetById(int id)
		{
			CardTemplate template;
			// Null for an unknown id.
			_templates.TryGetValue(id, out template);
			return template;
		}

		public static IEnumerable<CardTemplate> GetAll()
		{
			return _templates.Values;
		}

		public static Rarities GetRandomRarity()
		{
			// The weights sum to 100.
			return ProbabilityHelper.Pick(new[]
			{
				new ProbabilityHelperItem<Rarities>(Rarities.Standard, 50),
				new ProbabilityHelperItem<Rarities>(Rarities.Unusual, 25),
				new ProbabilityHelperItem<Rarities>(Rarities.Charmed, 12),
				new ProbabilityHelperItem<Rarities>(Rarities.Rare, 7),
				new ProbabilityHelperItem<Rarities>(Rarities.Mythical, 4),
				new ProbabilityHelperItem<Rarities>(Rarities.VeryRare, 2)
			}, Rarities.Standard, true);
		}

		public static int GetHeroExperienceForLevel(int level)
		{
			// Grows quadratically: level 1 needs 0, level 2 needs 100, level 3 needs 300 and level
			// 20 needs 19000.
			return 50 * level * (level - 1);
		}

		public static int GetExperienceForLevel(int globalLevel, int localLevel, Rarities rarity, bool isEvolved)
		{
			// The base is truncated to int before the level terms multiply it. For example, global
			// 1, not evolved, factor 1.2 gives base 24, so level 3 needs 24 × 3 × 2 = 144.
			return (int)(20 * globalLevel * (isEvolved ? 2 : 1) * GetRarityFactor(rarity)) * localLevel * (localLevel - 1);
		}

		private static float GetRarityFactor(Rarities rarity)
		{
			// A rarity with enum value n above Standard gives 1 + 0.1 × (n − 1), for example 1.2
			// for value 3. Standard and anything below it give 1.
			return rarity <= Rarities.Standard ? 1 : 1 + 0.1f * ((int)rarity - 1);
		}

		/// <summary>
		/// Attack, Defence and Health grow with level, rarity and merge level; the other attributes are flat.
		/// </summary>
		public float GetAttributeValue(CardAttributes attribute, int localLevel, int mergeLevel, Rarities rarity)
		{
			float value;
			// An attribute the template never set reads as 0.
			if(!_attributes.TryGetValue(attribute, out value))
			{
				return 0;
			}

			// Depends on enum order: every attribute after Health is returned unscaled.
			if(attribute > CardAttributes.Health)
			{
				return value;
			}

			// For example, Attack 22 at level 3 with factor 1 and merge 1 gives 22 × 1.3 × 1.1 =
			// 31.46, which rounds to 31.
			return (float)Math.Round(value * (1 + 0.15f * (localLevel - 1)) * GetRarityFactor(rarity) * (1 + 0.1f * mergeLevel));
		}

		public int GetUpgradePrice(int localLevel, Rarities rarity)
		{
			// For example, global 1, level 2, factor 1 costs 100 coins.
			return (int)(50 * GlobalLevel * localLevel * GetRarityFactor(rarity));
		}

		public int GetSellPrice(int localLevel, int mergeLevel, Rarities rarity)
		{
			// The rarity-scaled part is truncated first and then multiplied by 1 + mergeLevel. For
			// example, global 1, level 3, factor 1, merge 1 gives 60 × 2 = 120.
			return (int)(20 * GlobalLevel * localLevel * GetRarityFactor(rarity)) * (1 + mergeLevel);
		}

		public int GetMergePrice(int mergeLevel)
		{
			// For example, global 2 at merge level 0 costs 200, and each further merge level adds
			// 100 per global level.
			return 100 * GlobalLevel * (mergeLevel + 1);
		}
	}
}
