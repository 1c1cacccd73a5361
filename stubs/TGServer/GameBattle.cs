// Plain stand-in of the game server: one battle, played by CardGame.BattleEngine.Battle between two players, or a
// player (bottom) and the bot. A player's turn passes when the turn limit runs out after the player got the turn
// (at the latest DeliveryGrace later), or at once once the player has left. At the end both players are rewarded.
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.BattleEngine.Changes;
using CardGame.ClientBll.SinglePlayer;
using CardGame.SharedClientServer.ServerOperations;

namespace TGServer
{
	public class GameBattle
	{
		private const int MaxChangesPerReply = 20;
		private static readonly TimeSpan DeliveryGrace = TimeSpan.FromSeconds(10);

		private readonly Battle _battle = new Battle();
		private readonly GamePlayer _top, _bottom;
		private readonly TimeSpan _turnLimit;
		private readonly List<BattleChangeDto> _changes = new List<BattleChangeDto>();
		private readonly HashSet<GamePlayer> _left = new HashSet<GamePlayer>();
		private int _turnIndex = -1;
		private bool _turnDelivered;
		private DateTime _deadline;

		/// <summary>
		/// top null: the bot, with as many random cards at the hero's level as the player has in hand.
		/// </summary>
		public GameBattle(long id, GamePlayer top, GamePlayer bottom, TimeSpan turnLimit)
		{
			Id = id;
			_top = top;
			_bottom = bottom;
			_turnLimit = turnLimit;
			if(top == null)
			{
				var level = bottom.Game.UserCards.Hero.LocalLevel;
				_battle.AddUser(BattleUserLocations.Top, BotBattleUser.Create(), Enumerable.Range(1, bottom.Game.GetInHandCards().Count())
					.Select(p => new BattleUnitPrototypeAndPosition(new RandomCardInfo { MinLevel = level, MaxLevel = level }.GenerateBattleUnitPrototype(), p)).ToList());
			}
			else
			{
				_battle.AddUser(BattleUserLocations.Top, top.Game, GetUnits(top, true));
			}
			_battle.AddUser(BattleUserLocations.Bottom, bottom.Game, GetUnits(bottom, false));
			Collect();
		}

		public long Id { get; private set; }
		public bool IsFinished { get { return _battle.State == BattleState.Finished; } }

		private GamePlayer Acting
		{
			get
			{
				var unit = _battle.CurrentActingUnit;
				return new[] { _top, _bottom }.FirstOrDefault(p => p != null && unit != null && unit.Owner == p.Game);
			}
		}

		public bool IsPlaying(GamePlayer player)
		{
			return !IsFinished && !_left.Contains(player);
		}

		/// <summary>
		/// The changes from index from on, at most MaxChangesPerReply; the acting player's turn clock starts when they
		/// hold the turn.
		/// </summary>
		public List<BattleChangeDto> GetChanges(GamePlayer player, int from)
		{
			if(!_turnDelivered && Acting == player && from <= _turnIndex && _turnIndex < from + MaxChangesPerReply)
			{
				_turnDelivered = true;
				_deadline = DateTime.UtcNow + _turnLimit;
			}
			return _changes.Skip(from).Take(MaxChangesPerReply).ToList();
		}

		/// <summary>
		/// The acting unit's move when it is the player's; an unknown ability passes.
		/// </summary>
		public void Move(GamePlayer player, int abilityId, int? position)
		{
			var unit = _battle.CurrentActingUnit;
			if(Acting != player)
			{
				return;
			}
			_battle.ChangeUnitAbility(unit.Abilities.FirstOrDefault(a => a.BattleAbility.Id == abilityId), position == null ? null : _battle.GetUnitByPostion(position.Value));
			_battle.EndTurn();
			Collect();
		}

		public void Leave(GamePlayer player)
		{
			_left.Add(player);
		}

		public void Tick(DateTime now)
		{
			var acting = Acting;
			if(acting != null && (_left.Contains(acting) || now > _deadline))
			{
				_battle.EndTurn();
				Collect();
			}
		}

		private static List<BattleUnitPrototypeAndPosition> GetUnits(GamePlayer player, bool top)
		{
			return player.Game.GetInHandCards().Select(c => new BattleUnitPrototypeAndPosition(c.UserCard, top ? c.Position.GetOpposite() : c.Position)).ToList();
		}

		/// <summary>
		/// Takes the battle's changes, naming the users by their accounts, and rewards the players at the end.
		/// </summary>
		private void Collect()
		{
			foreach(var change in _battle.GetChanges())
			{
				var full = change as BattleFullInfoChange;
				if(full != null)
				{
					SetUser(full.User1, _top);
					SetUser(full.User2, _bottom);
				}
				if(change is NextTurnChange)
				{
					_turnIndex = _changes.Count;
					_turnDelivered = false;
					_deadline = DateTime.UtcNow + _turnLimit + DeliveryGrace;
				}
				_changes.Add(BattleChangeDto.From(change));
				if(full != null && full.State == BattleState.Finished)
				{
					Reward(_top);
					Reward(_bottom);
				}
			}
		}

		private static void SetUser(BattleUserDto user, GamePlayer player)
		{
			if(player != null)
			{
				user.UserId = player.UserId;
				user.Name = player.Game.Name;
			}
		}

		private void Reward(GamePlayer player)
		{
			if(player == null)
			{
				return;
			}
			player.Change(() =>
			{
				var reward = player.Game.GetReward(_battle, null, null, null, player.Rested > 0);
				player.Game.ConsumeAbilities(_battle);
				player.AddResult(_battle.IsWinner(player.Game), _battle.Result == BattleResult.Draw);
				if(player.Battle == this)
				{
					player.Reward = reward;
				}
			});
		}
	}
}
