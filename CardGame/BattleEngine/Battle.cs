/*
 * Runs a local battle and records everything that happens as a queue of change objects, which
 * GetChanges drains. Once both sides have joined, Start rolls the weather and calls Advance.
 * Advance builds each round, plays bot units on the spot and stops when a player's unit must move.
 * The player sets a move with ChangeUnitAbility and commits it with EndTurn. EndTurn resolves the
 * move through Act, then Cast or Pass, and resumes Advance. CheckEnd runs after each round start
 * and after each move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine.BattleAbilities;
using CardGame.BattleEngine.BattleAbilities.Features;
using CardGame.BattleEngine.BattleUnitAbilities;
using CardGame.BattleEngine.Changes;
using CardGame.ClientBll.SinglePlayer;

namespace CardGame.BattleEngine
{
	/// <summary>
	/// A local battle; it starts when both users are added. Each round the living units act one at a time, bottom and top
	/// alternately by position; a stunned unit loses its turn. The bot's units play at once, a player's unit waits for
	/// EndTurn. A side with no living unit loses; after MaxTurns rounds it is a draw. Every public member takes the lock.
	/// </summary>
	public class Battle : IBattle
	{
		public const int MaxTurns = 30;

		private readonly object _lock = new object();
		private readonly Random _random;
		private readonly List<IBattleChange> _changes = new List<IBattleChange>();
		/// <summary>
		/// Indexed by position: slot 0 stays unused, slots 1-14 hold units, and empty slots are
		/// null.
		/// </summary>
		private readonly BattleUnit[] _units = new BattleUnit[15];
		/// <summary>
		/// Remaining uses of each user's consumable abilities, copied from the user when it joins
		/// and decremented by Cast.
		/// </summary>
		private readonly Dictionary<(IBattleUser, int), int> _spells = new Dictionary<(IBattleUser, int), int>();
		/// <summary>
		/// Units still due to act this round, in acting order. StartRound fills it and Advance
		/// takes units from the front.
		/// </summary>
		private readonly List<BattleUnit> _order = new List<BattleUnit>();
		private IBattleUser _top, _bottom;
		/// <summary>
		/// The player's unit that is waiting for EndTurn. It is null while no player move is
		/// pending and after the battle ends.
		/// </summary>
		private BattleUnit _acting;
		/// <summary>
		/// The move set through ChangeUnitAbility for _acting. EndTurn consumes and clears it; if
		/// none was set, the unit passes.
		/// </summary>
		private IBattleUnitAbility _ability;
		private IBattleUnit _target;
		private BattleState _state;
		private BattleResult _result;
		private BattleGlobaleEffects _globalEffect;
		private int _turn;
		/// <summary>
		/// True from the start of a round until that round's first NextTurnChange, which carries it
		/// as GlobalTurn.
		/// </summary>
		private bool _globalTurn;

		public Battle() : this(new Random())
		{
		}

		/// <summary>
		/// random decides the weather and the misses.
		/// </summary>
		public Battle(Random random)
		{
			_random = random;
		}

		public BattleState State { get { lock(_lock) { return _state; } } }
		public BattleResult Result { get { lock(_lock) { return _result; } } }
		public IBattleUnit CurrentActingUnit { get { lock(_lock) { return _acting; } } }

		private IEnumerable<BattleUnit> Units { get { return _units.Where(u => u != null); } }

		public void AddUser(BattleUserLocations location, IBattleUser user, IEnumerable<BattleUnitPrototypeAndPosition> units)
		{
			lock(_lock)
			{
				if(location == BattleUserLocations.Top)
				{
					_top = user;
				}
				else
				{
					_bottom = user;
				}

				foreach(var unit in units)
				{
					_units[unit.Position] = BattleUnit.Create(this, user, unit.Prototype, unit.Position);
				}
				foreach(var id in user.ConsumableAbilityIds)
				{
					_spells[(user, id)] = user.GetConsumableAbilityCount(id);
				}

				// Start runs once both users are set, since GetFullInfo reads both of them.
				if(_top != null && _bottom != null)
				{
					Start();
				}
			}
		}

		public IEnumerable<IBattleChange> GetChanges()
		{
			lock(_lock)
			{
				// Copies the queue and then clears it, so each change is handed out once; a call
				// with nothing new returns an empty array.
				var changes = _changes.ToArray();
				_changes.Clear();
				return changes;
			}
		}

		public IBattleUnit GetUnitByPostion(int position)
		{
			lock(_lock)
			{
				// A position outside 1-14 gives null instead of an index error.
				return position >= 1 && position <= 14 ? _units[position] : null;
			}
		}

		public void ChangeUnitAbility(IBattleUnitAbility ability, IBattleUnit target)
		{
			lock(_lock)
			{
				// The call is ignored unless the ability belongs to the acting unit; the target is
				// checked later, in Act.
				if(_acting != null && ability != null && ability.BattleUnit == _acting)
				{
					_ability = ability;
					_target = target;
				}
			}
		}

		public void EndTurn()
		{
			lock(_lock)
			{
				// Nothing happens unless a player's unit is waiting to move.
				if(_acting == null || _acting.Owner is BotBattleUser)
				{
					return;
				}

				// Act clears _acting and may finish the battle; in that case Advance returns at
				// once.
				Act(_acting, _ability, _target);
				_ability = null;
				_target = null;
				Advance();
			}
		}

		public bool IsWinner(IBattleUser user)
		{
			lock(_lock)
			{
				// Returns false for every user on a draw or before the battle ends.
				return _result == BattleResult.TopWon && user == _top || _result == BattleResult.BottomWon && user == _bottom;
			}
		}

		public int GetConsumbaleAbilityCount(IBattleUser user, int abilityId)
		{
			lock(_lock)
			{
				int count;
				return _spells.TryGetValue((user, abilityId), out count) ? count : 0;
			}
		}

		public void Dispose()
		{
		}

		private void Start()
		{
			// Next(10) gives 0-9, and 0-4 map to effects 1-5 (for example, 2 gives Rain), so each
			// effect has a 10% chance and None has 50%.
			var weather = _random.Next(10);
			_globalEffect = weather < 5 ? (BattleGlobaleEffects)(weather + 1) : BattleGlobaleEffects.None;
			foreach(var unit in Units)
			{
				// The buff is sized from each unit's own attack; a unit for which it returns null
				// gets no buff.
				var buff = BattleAbility.CreateWeatherBuff(_globalEffect, unit.State.Attack);
				if(buff != null)
				{
					unit.AddBuff(buff);
				}
			}

			_state = BattleState.InProgress;
			// The snapshot is queued before the first NextTurnChange.
			_changes.Add(GetFullInfo());
			Advance();
		}

		/// <summary>
		/// Moves to the next acting unit, playing the bot's, until a player's unit is due or the battle ends.
		/// </summary>
		private void Advance()
		{
			while(_state == BattleState.InProgress)
			{
				if(_order.Count == 0)
				{
					// _turn is raised in StartRound, so this check is reached after MaxTurns full
					// rounds have been played.
					if(_turn == MaxTurns)
					{
						Finish(BattleResult.Draw);
					}
					else
					{
						StartRound();
					}
					// continue checks _state again, so a draw, or a round start that decides the
					// battle, stops the loop.
					continue;
				}

				var unit = _order[0];
				_order.RemoveAt(0);
				// A unit killed earlier in the round is dropped when its place in the order comes
				// up.
				if(unit.IsDead)
				{
					continue;
				}

				// Read before StartTurn, which can expire the stun. A one-turn stun therefore
				// still costs this turn, while the unit's cooldowns and buffs still count down.
				var stunned = unit.IsStunned;
				if(unit.StartTurn())
				{
					_changes.Add(new UnitChangedChange { Unit = unit.State.Clone() });
				}
				if(stunned)
				{
					continue;
				}

				_acting = unit;
				_changes.Add(new NextTurnChange { GlobalTurn = _globalTurn, Turn = new BattleTurnDto { Turn = _turn }, CurrentActingPosition = unit.Position });
				_globalTurn = false;
				var bot = unit.Owner as BotBattleUser;
				if(bot == null)
				{
					// _acting stays set; the loop resumes from EndTurn.
					return;
				}

				IBattleUnit target;
				var ability = bot.ChooseMove(unit, out target);
				Act(unit, ability, target);
			}
		}

		/// <summary>
		/// Orders the round's units and ticks the buffs that change health.
		/// </summary>
		private void StartRound()
		{
			_turn++;
			_globalTurn = true;
			var bottom = GetLiving(false);
			var top = GetLiving(true);
			for(int i = 0; i < Math.Max(bottom.Length, top.Length); i++)
			{
				// Takes bottom and top units in turn by position; a longer side's extra units come
				// last. For example, bottom 8, 9, 10 and top 1 give the order 8, 1, 9, 10.
				_order.AddRange(bottom.Skip(i).Take(1).Concat(top.Skip(i).Take(1)));
			}

			// ToList fixes the tick list before any health changes. Each buff id gets one change
			// that lists all its holders. A unit killed by a tick stays in _order, and Advance
			// skips it.
			var ticks = bottom.Concat(top).SelectMany(u => u.State.Buffs.Where(b => b.Health != 0).Select(b => new { Unit = u, Buff = b })).ToList();
			foreach(var tick in ticks.GroupBy(t => t.Buff.BuffId))
			{
				var change = new AbilityOrBuffActionChange { IsBuff = true, CastedAbilityId = tick.Key };
				foreach(var t in tick)
				{
					t.Unit.ChangeHealth(t.Buff.Health);
					change.Impacts.Add(new UnitImpact { Position = t.Unit.Position, Total = t.Buff.Health });
					change.ChangedUnits.Add(t.Unit.State.Clone());
				}
				_changes.Add(change);
			}
			CheckEnd();
		}

		/// <summary>
		/// The unit's move: a cast when the ability is enabled and the target one of its targets, else a pass.
		/// </summary>
		private void Act(BattleUnit unit, IBattleUnitAbility ability, IBattleUnit target)
		{
			_acting = null;
			var active = ability == null ? null : ability.BattleAbility as ActiveBattleAbility;
			// The unit passes when there is no ability, the ability is not active, it is disabled,
			// or the target is not among its current targets. Abilities that need no target skip
			// the target check.
			if(active != null && active.IsEnabled(unit) && (!active.RequiresTarget || active.GetTargets(unit).Contains(target)))
			{
				Cast(unit, ability, active, target);
			}
			else
			{
				Pass(unit);
			}
			CheckEnd();
		}

		private void Cast(BattleUnit unit, IBattleUnitAbility ability, ActiveBattleAbility active, IBattleUnit target)
		{
			var impact = new BattleAbilityImpact(ability);
			// All effects are collected before any health changes, so every hit unit is judged on
			// its state from before the cast.
			active.CollectImpact(unit, target, impact);
			if(active.Cooldown > 0)
			{
				// The extra 1 covers the caster's own next StartTurn. For example, Cooldown 2
				// stores 3, which counts down to 2, 1 and 0, so the ability is blocked for two own
				// turns.
				unit.SetCooldown(active.Id, active.Cooldown + 1);
			}
			if(active.IsConsumable)
			{
				// IsEnabled required a count above 0, so the entry exists here.
				_spells[(unit.Owner, active.Id)]--;
			}

			var change = new AbilityOrBuffActionChange { CasterPosition = unit.Position, CastedAbilityId = active.Id };
			foreach(BattleUnit hit in impact.Units)
			{
				// Only hits on the other side can miss. A missed unit gets no health change and no
				// buff, and it is left out of ChangedUnits.
				if(hit.Position.IsTop() != unit.Position.IsTop() && _random.NextDouble() < hit.MissChance)
				{
					change.MissedPositions.Add(hit.Position);
					continue;
				}

				var total = impact.GetImpact(hit).Total;
				// A net change of zero is left out of Impacts, but the unit is still listed in
				// ChangedUnits.
				if(total != 0)
				{
					hit.ChangeHealth(total);
					change.Impacts.Add(new UnitImpact { Position = hit.Position, Total = total });
				}
				foreach(var buff in impact.GetBuffs(hit))
				{
					hit.AddBuff(buff);
				}
				change.ChangedUnits.Add(hit.State.Clone());
			}
			_changes.Add(change);
			// Otherwise the caster's new cooldown would reach clients only if the caster was among
			// the units hit.
			if(active.Cooldown > 0 && !impact.Units.Contains(unit))
			{
				_changes.Add(new UnitChangedChange { Unit = unit.State.Clone() });
			}
		}

		/// <summary>
		/// A unit with Patience gains attack for each turn it passes.
		/// </summary>
		private void Pass(BattleUnit unit)
		{
			var patience = unit.GetBuff(BattleAbility.Patience);
			if(patience != null)
			{
				// The buff lives in the unit's state, so the gain adds up over passes. Without
				// Patience, a pass records nothing.
				patience.Attack += BattleAbility.PatienceAttack;
				_changes.Add(new AbilityOrBuffActionChange { CasterPosition = unit.Position, CastedAbilityId = BattleAbility.Patience, ChangedUnits = { unit.State.Clone() } });
			}
		}

		private void CheckEnd()
		{
			bool top = GetLiving(true).Any(), bottom = GetLiving(false).Any();
			// The state check stops a result that is already decided from being overwritten.
			if(_state == BattleState.InProgress && !(top && bottom))
			{
				// If both sides are empty, the result is Draw.
				Finish(top ? BattleResult.TopWon : bottom ? BattleResult.BottomWon : BattleResult.Draw);
			}
		}

		private void Finish(BattleResult result)
		{
			_result = result;
			_state = BattleState.Finished;
			_acting = null;
			// Emptying the order and _acting leaves no unit able to act after the battle ends.
			_order.Clear();
			_changes.Add(GetFullInfo());
		}

		private BattleUnit[] GetLiving(bool top)
		{
			return Units.Where(u => !u.IsDead && u.Position.IsTop() == top).ToArray();
		}

		private BattleFullInfoChange GetFullInfo()
		{
			return new BattleFullInfoChange
			{
				GlobalEffect = _globalEffect,
				User1 = new BattleUserDto { UserId = _top.Id, Name = _top.Name },
				User2 = new BattleUserDto { UserId = _bottom.Id, Name = _bottom.Name },
				Units = Units.Select(u => u.State.Clone()).ToList(),
				CurrentActingPosition = _acting == null ? (int?)null : _acting.Position,
				State = _state,
				Result = _result
			};
		}
	}
}
