using System;
using System.Collections.Generic;
using CardGame.BattleEngine.BattleUnitAbilities;
using CardGame.BattleEngine.Changes;

namespace CardGame.BattleEngine
{
	public interface IBattle : IDisposable
	{
		BattleState State { get; }
		IBattleUnit CurrentActingUnit { get; }
		/// <summary>
		/// The changes queued since the last call, in order; never blocks.
		/// </summary>
		IEnumerable<IBattleChange> GetChanges();
		/// <summary>
		/// Null for an empty slot.
		/// </summary>
		IBattleUnit GetUnitByPostion(int position);
		/// <summary>
		/// The acting unit's move; target is null when the ability requires none.
		/// </summary>
		void ChangeUnitAbility(IBattleUnitAbility ability, IBattleUnit target);
		/// <summary>
		/// Ends the acting unit's turn with its move, or passes when there is none.
		/// </summary>
		void EndTurn();
		bool IsWinner(IBattleUser user);
		/// <summary>
		/// The user's spells left in this battle.
		/// </summary>
		int GetConsumbaleAbilityCount(IBattleUser user, int abilityId);
	}
}
