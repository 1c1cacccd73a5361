/*
 * Keeps a registry of the engine's abilities, built once by the static constructor and read
 * through GetById. Active abilities are ActiveBattleAbility entries with a target kind, an attack
 * share and a cooldown, and some add splash, all-allies, fixed damage or a level-based buff.
 * Passive ones are plain BattleAbility entries with only an id. CreateWeatherBuff turns a battle's
 * global effect into the buff each unit carries.
 */
using System;
using System.Collections.Generic;
using CardGame.BattleEngine.BattleAbilities.Features;
using CardGame.BattleEngine.Changes;
using CardGame.SharedClientServer;

namespace CardGame.BattleEngine.BattleAbilities
{
	/// <summary>
	/// The engine's abilities by id. A passive one (perk, weather) acts through a buff of its id:
	/// 44 Patience gains attack when its unit passes, 108 Second Chance survives one deadly blow, 251-255 weather.
	/// </summary>
	public class BattleAbility : IBattleAbility
	{
		public const int Patience = 44;
		public const int PatienceAttack = 5;
		public const int SecondChance = 108;

		/// <summary>
		/// Filled only by the static constructor; Add uses Dictionary.Add, so a repeated id throws
		/// and the whole type fails to initialize.
		/// </summary>
		private static readonly Dictionary<int, BattleAbility> _abilities = new Dictionary<int, BattleAbility>();

		static BattleAbility()
		{
			const BattleAbilityTargets melee = BattleAbilityTargets.Melee, ranged = BattleAbilityTargets.Ranged;
			const BattleAbilityTargets magic = BattleAbilityTargets.Magic, ally = BattleAbilityTargets.Ally;
			Add(new ActiveBattleAbility(2, ranged, 1f, 0));
			// The buff is built from the caster's level, e.g. level 2 gives Defence -10 - 6 = -16
			// for 2 turns.
			Add(new ActiveBattleAbility(6, ranged, 0.9f, 2) { Buff = l => new BattleBuffDto { Turns = 2, Defence = -10 - l * 3 } });
			Add(new ActiveBattleAbility(9, ally, 1f, 0));
			Add(new ActiveBattleAbility(16, melee, 0.7f, 1) { Splash = true });
			Add(new ActiveBattleAbility(27, BattleAbilityTargets.Self, 0, 2) { Buff = l => new BattleBuffDto { Turns = 2, Defence = 2 + l * 3 } });
			Add(new ActiveBattleAbility(43, melee, 1f, 0));
			Add(new ActiveBattleAbility(48, ally, 0.5f, 2) { AllAllies = true });
			// AttackShare 0 with FixedDamage means damage ignores attack and defence: level 1
			// deals 12 + 3 = 15 and stuns for one turn.
			Add(new ActiveBattleAbility(53, ranged, 0, 2) { FixedDamage = l => 12 + l * 3, Buff = l => new BattleBuffDto { Turns = 1, Stun = true } });
			Add(new ActiveBattleAbility(89, magic, 1f, 0));
			Add(new ActiveBattleAbility(104, melee, 2f, 0));
			Add(new ActiveBattleAbility(118, ally, 2.5f, 0));
			Add(new ActiveBattleAbility(146, magic, 2.5f, 0));
			// These ids get no targets or impact here; they work through buffs that carry their
			// id.
			foreach(var id in new[] { Patience, SecondChance, 251, 252, 253, 254, 255 })
			{
				Add(new BattleAbility(id));
			}
		}

		protected BattleAbility(int id)
		{
			Id = id;
			var template = AbilityTemplate.GetById(id);
			// An id without a template counts as not consumable.
			IsConsumable = template != null && template.IsConsumable;
		}

		public int Id { get; private set; }
		public bool IsConsumable { get; private set; }

		private static void Add(BattleAbility ability)
		{
			_abilities.Add(ability.Id, ability);
		}

		/// <summary>
		/// Null for an id the engine does not know.
		/// </summary>
		public static BattleAbility GetById(int id)
		{
			BattleAbility ability;
			// On a miss TryGetValue leaves ability null, which is returned.
			_abilities.TryGetValue(id, out ability);
			return ability;
		}

		/// <summary>
		/// The buff every unit carries in a weather: its id is 251-255, its effect from the unit's attack.
		/// </summary>
		public static BattleBuffDto CreateWeatherBuff(BattleGlobaleEffects effect, float attack)
		{
			switch(effect)
			{
				case BattleGlobaleEffects.SandStorm:
					// Math.Round rounds halves to even: attack 30 gives 7.5, then 8, so
					// RangedAttack -8; Snow with attack 25 gives 2.5, then 2.
					return new BattleBuffDto { BuffId = 251, Turns = -1, RangedAttack = -(float)Math.Round(attack * 0.25f) };
				case BattleGlobaleEffects.Snow:
					return new BattleBuffDto { BuffId = 252, Turns = -1, Attack = -(float)Math.Round(attack * 0.1f) };
				case BattleGlobaleEffects.Rain:
					return new BattleBuffDto { BuffId = 253, Turns = -1, RangedAttack = -(float)Math.Round(attack * 0.2f) };
				case BattleGlobaleEffects.FireRain:
					return new BattleBuffDto { BuffId = 254, Turns = -1, Health = -5 };
				case BattleGlobaleEffects.Fog:
					return new BattleBuffDto { BuffId = 255, Turns = -1, Miss = 0.15f };
				default:
					// Any other effect, such as no weather, yields no buff.
					return null;
			}
		}
	}
}
