/*
 * Links a unit to one of its ability entries and looks up the ability by id. Cooldown reads the
 * shared entry, so SetCooldown and StartTurn show through it.
 */
using CardGame.BattleEngine.BattleAbilities;
using CardGame.BattleEngine.Changes;

namespace CardGame.BattleEngine.BattleUnitAbilities
{
	public class BattleUnitAbility : IBattleUnitAbility
	{
		private readonly BattleUnitAbilityDto _state;

		public BattleUnitAbility(IBattleUnit battleUnit, BattleUnitAbilityDto state)
		{
			BattleUnit = battleUnit;
			_state = state;
			BattleAbility = CardGame.BattleEngine.BattleAbilities.BattleAbility.GetById(state.AbilityId);
		}

		public IBattleAbility BattleAbility { get; private set; }
		public IBattleUnit BattleUnit { get; private set; }
		public int Cooldown { get { return _state.Cooldown; } }
	}
}
