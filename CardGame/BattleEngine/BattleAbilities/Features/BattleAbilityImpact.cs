/*
 * Gathers a cast's effects for each unit before any of them are applied.
 * ActiveBattleAbility.CollectImpact adds health changes and buffs, then Battle.Cast walks Units
 * and reads GetImpact and GetBuffs for each unit.
 */
using System.Collections.Generic;
using CardGame.BattleEngine.BattleUnitAbilities;
using CardGame.BattleEngine.Changes;

namespace CardGame.BattleEngine.BattleAbilities.Features
{
	/// <summary>
	/// What a cast does to each unit: a net health change (damage negative) and buffs. Impacts are summed as they
	/// are collected, so the final impact is this one.
	/// </summary>
	public class BattleAbilityImpact
	{
		/// <summary>
		/// Units keep the order in which they were first touched, with no duplicates; Cast applies
		/// effects in that order.
		/// </summary>
		private readonly List<IBattleUnit> _units = new List<IBattleUnit>();
		private readonly Dictionary<IBattleUnit, UnitImpact> _impacts = new Dictionary<IBattleUnit, UnitImpact>();
		private readonly Dictionary<IBattleUnit, List<BattleBuffDto>> _buffs = new Dictionary<IBattleUnit, List<BattleBuffDto>>();

		public BattleAbilityImpact(IBattleUnitAbility unitAbility)
		{
			UnitAbility = unitAbility;
		}

		public IBattleUnitAbility UnitAbility { get; private set; }
		public IEnumerable<IBattleUnit> Units { get { return _units; } }

		public void AddHealth(IBattleUnit unit, int health)
		{
			Touch(unit);
			UnitImpact impact;
			if(!_impacts.TryGetValue(unit, out impact))
			{
				_impacts.Add(unit, impact = new UnitImpact { Position = unit.Position });
			}
			// Health changes add up; for example, -5 and then +3 for the same unit give a Total of
			// -2.
			impact.Total += health;
		}

		public void AddBuff(IBattleUnit unit, BattleBuffDto buff)
		{
			Touch(unit);
			List<BattleBuffDto> buffs;
			if(!_buffs.TryGetValue(unit, out buffs))
			{
				_buffs.Add(unit, buffs = new List<BattleBuffDto>());
			}
			buffs.Add(buff);
		}

		public BattleAbilityImpact GetFinalImpact()
		{
			return this;
		}

		public UnitImpact GetImpact(IBattleUnit unit)
		{
			UnitImpact impact;
			// A unit with no health change gets a fresh zero impact, which is not stored.
			return _impacts.TryGetValue(unit, out impact) ? impact : new UnitImpact { Position = unit.Position };
		}

		public IEnumerable<BattleBuffDto> GetBuffs(IBattleUnit unit)
		{
			List<BattleBuffDto> buffs;
			// A unit given no buff gets an empty list.
			return _buffs.TryGetValue(unit, out buffs) ? buffs : new List<BattleBuffDto>();
		}

		private void Touch(IBattleUnit unit)
		{
			// A unit touched twice keeps a single entry, at its first place.
			if(!_units.Contains(unit))
			{
				_units.Add(unit);
			}
		}
	}
}
