/*
 * A unit's new state after its cooldowns or buffs changed outside any hit.
 */
namespace CardGame.BattleEngine.Changes
{
	public class UnitChangedChange : IBattleChange
	{
		public BattleChangeTypes TypeId { get { return BattleChangeTypes.UnitChange; } }
		public BattleUnitDto Unit { get; set; }
	}
}
