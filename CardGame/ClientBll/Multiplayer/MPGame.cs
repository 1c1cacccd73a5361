using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.ClientBll.SinglePlayer;
using CardGame.SharedClientServer;
using CardGame.SharedClientServer.ServerOperations;
using DalsaNia.BasicClientServices;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;
using DalsaNia.CommonTypes.DB;
using DalsaNia.CommonTypes.MessageNetworking;

namespace CardGame.ClientBll.Multiplayer
{
	/// <summary>
	/// The multiplayer profile, kept by the game server (the service Game, over an RrmqChannel). Every change is a request
	/// that may throw (RrmqChannelException with the server's reason); its reply, the new profile, is applied in place,
	/// so cards keep their identity. The search state is polled while searching. The same object is the battle user.
	/// </summary>
	public class MPGame : ClientGameBase, IClientGame, IUserCards, IDisposable
	{
		public const string ServiceName = "Game";

		private readonly object _lock = new object();
		private readonly RrmqChannel _channel;
		private readonly List<MPUserCard> _cards = new List<MPUserCard>();
		private Dictionary<int, int> _spells = new Dictionary<int, int>();
		private BattleSearchState _searchState;
		private long _foundBattleId;
		private long _joinedBattleId;
		private MPBattle _battle;
		private volatile bool _disposed;

		private MPGame(ClientTG clientTG, RrmqChannel channel, ISqlDB contentDB) : base(contentDB)
		{
			ClientTG = clientTG;
			_channel = channel;
			Operations = new UserOperationTexts(contentDB);
		}

		public ClientTG ClientTG { get; private set; }
		public long Id { get { return ClientTG.Id; } }
		public string Name { get; private set; }
		public int Coins { get; private set; }
		public int BattlesWon { get; private set; }
		public int BattlesDraw { get; private set; }
		public int BattlesLost { get; private set; }
		public int RemainingRestedBattles { get; private set; }
		/// <summary>UTC: the end of the rating period.</summary>
		public DateTime NextRewardAt { get; private set; }
		public BattleSearchState SearchState { get { lock(_lock) { return _searchState; } } }
		public IUserCards UserCards { get { return this; } }
		public UserOperationTexts Operations { get; private set; }
		public IEnumerable<int> ConsumableAbilityIds { get { lock(_lock) { return _spells.Keys.ToArray(); } } }
		public bool HasCardsToLevelUp { get { return GetAll().Any(c => c.PointsToSpend > 0 || c.EvolutionPending); } }
		public IUserCard Hero { get { return GetAll().First(c => c.Template.IsHero); } }

		public static void Register(ClientTG clientTG, CardTemplate hero, bool isTest)
		{
			using(var channel = clientTG.OpenRrmqChannel(ServiceName))
			{
				Request(channel, GameRequests.Register, new GameRequest { TemplateId = hero.Id, IsTest = isTest });
			}
		}

		/// <summary>
		/// Null when the account has no multiplayer hero yet.
		/// </summary>
		public static MPGame Create(ClientTG clientTG, ISqlDB contentDB)
		{
			var channel = clientTG.OpenRrmqChannel(ServiceName);
			try
			{
				var reply = Request(channel, GameRequests.GetProfile, null);
				if(reply == null)
				{
					channel.Dispose();
					return null;
				}
				var game = new MPGame(clientTG, channel, contentDB);
				game.Apply(reply);
				return game;
			}
			catch
			{
				channel.Dispose();
				throw;
			}
		}

		public void Refresh()
		{
			Apply(Request(GameRequests.GetProfile, null));
		}

		public IEnumerable<IUserCard> GetAll()
		{
			lock(_lock)
			{
				return _cards.ToArray();
			}
		}

		public int GetConsumableAbilityCount(int abilityId)
		{
			lock(_lock)
			{
				int count;
				return _spells.TryGetValue(abilityId, out count) ? count : 0;
			}
		}

		public IEnumerable<UserCardAndPostion> GetInHandCards()
		{
			lock(_lock)
			{
				return _cards.Where(c => c.HandPosition != null).OrderBy(c => c.HandPosition).Select(c => new UserCardAndPostion(c, c.HandPosition.Value)).ToArray();
			}
		}

		public void SetInHandCards(IEnumerable<UserCardAndPostion> cards)
		{
			Change(GameRequests.SetHand, new GameRequest { Hand = cards.ToDictionary(c => c.UserCard.Id, c => c.Position) });
		}

		public void SellConsumableAbility(int abilityId, int count)
		{
			Change(GameRequests.SellSpell, new GameRequest { AbilityId = abilityId, Count = count });
		}

		/// <summary>
		/// Coin products only: real money goes through the store and ClientTG.RegisterPurchase, then Refresh.
		/// </summary>
		public void Purchase(PurchaseType purchaseType)
		{
			Change(GameRequests.Purchase, new GameRequest { Text = purchaseType.Id });
		}

		public Chest PurchaseChest(PurchaseType purchaseType, int choice)
		{
			var reply = Change(GameRequests.PurchaseChest, new GameRequest { Text = purchaseType.Id, Count = choice });
			return new Chest(reply.Chest.Select(i => i.ToItem()).ToArray());
		}

		public UserCardMergeInfo GetMergeInfo(IUserCard a, IUserCard b)
		{
			return UserCardCollection.CreateMergeInfo(a, b);
		}

		/// <summary>
		/// Returns a or b, whichever the server kept.
		/// </summary>
		public IUserCard Merge(IUserCard a, IUserCard b)
		{
			Change(GameRequests.Merge, new GameRequest { CardId = a.Id, OtherCardId = b.Id });
			return a.IsDeleted ? b : a;
		}

		/// <summary>
		/// Takes the player's own profile with it.
		/// </summary>
		public LeaderBoard GetLeaderBoard()
		{
			return Change(GameRequests.GetLeaderBoard, null).LeaderBoard;
		}

		/// <summary>
		/// The newest first.
		/// </summary>
		public IEnumerable<UserOperation> GetLastOperations()
		{
			return Request(GameRequests.GetLastOperations, null).Operations.Select(o => o.ToOperation()).ToArray();
		}

		/// <summary>
		/// Redeems a friend's code and returns the coins it gave.
		/// </summary>
		public int RedeemInvitationCode(string code)
		{
			return Change(GameRequests.RedeemInvitationCode, new GameRequest { Text = code }).Coins;
		}

		/// <summary>
		/// Takes the reward for a friend who redeemed this player's code; returns its coins.
		/// </summary>
		public int ConsumerInvitationReward()
		{
			return Change(GameRequests.ConsumeInvitationReward, null).Coins;
		}

		public void SearchBattle()
		{
			SetSearchState(Request(GameRequests.SearchBattle, null));
			Cpdr.Get<IThreading>().CreateThread(PollSearchState);
		}

		public void StopSearchingBattle()
		{
			SetSearchState(Request(GameRequests.StopSearchingBattle, null));
		}

		/// <summary>
		/// The battle found; the search state is then None again. Null when none was found.
		/// </summary>
		public IBattle GetBattle()
		{
			lock(_lock)
			{
				if(_searchState == BattleSearchState.Found)
				{
					_battle = new MPBattle(this, _foundBattleId, _spells);
					_joinedBattleId = _foundBattleId;
					_searchState = BattleSearchState.None;
				}
				return _battle;
			}
		}

		/// <summary>
		/// The reward of the last battle, with the profile it changed; null until the server has it.
		/// </summary>
		public BattleReward GetReward()
		{
			var reply = Request(GameRequests.GetReward, null);
			if(reply == null)
			{
				return null;
			}
			Apply(reply);
			return reply.Reward.ToReward();
		}

		public void Dispose()
		{
			if(_disposed)
			{
				return;
			}
			try
			{
				if(SearchState == BattleSearchState.Searching)
				{
					StopSearchingBattle();
				}
			}
			catch(Exception ex)
			{
				Cpdr.Logger.LogError(ex);
			}
			_disposed = true;
			_channel.Dispose();
		}

		internal GameReply Request(GameRequests type, GameRequest body)
		{
			if(_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			return Request(_channel, type, body);
		}

		internal GameReply Change(GameRequests type, GameRequest body)
		{
			var reply = Request(type, body);
			Apply(reply);
			return reply;
		}

		private static GameReply Request(RrmqChannel channel, GameRequests type, GameRequest body)
		{
			using(var request = RrmqMessage.Get())
			{
				request.SetType((byte)type);
				GameMessages.SetContent(request, body ?? new GameRequest());
				using(var reply = channel.Request(request))
				{
					return reply == null ? null : GameMessages.GetContent<GameReply>(reply);
				}
			}
		}

		private void PollSearchState()
		{
			while(!_disposed && SearchState == BattleSearchState.Searching)
			{
				Cpdr.Get<IThreading>().Sleep(300);
				try
				{
					SetSearchState(Request(GameRequests.GetSearchState, null));
				}
				catch(Exception ex)
				{
					Cpdr.Logger.LogError(ex);
				}
			}
		}

		/// <summary>
		/// A battle already joined is not found again.
		/// </summary>
		private void SetSearchState(GameReply reply)
		{
			lock(_lock)
			{
				_foundBattleId = reply.BattleId;
				_searchState = reply.SearchState == BattleSearchState.Found && reply.BattleId == _joinedBattleId ? BattleSearchState.None : reply.SearchState;
			}
		}

		/// <summary>
		/// Updates the cards in place; a card the profile no longer has IsDeleted.
		/// </summary>
		private void Apply(GameReply reply)
		{
			var profile = reply.Profile;
			lock(_lock)
			{
				Name = profile.Name;
				Coins = profile.Coins;
				BattlesWon = profile.BattlesWon;
				BattlesDraw = profile.BattlesDraw;
				BattlesLost = profile.BattlesLost;
				RemainingRestedBattles = profile.RemainingRestedBattles;
				NextRewardAt = profile.NextRewardAt;
				_spells = profile.Spells;
				foreach(var card in _cards)
				{
					card.IsDeleted = profile.Cards.All(c => c.Id != card.Id);
				}
				_cards.RemoveAll(c => c.IsDeleted);
				foreach(var dto in profile.Cards)
				{
					var card = _cards.FirstOrDefault(c => c.Id == dto.Id);
					if(card == null)
					{
						_cards.Add(new MPUserCard(this, dto));
					}
					else
					{
						card.Dto = dto;
					}
				}
			}
		}
	}
}
