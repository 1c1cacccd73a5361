/*
 * Unit races, stored as a byte and numbered from 1.
 */
namespace CardGame.BattleEngine
{
	public enum Races : byte
	{
		Human = 1,
		Orc = 2,
		Elf = 3,
		Ogre = 4
	}
}
