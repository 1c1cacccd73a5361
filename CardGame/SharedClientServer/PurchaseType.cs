/*
 * Builds the shop catalogue once, with the same products for single player (prefix sp_) and
 * multiplayer (prefix mp_). The products are a base card per race, a spell pack, a hero reset, a
 * chest and a real-money coin pack. GetById searches the list by id. Coin prices are a base price
 * plus a per-level step for each hero level above 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;

namespace CardGame.SharedClientServer
{
	/// <summary>
	/// The shop catalogue. Id is the store product id and the name of the product's object in the shop.
	/// Coin prices grow with the hero's level; a real-money product grants Coins.
	/// </summary>
	public class PurchaseType
	{
		private static readonly List<PurchaseType> _purchaseTypes = new List<PurchaseType>();

		private int _price;
		private int _pricePerLevel;

		public string Id { get; private set; }
		public bool IsMultiplayer { get; private set; }
		public bool IsRealMoney { get; private set; }
		public int Coins { get; private set; }
		public CardTemplate CardTemlate { get; private set; }
		public int MinHeroLevel { get; private set; }
		public int ConsumableAbilitiesCount { get; private set; }
		public bool ResetHero { get; private set; }
		public ChestTypes? ChestType { get; private set; }

		static PurchaseType()
		{
			foreach(var isMultiplayer in new[] { false, true })
			{
				var prefix = isMultiplayer ? "mp_" : "sp_";
				foreach(Races race in Enum.GetValues(typeof(Races)))
				{
					var id = prefix + "card_" + race.ToString().ToLowerInvariant();
					// Sells card id race*100+1 and unlocks at a hero level equal to the race's
					// enum value. Ids read like mp_card_ plus the lower-case race name.
					new PurchaseType(id, isMultiplayer, 200, 20) { CardTemlate = CardTemplate.GetById((int)race * 100 + 1), MinHeroLevel = (int)race };
				}
				new PurchaseType(prefix + "spells", isMultiplayer, 100, 10) { ConsumableAbilitiesCount = 3 };
				new PurchaseType(prefix + "reset_hero", isMultiplayer, 300, 30) { ResetHero = true };
				new PurchaseType(prefix + "chest", isMultiplayer, 150, 15) { ChestType = ChestTypes.Standard };
				// Price 0, because real money buys this pack rather than coins.
				new PurchaseType(prefix + "coins_1000", isMultiplayer, 0, 0) { IsRealMoney = true, Coins = 1000 };
			}
		}

		private PurchaseType(string id, bool isMultiplayer, int price, int pricePerLevel)
		{
			Id = id;
			IsMultiplayer = isMultiplayer;
			MinHeroLevel = 1;
			_price = price;
			_pricePerLevel = pricePerLevel;
			_purchaseTypes.Add(this);
		}

		public static IEnumerable<PurchaseType> GetAll()
		{
			return _purchaseTypes;
		}

		public static PurchaseType GetById(string id)
		{
			// Linear search; null for an unknown id.
			return _purchaseTypes.FirstOrDefault(p => p.Id == id);
		}

		public static int GetAdViewReward(int heroLevel)
		{
			// For example, hero level 5 gives 100 coins.
			return 50 + 10 * heroLevel;
		}

		public int GetCoinPrice(int heroLevel)
		{
			// Levels below 1 are priced as level 1. For example, a card product at hero level 4
			// costs 200 + 20 × 3 = 260.
			return _price + _pricePerLevel * (Math.Max(heroLevel, 1) - 1);
		}
	}
}
