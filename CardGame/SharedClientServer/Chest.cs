/*
 * Rolls a chest's five items with a weighted picker and keeps them in a fixed array, which GetItem
 * indexes.
 */
using System.Linq;
using CardGame.BattleEngine;
using CardGame.SharedClientServer.ChestItems;
using DalsaNia.CommonTypes;

namespace CardGame.SharedClientServer
{
	/// <summary>
	/// Five generated items: coins, spells of the hero's class or a base card of the hero's race.
	/// </summary>
	public class Chest
	{
		private readonly ChestItem[] _items;

		internal Chest(ChestItem[] items)
		{
			_items = items;
		}

		public static Chest Create(Races race, CardClasses heroClass)
		{
			var picker = new RandomPicker<ChestItemTypes>();
			picker.AddValue(ChestItemTypes.Coins, 40);
			picker.AddValue(ChestItemTypes.Spells, 30);
			picker.AddValue(ChestItemTypes.Card, 30);
			// Only base cards of the hero's race, neither heroes nor evolved, can drop.
			var cards = CardTemplate.GetAll().Where(t => t.Race == race && !t.IsHero && !t.IsEvolved).ToArray();

			var items = new ChestItem[5];
			for(int i = 0; i < items.Length; i++)
			{
				switch(picker.GetRandom())
				{
					case ChestItemTypes.Coins:
						// Coins always come in multiples of 25.
						items[i] = new CoinsChestItem(25 * RandomHelper.Next(2, 11));
						break;
					case ChestItemTypes.Spells:
						var count = RandomHelper.Next(2, 4);
						// A random pack holds count independent draws, which may repeat. Otherwise
						// a single spell id is drawn and repeated count times.
						var isRandom = RandomHelper.Next(0, 2) == 0;
						var ids = AbilityTemplate.GetRandomSpellIds(heroClass, isRandom ? count : 1);
						items[i] = new SpellsChestItem(isRandom, isRandom ? ids : Enumerable.Repeat(ids.First(), count));
						break;
					default:
						items[i] = new CardChestItem(RandomPicker<CardTemplate>.PickAny(cards), CardTemplate.GetRandomRarity());
						break;
				}
			}
			return new Chest(items);
		}

		public ChestItem GetItem(int index)
		{
			// Indexes outside 0 to 4 throw IndexOutOfRangeException.
			return _items[index];
		}
	}
}
