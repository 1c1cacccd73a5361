using CardGame.BattleEngine.BattleAbilities;

namespace CardGame.BattleEngine.BattleUnitAbilities
{
	public interface IBattleUnitAbility
	{
		IBattleAbility BattleAbility { get; }
		IBattleUnit BattleUnit { get; }
		/// <summary>
		/// Own turns left before the ability can be cast again.
		/// </summary>
		int Cooldown { get; }
	}
}
