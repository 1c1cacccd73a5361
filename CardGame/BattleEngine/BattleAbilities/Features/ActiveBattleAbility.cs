using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine.Changes;

namespace CardGame.BattleEngine.BattleAbilities.Features
{
	/// <summary>
	/// Damage is AttackShare of the caster's attack less half the target's defence (at least 1), or FixedDamage by level;
	/// a heal is AttackShare of the attack. Buff (by level) goes on every unit hit. Cooldown: own turns it waits after a cast.
	/// </summary>
	public class ActiveBattleAbility : BattleAbility, IActiveBattleAbility
	{
		internal ActiveBattleAbility(int id, BattleAbilityTargets targets, float attackShare, int cooldown) : base(id)
		{
			Targets = targets;
			AttackShare = attackShare;
			Cooldown = cooldown;
		}

		public BattleAbilityTargets Targets { get; private set; }
		public float AttackShare { get; private set; }
		public int Cooldown { get; private set; }
		/// <summary>Also hits the target's living neighbours in its row.</summary>
		public bool Splash { get; internal set; }
		/// <summary>Hits every living unit of the caster's side.</summary>
		public bool AllAllies { get; internal set; }
		public Func<int, int> FixedDamage { get; internal set; }
		public Func<int, BattleBuffDto> Buff { get; internal set; }
		public bool RequiresTarget { get { return Targets != BattleAbilityTargets.Self; } }

		public IEnumerable<IBattleUnit> GetTargets(IBattleUnit caster)
		{
			if(caster.IsDead)
			{
				return new IBattleUnit[0];
			}

			if(Targets == BattleAbilityTargets.Self)
			{
				return new[] { caster };
			}

			var living = GetLiving(caster.Battle);
			if(Targets == BattleAbilityTargets.Ally)
			{
				return living.Where(u => u.Position.IsTop() == caster.Position.IsTop()).ToArray();
			}

			return living.Where(u => u.Position.IsTop() != caster.Position.IsTop()
				&& (Targets == BattleAbilityTargets.Magic || GetBlocks(living, caster, u) < (Targets == BattleAbilityTargets.Melee ? 1 : 2))).ToArray();
		}

		public bool IsEnabled(IBattleUnit caster)
		{
			return ((BattleUnit)caster).GetCooldown(Id) == 0
				&& (!IsConsumable || caster.Battle.GetConsumbaleAbilityCount(caster.Owner, Id) > 0)
				&& GetTargets(caster).Any();
		}

		public void CollectImpact(IBattleUnit caster, IBattleUnit target, BattleAbilityImpact impact)
		{
			var c = (BattleUnit)caster;
			var units = new List<IBattleUnit> { target ?? caster };
			if(AllAllies)
			{
				units = GetTargets(caster).ToList();
			}
			else if(Splash)
			{
				units.AddRange(GetLiving(caster.Battle).Where(u => Math.Abs(u.Position - target.Position) == 1
					&& u.Position.IsTop() == target.Position.IsTop() && u.Position.IsBackRow() == target.Position.IsBackRow()));
			}

			foreach(BattleUnit unit in units)
			{
				if(Targets == BattleAbilityTargets.Ally)
				{
					impact.AddHealth(unit, (int)Math.Round(c.GetAttributeValue(CardAttributes.Attack) * AttackShare));
				}
				else if(FixedDamage != null || AttackShare > 0)
				{
					impact.AddHealth(unit, -GetDamage(c, unit));
				}

				if(Buff != null)
				{
					var buff = Buff(c.LocalLevel);
					buff.BuffId = buff.CasterAbilityId = Id;
					impact.AddBuff(unit, buff);
				}
			}
		}

		private int GetDamage(BattleUnit caster, BattleUnit target)
		{
			if(FixedDamage != null)
			{
				return FixedDamage(caster.LocalLevel);
			}

			var attack = caster.GetAttributeValue(CardAttributes.Attack);
			if(Targets == BattleAbilityTargets.Ranged)
			{
				attack += caster.State.Buffs.Sum(b => b.RangedAttack);
			}
			return Math.Max(1, (int)Math.Round(attack * AttackShare - target.GetAttributeValue(CardAttributes.Defence) / 2));
		}

		private static IBattleUnit[] GetLiving(IBattle battle)
		{
			return Enumerable.Range(1, 14).Select(battle.GetUnitByPostion).Where(u => u != null && !u.IsDead).ToArray();
		}

		/// <summary>
		/// One block for a back-row caster behind a living front row of its side, one for a back-row target behind its own.
		/// </summary>
		private static int GetBlocks(IBattleUnit[] living, IBattleUnit caster, IBattleUnit target)
		{
			return new[] { caster, target }.Count(u => u.Position.IsBackRow()
				&& living.Any(f => f.Position.IsTop() == u.Position.IsTop() && !f.Position.IsBackRow()));
		}
	}
}
