/*
 * Builds a static registry of ability templates in the static constructor, sorted by id. The
 * registry answers lookups by id and draws random spells of a hero class. A template counts as a
 * consumable exactly when it has a card class.
 */
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using DalsaNia.CommonTypes;

namespace CardGame.SharedClientServer
{
	/// <summary>
	/// The ability ids of the catalogue. Spells (consumables) belong to a hero class and can be sold;
	/// perks are passive abilities a merge can grant; 251-255 are the weather buffs.
	/// </summary>
	public class AbilityTemplate
	{
		/// <summary>
		/// Filled only by the private constructor.
		/// </summary>
		private static readonly SortedDictionary<int, AbilityTemplate> _abilities = new SortedDictionary<int, AbilityTemplate>();

		public int Id { get; private set; }
		public CardClasses? CardClass { get; private set; }
		public bool IsConsumable { get { return CardClass != null; } }
		public bool IsPerk { get; private set; }
		public int SellPrice { get; private set; }

		static AbilityTemplate()
		{
			foreach(var id in new[] { 2, 6, 9, 16, 27, 43, 48, 53, 89, 251, 252, 253, 254, 255 })
			{
				new AbilityTemplate(id);
			}
			new AbilityTemplate(44) { IsPerk = true };
			new AbilityTemplate(108) { IsPerk = true };
			new AbilityTemplate(104) { CardClass = CardClasses.Warrior, SellPrice = 20 };
			new AbilityTemplate(146) { CardClass = CardClasses.Mage, SellPrice = 20 };
			new AbilityTemplate(118) { CardClass = CardClasses.Healer, SellPrice = 20 };
		}

		private AbilityTemplate(int id)
		{
			Id = id;
			// Registers itself, so the bare new expressions in the static constructor are enough
			// to fill the registry. A repeated id makes Add throw.
			_abilities.Add(id, this);
		}

		public static AbilityTemplate GetById(int id)
		{
			AbilityTemplate ability;
			// Null for an unknown id, including 0, which no template uses.
			_abilities.TryGetValue(id, out ability);
			return ability;
		}

		public static IEnumerable<AbilityTemplate> GetAll()
		{
			return _abilities.Values;
		}

		public static IEnumerable<int> GetRandomSpellIds(CardClasses cardClass, int count)
		{
			var spells = _abilities.Values.Where(a => a.CardClass == cardClass).Select(a => a.Id).ToArray();
			// Each of the count draws is independent, so ids can repeat. With one spell per class
			// listed here, every draw gives the same id. ToArray fixes the draws, so enumerating
			// the result again gives the same ids.
			return Enumerable.Range(0, count).Select(i => RandomPicker<int>.PickAny(spells)).ToArray();
		}
	}
}
