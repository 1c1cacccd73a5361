/*
 * Mirrors a server-run multiplayer battle on the client. Each GetChanges asks the server for the
 * changes after the count already received. It applies them under _lock to a local array of units
 * and advances that count, so the mirror and the counter stay in step. The full-info change sets
 * the side, opponent, state and result; later changes update units and the acting unit. Moves and
 * turn ends are only sent, and their effects arrive through later GetChanges calls. Any failed
 * request marks the battle Stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.BattleEngine.BattleUnitAbilities;
using CardGame.BattleEngine.Changes;
using CardGame.SharedClientServer;
using CardGame.SharedClientServer.ServerOperations;

namespace CardGame.ClientBll.Multiplayer
{
	/// <summary>
	/// A battle the game server plays: GetChanges fetches its new changes and applies them to a local mirror of the units,
	/// on which targeting and tooltips work. The move is ChangeUnitAbility, after which the server ends the turn (also
	/// when the turn limit runs out); EndTurn passes. The state is Stopped once the server does not answer.
	/// </summary>
	internal class MPBattle : IBattle
	{
		/// <summary>
		/// The other player as seen locally: an id and a name, with no spells visible.
		/// </summary>
		private class Opponent : IBattleUser
		{
			public long Id { get; set; }
			public string Name { get; set; }
			public IEnumerable<int> ConsumableAbilityIds { get { return new int[0]; } }

			public int GetConsumableAbilityCount(int abilityId)
			{
				return 0;
			}
		}

		private readonly object _lock = new object();
		private readonly MPGame _game;
		private readonly long _id;
		private readonly Dictionary<int, int> _spells;
		/// <summary>
		/// Indexed directly by position. GetUnitByPostion reads only slots 1 to 14.
		/// </summary>
		private readonly BattleUnit[] _units = new BattleUnit[15];
		private Opponent _opponent;
		private bool _isTop;
		/// <summary>
		/// The number of changes applied so far, sent as From so the server returns only newer
		/// ones.
		/// </summary>
		private int _received;
		private BattleState _state;
		private BattleResult _result;
		private BattleUnit _acting;
		private bool _disposed;

		public MPBattle(MPGame game, long id, Dictionary<int, int> spells)
		{
			_game = game;
			_id = id;
			// Copied, so spells spent in this battle leave the caller's dictionary unchanged.
			_spells = new Dictionary<int, int>(spells);
		}

		public BattleState State { get { lock(_lock) { return _state; } } }
		public IBattleUnit CurrentActingUnit { get { lock(_lock) { return _acting; } } }

		public IEnumerable<IBattleChange> GetChanges()
		{
			// After Dispose no request is made. An empty result then looks the same as a failed or
			// empty reply.
			var reply = _disposed ? null : Send(GameRequests.GetBattleChanges, _received);
			if(reply == null)
			{
				return new IBattleChange[0];
			}

			// The changes are converted before the lock is taken, so the lock covers only counting
			// and applying. They are applied in the order the server sent them.
			var changes = reply.Changes.Select(c => c.ToChange()).ToArray();
			lock(_lock)
			{
				_received += changes.Length;
				foreach(var change in changes)
				{
					Apply(change);
				}
			}
			return changes;
		}

		public IBattleUnit GetUnitByPostion(int position)
		{
			lock(_lock)
			{
				// Positions out of range, such as 0 or 15, give null instead of throwing.
				return position >= 1 && position <= 14 ? _units[position] : null;
			}
		}

		public void ChangeUnitAbility(IBattleUnitAbility ability, IBattleUnit target)
		{
			// A null ability sends id 0 and a null target sends no position. Nothing changes
			// locally until the server reports it.
			Send(GameRequests.Move, 0, ability == null ? 0 : ability.BattleAbility.Id, target == null ? (int?)null : target.Position);
		}

		public void EndTurn()
		{
			Send(GameRequests.EndTurn);
		}

		public bool IsWinner(IBattleUser user)
		{
			lock(_lock)
			{
				var topWon = _result == BattleResult.TopWon;
				// The result is decided by side. If the result is anything but TopWon, Draw or
				// None and _isTop is false, the local player wins and the opponent does not. Any
				// other user object gives false.
				return _result != BattleResult.Draw && _result != BattleResult.None && (user == _game && topWon == _isTop || user == _opponent && topWon != _isTop);
			}
		}

		public int GetConsumbaleAbilityCount(IBattleUser user, int abilityId)
		{
			lock(_lock)
			{
				int count;
				// Only the local player has counts; the opponent and unknown ids give 0.
				return user == _game && _spells.TryGetValue(abilityId, out count) ? count : 0;
			}
		}

		/// <summary>
		/// Leaving a battle in progress passes the player's turns from then on.
		/// </summary>
		public void Dispose()
		{
			// LeaveBattle is sent at most once, and only while the battle is in progress. Send
			// absorbs a failure, and the battle is marked disposed either way.
			if(!_disposed && State == BattleState.InProgress)
			{
				Send(GameRequests.LeaveBattle);
			}
			_disposed = true;
		}

		private GameReply Send(GameRequests type, int from = 0, int abilityId = 0, int? position = null)
		{
			try
			{
				return _game.Request(type, new GameRequest { BattleId = _id, From = from, AbilityId = abilityId, Position = position });
			}
			catch(Exception)
			{
				// Callers treat the null return as no reply, and every later State read sees
				// Stopped.
				lock(_lock)
				{
					_state = BattleState.Stopped;
				}
				return null;
			}
		}

		private void Apply(IBattleChange change)
		{
			var full = change as BattleFullInfoChange;
			var next = change as NextTurnChange;
			var unit = change as UnitChangedChange;
			var action = change as AbilityOrBuffActionChange;
			if(full != null)
			{
				// The local side is found by comparing User1 with this player's id.
				_isTop = full.User1.UserId == _game.Id;
				var other = _isTop ? full.User2 : full.User1;
				// The opponent object is made only once, so unit owners and IsWinner keep
				// comparing against the same reference.
				_opponent = _opponent ?? new Opponent { Id = other.UserId, Name = other.Name };
				full.Units.ForEach(SetUnit);
				_state = full.State;
				_result = full.Result;
				// Null when no unit is acting.
				_acting = GetUnit(full.CurrentActingPosition);
			}
			else if(next != null)
			{
				_acting = GetUnit(next.CurrentActingPosition);
			}
			else if(unit != null)
			{
				SetUnit(unit.Unit);
			}
			else if(action != null)
			{
				action.ChangedUnits.ForEach(SetUnit);
				var template = AbilityTemplate.GetById(action.CastedAbilityId);
				// Only a non-buff cast of a consumable ability by the local player uses up a
				// spell. The caster's slot must already hold a unit.
				if(!action.IsBuff && template != null && template.IsConsumable && _units[action.CasterPosition].Owner == _game)
				{
					_spells[template.Id]--;
				}
			}
		}

		private void SetUnit(BattleUnitDto state)
		{
			if(_units[state.Position] == null)
			{
				// A new slot gets its owner once, by comparing the position's side with _isTop.
				// Later states only replace State, so callers keep the same unit object.
				_units[state.Position] = new BattleUnit(this, state.Position.IsTop() == _isTop ? (IBattleUser)_game : _opponent, state);
			}
			else
			{
				_units[state.Position].State = state;
			}
		}

		private BattleUnit GetUnit(int? position)
		{
			return position == null ? null : _units[position.Value];
		}
	}
}
