/*
 * Tags each change class's TypeId, so readers can dispatch on it.
 */
namespace CardGame.BattleEngine.Changes
{
	public enum BattleChangeTypes
	{
		FullInfo = 1,
		NextTurn = 2,
		UnitChange = 3,
		AbilityOrInfoAction = 4
	}
}
