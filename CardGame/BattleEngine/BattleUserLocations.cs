/*
 * The side a user joins: Top holds slots 1-7, Bottom 8-14.
 */
namespace CardGame.BattleEngine
{
	public enum BattleUserLocations
	{
		Top,
		Bottom
	}
}
