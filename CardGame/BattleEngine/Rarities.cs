/*
 * Card rarities numbered 1 to 6, with Invalid as 0.
 */
namespace CardGame.BattleEngine
{
	public enum Rarities
	{
		Invalid = 0,
		Standard = 1,
		Unusual = 2,
		Charmed = 3,
		Rare = 4,
		Mythical = 5,
		VeryRare = 6
	}
}
