using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.BattleEngine.BattleAbilities.Features;
using CardGame.BattleEngine.BattleUnitAbilities;

namespace CardGame.ClientBll.SinglePlayer
{
	/// <summary>
	/// The computer opponent; the battle plays its units' turns with ChooseMove.
	/// </summary>
	public class BotBattleUser : IBattleUser
	{
		private BotBattleUser()
		{
		}

		public long Id { get { return -1; } }
		public string Name { get { return "Enemy"; } }
		public IEnumerable<int> ConsumableAbilityIds { get { return new int[0]; } }

		public static BotBattleUser Create()
		{
			return new BotBattleUser();
		}

		public int GetConsumableAbilityCount(int abilityId)
		{
			return 0;
		}

		/// <summary>
		/// The enabled ability and target with the best impact: damage to enemies (a kill counts double), heals up to the
		/// health allies miss. Null to pass.
		/// </summary>
		public IBattleUnitAbility ChooseMove(IBattleUnit unit, out IBattleUnit target)
		{
			IBattleUnitAbility best = null;
			int bestScore = -1;
			target = null;
			foreach(var ability in unit.Abilities)
			{
				var active = ability.BattleAbility as IActiveBattleAbility;
				if(active == null || !active.IsEnabled(unit))
				{
					continue;
				}

				foreach(var candidate in active.RequiresTarget ? active.GetTargets(unit) : new IBattleUnit[1])
				{
					var impact = new BattleAbilityImpact(ability);
					active.CollectImpact(unit, candidate, impact);
					var score = impact.Units.Cast<BattleUnit>().Sum(u => GetScore(unit, u, impact.GetFinalImpact().GetImpact(u).Total));
					if(score > bestScore)
					{
						bestScore = score;
						best = ability;
						target = candidate;
					}
				}
			}
			return best;
		}

		private static int GetScore(IBattleUnit unit, BattleUnit other, int total)
		{
			if(other.Position.IsTop() == unit.Position.IsTop())
			{
				return Math.Min(total, (int)other.GetAttributeValue(CardAttributes.Health) - other.Health);
			}
			return -total >= other.Health ? -2 * total : -total;
		}
	}
}
