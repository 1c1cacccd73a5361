/*
 * A chest item that grants one card of the given template and rarity; its Type is always Card.
 */
using CardGame.BattleEngine;

namespace CardGame.SharedClientServer.ChestItems
{
	public class CardChestItem : ChestItem
	{
		public CardChestItem(CardTemplate template, Rarities rarity)
		{
			Template = template;
			Rarity = rarity;
		}

		public override ChestItemTypes Type { get { return ChestItemTypes.Card; } }
		public CardTemplate Template { get; private set; }
		public Rarities Rarity { get; private set; }
	}
}
