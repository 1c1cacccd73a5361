using System.Collections.Generic;

namespace CardGame.BattleEngine.BattleAbilities.Features
{
	/// <summary>
	/// An ability a unit casts. GetTargets, IsEnabled and CollectImpact read only the units' state and change nothing.
	/// </summary>
	public interface IActiveBattleAbility : IBattleAbility
	{
		bool RequiresTarget { get; }
		IEnumerable<IBattleUnit> GetTargets(IBattleUnit caster);
		bool IsEnabled(IBattleUnit caster);
		void CollectImpact(IBattleUnit caster, IBattleUnit target, BattleAbilityImpact impact);
	}
}
