/*
 * Drives the multiplayer client MPGame against a server fixture built with the argument "2". Enter
 * registers a player with the HumanMage hero and creates its MPGame. Join waits until the search
 * has found a battle. Play polls each player's battle and calls that player's move whenever one of
 * its units gets the turn, until every battle is finished or 90 seconds have passed. The tests
 * check account setup and invitation rewards, card operations done on the server and the operation
 * log, a battle against the bot with its reward and rating, and a two-player battle in which one
 * turn runs out.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.BattleEngine.BattleAbilities.Features;
using CardGame.BattleEngine.Changes;
using CardGame.ClientBll.Multiplayer;
using CardGame.SharedClientServer;
using CardGame.SharedClientServer.ServerOperations;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.MessageNetworking;
using DalsaNia.CommonTypes.SQLite;
using Tests.CardGame;
using Tests.ClientServices;
using Xunit;

namespace Tests.Multiplayer
{
	/// <summary>
	/// The stand-in server with 2-second turns.
	/// </summary>
	public class MultiplayerServerFixture : ServerFixture
	{
		public MultiplayerServerFixture() : base("2")
		{
		}
	}

	[Collection("MessageNetworking")]
	public class MPGameTests : IClassFixture<MultiplayerServerFixture>, IDisposable
	{
		private const int HumanMage = 12;
		private const int Militia = 101;

		private readonly MultiplayerServerFixture _server;
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own temp folder, which
		/// Dispose deletes.
		/// </summary>
		private readonly string _folder = Directory.CreateTempSubdirectory("mp").FullName;
		private readonly SQLiteDB _contentDB;

		public MPGameTests(MultiplayerServerFixture server)
		{
			_server = server;
			_contentDB = DBHelper.ContentDB;
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		/// <summary>A human mage: the hero and two Militia in hand, two spells, 500 coins.</summary>
		private MPGame Enter(string name)
		{
			var client = _server.Register(name);
			MPGame.Register(client, CardTemplate.GetById(HumanMage), false);
			return MPGame.Create(client, _contentDB);
		}

		private static T WaitFor<T>(Func<T> get) where T : class
		{
			T value = null;
			// The lambda stores each non-null result from get() in value, so the object that ended
			// the wait is the one returned; after 15 seconds the assert fails.
			Assert.True(SpinWait.SpinUntil(() => (value = get()) != null, TimeSpan.FromSeconds(15)));
			return value;
		}

		private static IBattle Join(MPGame game)
		{
			// GetBattle is called only once the search state is Found; until then null keeps
			// WaitFor polling.
			return WaitFor(() => game.SearchState == BattleSearchState.Found ? game.GetBattle() : null);
		}

		/// <summary>
		/// Polls the battles until they end; when a player's unit gets the turn, move(turn) acts for it.
		/// </summary>
		private static void Play(params (IBattle Battle, MPGame Game, Action<IBattle, int> Move)[] players)
		{
			// Move counter for each player, starting at 0, so a move can act differently on a
			// player's first turn.
			var turns = new int[players.Length];
			var deadline = DateTime.UtcNow.AddSeconds(90);
			while(players.Any(p => p.Battle.State != BattleState.Finished) && DateTime.UtcNow < deadline)
			{
				for(int i = 0; i < players.Length; i++)
				{
					var changes = players[i].Battle.GetChanges().ToArray();
					var unit = players[i].Battle.CurrentActingUnit;
					// A move is made only in a poll whose changes include a new turn or full
					// battle info and whose acting unit belongs to this player, not on every 20 ms
					// pass.
					if(changes.Any(c => c is NextTurnChange || c is BattleFullInfoChange) && unit != null && unit.Owner == players[i].Game)
					{
						players[i].Move(players[i].Battle, turns[i]++);
					}
				}
				Thread.Sleep(20);
			}
			// The loop also stops at the deadline, and this assert fails the test in that case.
			Assert.All(players, p => Assert.Equal(BattleState.Finished, p.Battle.State));
		}

		/// <summary>
		/// The acting unit's first enabled ability on its first enemy target, chosen on the client's mirror; else a pass.
		/// </summary>
		private static void Attack(IBattle battle, int turn)
		{
			var unit = battle.CurrentActingUnit;
			// Pairs each active ability that is enabled for the unit and needs a target with each
			// target whose owner is not the unit's owner, then takes the first pair.
			var move = unit.Abilities.Where(a => a.BattleAbility is IActiveBattleAbility active && active.IsEnabled(unit) && active.RequiresTarget)
				.SelectMany(a => ((IActiveBattleAbility)a.BattleAbility).GetTargets(unit).Where(t => t.Owner != unit.Owner).Select(t => (Ability: a, Target: t)))
				.FirstOrDefault();
			// With no pair, FirstOrDefault yields the default tuple, so both the ability and the
			// target are null; the summary treats this as a pass.
			battle.ChangeUnitAbility(move.Ability, move.Target);
		}

		[Fact]
		public void CreateIsNullUntilRegisteredAndInvitationsPay()
		{
			var client = _server.Register("Ann");
			// Before Register, Create yields null.
			Assert.Null(MPGame.Create(client, _contentDB));
			MPGame.Register(client, CardTemplate.GetById(HumanMage), false);
			using(var ann = MPGame.Create(client, _contentDB))
			using(var bob = Enter("Bob"))
			{
				Assert.Equal("Ann", ann.Name);
				Assert.Equal(client.Id, ann.Id);
				Assert.Equal(500, ann.Coins);
				Assert.Equal(HumanMage, ann.UserCards.Hero.TemplateId);
				Assert.Equal(new[] { Militia, HumanMage, Militia }, ann.GetInHandCards().Select(c => c.UserCard.TemplateId));
				// Sums the counts over every consumable ability id; a new player starts with 2.
				Assert.Equal(2, ann.ConsumableAbilityIds.Sum(ann.GetConsumableAbilityCount));
				Assert.Equal(5, ann.RemainingRestedBattles);
				Assert.InRange(ann.NextRewardAt, DateTime.UtcNow, DateTime.UtcNow.AddDays(1));

				// Bob redeeming Ann's code gives Bob 100 and Ann claims another 100, so each goes
				// from 500 to 600.
				Assert.Equal(100, bob.RedeemInvitationCode(client.GetInvitationInfo().Code));
				Assert.Equal(100, ann.ConsumerInvitationReward());
				Assert.Equal(600, bob.Coins);
				Assert.Equal(600, ann.Coins);
			}
		}

		[Fact]
		public void CardRulesAndPurchasesRunOnTheServerAndAreLogged()
		{
			using(var ann = Enter("Ann"))
			{
				var militia = ann.UserCards.GetAll().First(c => c.TemplateId == Militia);
				// The price is read before Upgrade because the coin check below needs it.
				var upgradePrice = militia.UpgradePrice;
				militia.Upgrade();
				Assert.Equal(2, militia.LocalLevel);
				ann.Purchase(PurchaseType.GetById("mp_spells"));
				// The server refuses to sell the hero, and the refusal reaches the client as
				// RrmqChannelException.
				Assert.Throws<RrmqChannelException>(() => ann.UserCards.Hero.Sell());

				// A second MPGame for the same client loads its state again from the server, so
				// the checks below show what the server stored.
				using(var again = MPGame.Create(ann.ClientTG, _contentDB))
				{
					// Starting 500, minus the upgrade, minus 100 for mp_spells; an upgrade costing
					// 50 would leave 350.
					Assert.Equal(500 - upgradePrice - 100, again.Coins);
					Assert.Equal(2, again.UserCards.GetAll().Single(c => c.Id == militia.Id).LocalLevel);
					// The 2 starting spells plus 3 from the mp_spells purchase.
					Assert.Equal(5, again.ConsumableAbilityIds.Sum(again.GetConsumableAbilityCount));
				}

				// AddMissingUserAbility entries are dropped; the rest are formatted newest first,
				// so the purchase comes before the upgrade's spend and its training.
				var log = ann.GetLastOperations().Where(o => o.Operation != UserOperations.AddMissingUserAbility)
					.Select(o => string.Format(ann.Operations.GetFormatText(o.Operation), o.GetParamters()));
				Assert.Equal(new[] { "Spent 100 coins.", "Spent " + upgradePrice + " coins.", "Trained 101 to level 2." }, log);
			}
		}

		[Fact]
		public void ABattleAgainstTheBotEndsWithItsRewardAndRating()
		{
			using(var ann = Enter("Ann"))
			{
				ann.SearchBattle();
				var battle = Join(ann);
				Assert.Equal(BattleSearchState.None, ann.SearchState);
				Play((battle, ann, Attack));

				var reward = WaitFor(ann.GetReward);
				// In a rested battle the rested bonus must equal the base experience, and the
				// number of remaining rested battles drops from 5 to 4.
				Assert.Equal(reward.Experience, reward.RestedExperianceBonus);
				Assert.Equal(BattleRewardBonusType.Experience, reward.BonusType);
				Assert.Equal(4, ann.RemainingRestedBattles);
				var won = battle.IsWinner(ann);
				Assert.Equal(won ? 1 : 0, ann.BattlesWon);
				Assert.Equal(1, ann.BattlesWon + ann.BattlesDraw + ann.BattlesLost);
				var leaderBoard = ann.GetLeaderBoard();
				// The rating starts at 1000 and moves by 20: 1020 after a win, 980 after a loss,
				// and 1000 after a draw.
				Assert.Equal(won ? 1020 : ann.BattlesLost == 1 ? 980 : 1000, leaderBoard.Rating);
				// Position is the player's index into Entries.
				Assert.Equal(ann.Id, leaderBoard.Entries.ElementAt(leaderBoard.Position).User.Id);
			}
		}

		[Fact]
		public void TwoPlayersBattleAndTheServerEndsTurnsThatRunOut()
		{
			using(var ann = Enter("Ann"))
			using(var bob = Enter("Bob"))
			{
				// Cid starts a search and is disposed before Ann and Bob search; the checks below
				// expect Ann and Bob to meet each other.
				using(var cid = Enter("Cid"))
				{
					cid.SearchBattle();
				}
				ann.SearchBattle();
				bob.SearchBattle();
				var annBattle = Join(ann);
				var bobBattle = Join(bob);

				// Bob lets his first turn run out, then passes.
				Play((annBattle, ann, Attack), (bobBattle, bob, (b, turn) => { if(turn > 0) b.EndTurn(); }));
				Assert.True(annBattle.IsWinner(ann));
				Assert.False(bobBattle.IsWinner(bob));
				Assert.Same(bob, bobBattle.GetUnitByPostion(bob.GetInHandCards().First().Position).Owner);
				// Scans positions 1 to 14 in Ann's view for a unit of Bob's, showing that both
				// players are in one battle.
				Assert.Contains(Enumerable.Range(1, 14).Select(annBattle.GetUnitByPostion), u => u != null && u.Owner.Id == bob.Id);
				Assert.NotNull(WaitFor(ann.GetReward));
				Assert.NotNull(WaitFor(bob.GetReward));
				Assert.Equal(1, ann.BattlesWon);
				Assert.Equal(1, bob.BattlesLost);
			}
		}
	}
}
