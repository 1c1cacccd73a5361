/*
 * Holds one unit's stored values, its buffs and its ability cooldowns. GetAttributeValue folds
 * buffs into attack and defence, and Clone makes a copy whose lists can change without touching
 * this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CardGame.BattleEngine.Changes
{
	/// <summary>
	/// A unit's whole state: the engine's own and its snapshot in changes. Attack, Defence and LifeLimit are the unit's
	/// values before buffs; GetAttributeValue adds the buffs.
	/// </summary>
	public class BattleUnitDto
	{
		public int Position { get; set; }
		public int CardTemplateId { get; set; }
		public Rarities Rarity { get; set; }
		public int LocalLevel { get; set; }
		public int MergeLevel { get; set; }
		public bool IsDead { get; set; }
		public int Health { get; set; }
		public float Attack { get; set; }
		public float Defence { get; set; }
		public float LifeLimit { get; set; }
		public List<BattleBuffDto> Buffs { get; set; } = new List<BattleBuffDto>();
		public List<BattleUnitAbilityDto> Abilities { get; set; } = new List<BattleUnitAbilityDto>();

		public float GetAttributeValue(CardAttributes attribute)
		{
			switch(attribute)
			{
				case CardAttributes.Attack:
					// Buffs are summed, then clamped at 0: attack 10 with buffs -8 and -5 gives
					// -3, so 0. RangedAttack buffs are not counted here.
					return Math.Max(0, Attack + Buffs.Sum(b => b.Attack));
				case CardAttributes.Defence:
					return Math.Max(0, Defence + Buffs.Sum(b => b.Defence));
				case CardAttributes.Health:
					// Gives the health cap, not current Health, and no buff changes it.
					return LifeLimit;
				default:
					return 0;
			}
		}

		public BattleUnitDto Clone()
		{
			var clone = (BattleUnitDto)MemberwiseClone();
			// MemberwiseClone shares the lists, so buffs and abilities are copied to keep the
			// clone independent.
			clone.Buffs = Buffs.Select(b => b.Clone()).ToList();
			clone.Abilities = Abilities.Select(a => new BattleUnitAbilityDto { AbilityId = a.AbilityId, Cooldown = a.Cooldown }).ToList();
			return clone;
		}
	}
}
