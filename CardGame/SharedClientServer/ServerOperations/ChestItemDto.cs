/*
 * Converts a chest item to a flat record of settable properties and back. From fills only the
 * fields of whichever subtype the item is and leaves the rest at their defaults. ToItem rebuilds
 * the subtype that Type selects.
 */
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.SharedClientServer.ChestItems;

namespace CardGame.SharedClientServer.ServerOperations
{
	public class ChestItemDto
	{
		public ChestItemTypes Type { get; set; }
		public int Coins { get; set; }
		public bool IsRandom { get; set; }
		public List<int> AbilityIds { get; set; }
		public int TemplateId { get; set; }
		public Rarities Rarity { get; set; }

		public static ChestItemDto From(ChestItem item)
		{
			var coins = item as CoinsChestItem;
			var spells = item as SpellsChestItem;
			var card = item as CardChestItem;
			return new ChestItemDto
			{
				Type = item.Type,
				Coins = coins == null ? 0 : coins.Coins,
				IsRandom = spells != null && spells.IsRandom,
				AbilityIds = spells == null ? null : spells.AbilityIds.ToList(),
				TemplateId = card == null ? 0 : card.Template.Id,
				Rarity = card == null ? default(Rarities) : card.Rarity
			};
		}

		public ChestItem ToItem()
		{
			switch(Type)
			{
				case ChestItemTypes.Coins:
					return new CoinsChestItem(Coins);
				case ChestItemTypes.Spells:
					return new SpellsChestItem(IsRandom, AbilityIds);
				default:
					// Any Type other than Coins or Spells is rebuilt as a card from TemplateId and
					// Rarity.
					return new CardChestItem(CardTemplate.GetById(TemplateId), Rarity);
			}
		}
	}
}
