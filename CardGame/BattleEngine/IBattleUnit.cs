/*
 * A combatant in a battle: its slot, its owner, whether it is dead, its level, the battle it
 * belongs to and its abilities.
 */
using System.Collections.Generic;
using CardGame.BattleEngine.BattleUnitAbilities;

namespace CardGame.BattleEngine
{
	public interface IBattleUnit
	{
		int Position { get; }
		IBattleUser Owner { get; }
		bool IsDead { get; }
		int LocalLevel { get; }
		IBattle Battle { get; }
		IEnumerable<IBattleUnitAbility> Abilities { get; }
	}
}
