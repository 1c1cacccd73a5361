/*
 * One of a unit's abilities and its cooldown left, in own turns.
 */
namespace CardGame.BattleEngine.Changes
{
	public class BattleUnitAbilityDto
	{
		public int AbilityId { get; set; }
		public int Cooldown { get; set; }
	}
}
