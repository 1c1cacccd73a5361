/*
 * Kinds of chest item, also the keys of Chest's picker weights.
 */
namespace CardGame.SharedClientServer.ChestItems
{
	public enum ChestItemTypes
	{
		Coins = 1,
		Spells = 2,
		Card = 3
	}
}
