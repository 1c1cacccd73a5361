// Plain stand-in of the multiplayer game server, over the project's own MessageNetworking accept side: each request
// is an RrmqMessage whose type is a GameRequests value and whose content is UTF-8 JSON, answered with the same type,
// a void or an error reply. Profiles live in memory. Matchmaking pairs two searching players, or pairs one with the
// bot after BotWait; the rating period ends each UTC midnight and gives back the rested battles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CardGame.ClientBll.Common;
using CardGame.ClientBll.Multiplayer;
using CardGame.ClientBll.SinglePlayer;
using CardGame.SharedClientServer;
using CardGame.SharedClientServer.ServerOperations;
using DalsaNia.CommonTypes.MessageNetworking;

namespace TGServer
{
	public class GameService
	{
		private static readonly TimeSpan BotWait = TimeSpan.FromSeconds(3);
		private static readonly Dictionary<GameRequests, Action<SPGame, GameRequest>> _changes = new Dictionary<GameRequests, Action<SPGame, GameRequest>>
		{
			{ GameRequests.Sell, (g, r) => GetCard(g, r.CardId).Sell() },
			{ GameRequests.Upgrade, (g, r) => GetCard(g, r.CardId).Upgrade() },
			{ GameRequests.LevelUp, (g, r) => GetCard(g, r.CardId).LevelUp(CardTemplate.GetById(r.TemplateId)) },
			{ GameRequests.SpendPoints, (g, r) => GetCard(g, r.CardId).SpendPoints(r.Points) },
			{ GameRequests.Merge, (g, r) => g.UserCards.Merge(GetCard(g, r.CardId), GetCard(g, r.OtherCardId)) },
			{ GameRequests.SetHand, SetHand },
			{ GameRequests.SellSpell, (g, r) => g.SellConsumableAbility(r.AbilityId, r.Count) },
			{ GameRequests.Purchase, (g, r) => g.Purchase(GetProduct(r.Text, false)) }
		};

		private readonly object _lock = new object();
		private readonly Accounts _accounts;
		private readonly TimeSpan _turnLimit;
		private readonly List<MQChannel> _channels = new List<MQChannel>();
		private readonly Dictionary<long, GamePlayer> _players = new Dictionary<long, GamePlayer>();
		private readonly List<GameBattle> _battles = new List<GameBattle>();
		private long _battleCount;

		public GameService(Accounts accounts, TimeSpan turnLimit)
		{
			_accounts = accounts;
			_turnLimit = turnLimit;
		}

		public void Accept(MQChannel channel)
		{
			lock(_lock)
			{
				_channels.Add(channel);
			}
		}

		public void Start()
		{
			new Thread(() =>
			{
				while(true)
				{
					lock(_lock)
					{
						_channels.RemoveAll(c => c.State == MQChannelState.Closed);
						foreach(var channel in _channels)
						{
							foreach(var message in channel.GetReceivedMessages())
							{
								using(message)
								{
									Answer(channel, message);
								}
							}
						}
						Tick(DateTime.UtcNow);
					}
					Thread.Sleep(10);
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// A finished rewarded view: the multiplayer user that gamerSid names gets the ad reward; other views are not
		/// this server's.
		/// </summary>
		public void RewardAdView(string gamerSid)
		{
			lock(_lock)
			{
				long userId;
				GamePlayer player;
				if(long.TryParse(gamerSid, out userId) && _players.TryGetValue(userId, out player))
				{
					player.Change(player.Game.RewardAdView);
				}
			}
		}

		private void Answer(MQChannel channel, IMQMessage message)
		{
			using(var container = MQMessageContainer.Get())
			{
				try
				{
					var reply = Handle((GameRequests)message.TypeId, GameMessages.GetContent<GameRequest>(message), channel.UserId);
					if(reply == null)
					{
						RrmqMessage.AddResponseVoid(container, message.MessageId);
					}
					else
					{
						using(var toSend = RrmqMessage.Get())
						{
							toSend.MessageId = message.MessageId;
							toSend.SetType(message.TypeId);
							GameMessages.SetContent(toSend, reply);
							container.Add(toSend);
						}
					}
				}
				catch(Exception ex)
				{
					RrmqMessage.AddResponseException(container, ex, message.MessageId);
				}
				channel.Send(container);
			}
		}

		private GameReply Handle(GameRequests type, GameRequest request, long userId)
		{
			GamePlayer player;
			_players.TryGetValue(userId, out player);
			if(type == GameRequests.Register)
			{
				Register(userId, request.TemplateId);
				return null;
			}
			if(player == null)
			{
				return type == GameRequests.GetProfile ? null : throw new InvalidOperationException("No multiplayer hero yet.");
			}

			var game = player.Game;
			var periodStart = DateTime.UtcNow.Date;
			if(player.RestedPeriod != periodStart)
			{
				player.RestedPeriod = periodStart;
				player.Rested = GamePlayer.RestedBattles;
			}
			Action<SPGame, GameRequest> change;
			if(_changes.TryGetValue(type, out change))
			{
				player.Change(() => change(game, request));
				return GetProfile(player);
			}

			int coins = 0;
			GameReply reply;
			switch(type)
			{
				case GameRequests.GetProfile:
					return GetProfile(player);
				case GameRequests.PurchaseChest:
					var product = GetProduct(request.Text, true);
					if(request.Count < 0 || request.Count > 4)
					{
						throw new InvalidOperationException("A chest has five items.");
					}
					Chest chest = null;
					player.Change(() => chest = game.PurchaseChest(product, request.Count));
					reply = GetProfile(player);
					reply.Chest = Enumerable.Range(0, 5).Select(i => ChestItemDto.From(chest.GetItem(i))).ToList();
					return reply;
				case GameRequests.RedeemInvitationCode:
				case GameRequests.ConsumeInvitationReward:
					if(type == GameRequests.RedeemInvitationCode)
					{
						_accounts.RedeemCode(GetUser(userId), request.Text);
					}
					else
					{
						_accounts.ConsumeReward(GetUser(userId));
					}
					player.Change(() => coins = game.RewardUserInvitation());
					reply = GetProfile(player);
					reply.Coins = coins;
					return reply;
				case GameRequests.GetLeaderBoard:
					var ranked = _players.Values.OrderByDescending(p => p.Rating).ThenBy(p => p.UserId).ToList();
					reply = GetProfile(player);
					reply.LeaderBoard = new LeaderBoard(player.Rating, ranked.IndexOf(player),
						ranked.Take(50).Select(p => new LeaderBoardEntry(new LeaderBoardUser(p.UserId, p.Game.Name), p.Rating)));
					return reply;
				case GameRequests.GetLastOperations:
					return new GameReply { Operations = Enumerable.Reverse(player.Operations).ToList() };
				case GameRequests.SearchBattle:
					if(!game.GetInHandCards().Any())
					{
						throw new InvalidOperationException("No cards in hand.");
					}
					if(player.SearchingSince == null && !IsInBattle(player))
					{
						player.SearchingSince = DateTime.UtcNow;
						player.Reward = null;
					}
					return GetSearchState(player);
				case GameRequests.StopSearchingBattle:
					player.SearchingSince = null;
					return GetSearchState(player);
				case GameRequests.GetSearchState:
					return GetSearchState(player);
				case GameRequests.GetBattleChanges:
					return new GameReply { Changes = GetBattle(player, request).GetChanges(player, request.From) };
				case GameRequests.Move:
					GetBattle(player, request).Move(player, request.AbilityId, request.Position);
					return null;
				case GameRequests.EndTurn:
					GetBattle(player, request).Move(player, 0, null);
					return null;
				case GameRequests.LeaveBattle:
					GetBattle(player, request).Leave(player);
					return null;
				case GameRequests.GetReward:
					if(player.Reward == null)
					{
						return null;
					}
					reply = GetProfile(player);
					reply.Reward = BattleRewardDto.From(player.Reward);
					return reply;
				default:
					throw new InvalidOperationException("Unknown request " + type);
			}
		}

		private void Register(long userId, int heroTemplateId)
		{
			var hero = CardTemplate.GetById(heroTemplateId);
			if(_players.ContainsKey(userId) || hero == null || !hero.IsHero)
			{
				throw new InvalidOperationException("The hero cannot be registered.");
			}
			_players.Add(userId, new GamePlayer { UserId = userId, Game = SPGame.Create(GetUser(userId).NickName, hero.Id, null, null) });
		}

		/// <summary>
		/// Starts the battles of the searching players, oldest first, and passes the turns whose time is up.
		/// </summary>
		private void Tick(DateTime now)
		{
			var searching = _players.Values.Where(p => p.SearchingSince != null).OrderBy(p => p.SearchingSince).ToList();
			for(int i = 0; i + 1 < searching.Count; i += 2)
			{
				StartBattle(searching[i], searching[i + 1]);
			}
			if(searching.Count % 2 == 1 && now - searching.Last().SearchingSince > BotWait)
			{
				StartBattle(null, searching.Last());
			}

			_battles.RemoveAll(b => b.IsFinished);
			_battles.ForEach(b => b.Tick(now));
		}

		private void StartBattle(GamePlayer top, GamePlayer bottom)
		{
			var battle = new GameBattle(++_battleCount, top, bottom, _turnLimit);
			foreach(var player in new[] { top, bottom }.Where(p => p != null))
			{
				player.SearchingSince = null;
				player.Battle = battle;
			}
			_battles.Add(battle);
		}

		private GameReply GetProfile(GamePlayer player)
		{
			return new GameReply { Profile = player.GetProfile(DateTime.UtcNow.Date.AddDays(1)) };
		}

		private static GameReply GetSearchState(GamePlayer player)
		{
			var state = player.SearchingSince != null ? BattleSearchState.Searching : IsInBattle(player) ? BattleSearchState.Found : BattleSearchState.None;
			return new GameReply { SearchState = state, BattleId = player.Battle == null ? 0 : player.Battle.Id };
		}

		private static bool IsInBattle(GamePlayer player)
		{
			return player.Battle != null && player.Battle.IsPlaying(player);
		}

		private static GameBattle GetBattle(GamePlayer player, GameRequest request)
		{
			if(player.Battle == null || player.Battle.Id != request.BattleId)
			{
				throw new InvalidOperationException("Not in this battle.");
			}
			return player.Battle;
		}

		private User GetUser(long userId)
		{
			return _accounts.GetByIds(new[] { userId }).Single();
		}

		private static IUserCard GetCard(SPGame game, long id)
		{
			var card = game.UserCards.GetAll().FirstOrDefault(c => c.Id == id);
			if(card == null)
			{
				throw new InvalidOperationException("No such card.");
			}
			return card;
		}

		/// <summary>
		/// A multiplayer coin product (a chest when chest is true); real money is paid in the store.
		/// </summary>
		private static PurchaseType GetProduct(string id, bool chest)
		{
			var product = PurchaseType.GetById(id);
			if(product == null || !product.IsMultiplayer || product.IsRealMoney || (product.ChestType != null) != chest)
			{
				throw new InvalidOperationException("The product is not sold here.");
			}
			return product;
		}

		/// <summary>
		/// Hand positions are 8..14, one card each.
		/// </summary>
		private static void SetHand(SPGame game, GameRequest request)
		{
			if(request.Hand.Values.Any(p => p < 8 || p > 14) || request.Hand.Values.Distinct().Count() != request.Hand.Count)
			{
				throw new InvalidOperationException("The hand's positions are 8 to 14.");
			}
			game.SetInHandCards(request.Hand.Select(p => new UserCardAndPostion(GetCard(game, p.Key), p.Value)).ToList());
		}
	}
}
