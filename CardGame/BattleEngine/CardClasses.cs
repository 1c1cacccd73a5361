/*
 * Card classes; Magic is an alias of Mage.
 */
namespace CardGame.BattleEngine
{
	public enum CardClasses
	{
		Mage = 1,
		Magic = Mage,
		Warrior = 2,
		Healer = 3
	}
}
