/*
 * A chest item worth a fixed number of coins; its Type is always Coins.
 */
namespace CardGame.SharedClientServer.ChestItems
{
	public class CoinsChestItem : ChestItem
	{
		public CoinsChestItem(int coins)
		{
			Coins = coins;
		}

		public override ChestItemTypes Type { get { return ChestItemTypes.Coins; } }
		public int Coins { get; private set; }
	}
}
