/*
 * Holds one unit's battle state in a BattleUnitDto and applies the engine's changes to it. Create
 * builds that state from a prototype. Battle then calls StartTurn, ChangeHealth, AddBuff and
 * SetCooldown as turns and casts happen. Assigning State rebuilds the ability wrappers, which read
 * the same dto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine.BattleAbilities;
using CardGame.BattleEngine.BattleUnitAbilities;
using CardGame.BattleEngine.Changes;
using CardGame.SharedClientServer;

namespace CardGame.BattleEngine
{
	/// <summary>
	/// A unit on the board, all its state in State; a mirror of another battle's unit is built from its BattleUnitDto.
	/// </summary>
	public class BattleUnit : IBattleUnit
	{
		private BattleUnitDto _state;
		private IBattleUnitAbility[] _abilities;

		public BattleUnit(IBattle battle, IBattleUser owner, BattleUnitDto state)
		{
			Battle = battle;
			Owner = owner;
			State = state;
		}

		public IBattle Battle { get; private set; }
		public IBattleUser Owner { get; private set; }
		public int Position { get { return _state.Position; } }
		public bool IsDead { get { return _state.IsDead; } }
		public int LocalLevel { get { return _state.LocalLevel; } }
		public int Health { get { return _state.Health; } }
		public IEnumerable<IBattleUnitAbility> Abilities { get { return _abilities; } }

		public BattleUnitDto State
		{
			get { return _state; }
			set
			{
				_state = value;
				// Ability entries with no known BattleAbility get no wrapper. Each wrapper keeps
				// its dto entry, so cooldown changes show through it.
				_abilities = value.Abilities.Where(a => BattleAbility.GetById(a.AbilityId) != null).Select(a => new BattleUnitAbility(this, a)).ToArray();
			}
		}

		internal bool IsStunned { get { return _state.Buffs.Any(b => b.Stun); } }
		/// <summary>
		/// For example, one buff with Miss 0.2 gives 0.05 + 0.2 = 0.25.
		/// </summary>
		internal float MissChance { get { return 0.05f + _state.Buffs.Sum(b => b.Miss); } }

		public float GetAttributeValue(CardAttributes attribute)
		{
			return _state.GetAttributeValue(attribute);
		}

		internal int GetCooldown(int abilityId)
		{
			var ability = _state.Abilities.FirstOrDefault(a => a.AbilityId == abilityId);
			// Returns 0 for an ability the unit does not have.
			return ability == null ? 0 : ability.Cooldown;
		}

		internal static BattleUnit Create(IBattle battle, IBattleUser owner, IBattleUnitPrototype prototype, int position)
		{
			var template = CardTemplate.GetById(prototype.TemplateId);
			// The perk id is added to the template's abilities; Distinct below drops any
			// duplicate.
			var ids = prototype.AbilityIds.Concat(new[] { prototype.PerkAbilityId }).ToList();
			if(template.IsHero)
			{
				// Heroes also get those of the owner's consumable abilities that match the hero's
				// card class.
				ids.AddRange(owner.ConsumableAbilityIds.Where(id => AbilityTemplate.GetById(id)?.CardClass == template.CardClass));
			}

			var state = new BattleUnitDto
			{
				Position = position,
				CardTemplateId = prototype.TemplateId,
				Rarity = prototype.Rarity,
				LocalLevel = prototype.LocalLevel,
				MergeLevel = prototype.MergeLevel,
				Attack = prototype.GetAttributeValue(CardAttributes.Attack),
				Defence = prototype.GetAttributeValue(CardAttributes.Defence),
				LifeLimit = prototype.GetAttributeValue(CardAttributes.Health),
				Abilities = ids.Distinct().Where(id => BattleAbility.GetById(id) != null).Select(id => new BattleUnitAbilityDto { AbilityId = id }).ToList()
			};
			// Units start at full health.
			state.Health = (int)state.LifeLimit;
			// Each perk ability also becomes a battle-long buff (Turns -1) under the ability's id,
			// which is how GetBuff finds it.
			state.Buffs.AddRange(state.Abilities.Where(a => AbilityTemplate.GetById(a.AbilityId)?.IsPerk == true).Select(a => new BattleBuffDto { BuffId = a.AbilityId, Turns = -1 }));
			return new BattleUnit(battle, owner, state);
		}

		internal BattleBuffDto GetBuff(int buffId)
		{
			return _state.Buffs.FirstOrDefault(b => b.BuffId == buffId);
		}

		internal void AddBuff(BattleBuffDto buff)
		{
			// A unit holds at most one buff per id, so a new buff replaces the old one. A clone is
			// stored, so later countdowns do not change the caller's object.
			_state.Buffs.RemoveAll(b => b.BuffId == buff.BuffId);
			_state.Buffs.Add(buff.Clone());
		}

		internal void SetCooldown(int abilityId, int cooldown)
		{
			// First throws if the unit lacks the ability; Cast calls this only for the ability
			// just cast.
			_state.Abilities.First(a => a.AbilityId == abilityId).Cooldown = cooldown;
		}

		/// <summary>
		/// Health stays at most LifeLimit; at 0 the unit dies unless its Second Chance leaves it at 1.
		/// </summary>
		internal void ChangeHealth(int health)
		{
			// Health is not floored at 0. For example, with LifeLimit 100: 90 plus 20 gives 100,
			// and 10 minus 15 gives -5, unless Second Chance turns it into 1.
			_state.Health = Math.Min((int)_state.LifeLimit, _state.Health + health);
			if(_state.Health <= 0 && GetBuff(BattleAbility.SecondChance) != null)
			{
				_state.Buffs.Remove(GetBuff(BattleAbility.SecondChance));
				_state.Health = 1;
			}
			_state.IsDead = _state.Health <= 0;
		}

		/// <summary>
		/// The unit's turn comes: cooldowns and buff turns count down, expired buffs go. True when anything changed.
		/// </summary>
		internal bool StartTurn()
		{
			// changed is worked out before anything counts down. Buffs with Turns -1 never count
			// down or expire. A buff with Turns 2 drops to 1 on one own turn, then to 0 on the
			// next and is removed.
			bool changed = _state.Abilities.Any(a => a.Cooldown > 0) || _state.Buffs.Any(b => b.Turns > 0);
			_state.Abilities.Where(a => a.Cooldown > 0).ToList().ForEach(a => a.Cooldown--);
			_state.Buffs.Where(b => b.Turns > 0).ToList().ForEach(b => b.Turns--);
			_state.Buffs.RemoveAll(b => b.Turns == 0);
			return changed;
		}
	}
}
