/*
 * Checks the single-player game model directly against a fresh changeable SQLite database and the
 * shared content database. It covers creating and reloading a game per race; card merging,
 * upgrading, evolving and selling, and hero point spending; shop purchases, chests, ads and
 * invitations; and a bot battle with its spell use and reward. Most steps reload the game with Get
 * to show that changes were written, and coin balances are checked after each charge or credit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.UnityHelpers;
using CardGame.BattleEngine;
using CardGame.BattleEngine.BattleAbilities.Features;
using CardGame.ClientBll.Common;
using CardGame.ClientBll.SinglePlayer;
using CardGame.SharedClientServer;
using CardGame.SharedClientServer.ChestItems;
using DalsaNia.CommonTypes.SQLite;
using Tests.CardGame;
using Xunit;

namespace Tests.SinglePlayer
{
	public class SPGameTests : IDisposable
	{
		private const int Fireball = 146;

		/// <summary>
		/// xUnit builds a new instance for each test, so each gets its own temporary folder,
		/// removed with its contents in Dispose.
		/// </summary>
		private readonly string _folder = Directory.CreateTempSubdirectory("sp").FullName;
		private readonly SQLiteDB _contentDB;
		private readonly SQLiteDB _changeableDB;

		public SPGameTests()
		{
			_contentDB = DBHelper.ContentDB;
			_changeableDB = SQLiteDB.Create(Path.Combine(_folder, "changeable.sqlite3"));
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		/// <summary>A human mage: hero 12 at 9, Militia (101) at 8 and 10, two Fireballs, 500 coins.</summary>
		private SPGame Create(string name = "Merlin", int heroTemplateId = 12)
		{
			return SPGame.Create(name, heroTemplateId, _changeableDB, _contentDB);
		}

		private SPGame Get(Races race = Races.Human)
		{
			return SPGame.Get(race, _changeableDB, _contentDB);
		}

		private T Query<T>(string sql)
		{
			using(var connection = _changeableDB.Open())
			using(var command = connection.CreateCommand(sql))
			{
				return command.ExecuteScalar<T>();
			}
		}

		private static Dictionary<CardAttributes, int> Points(CardAttributes attribute, int points)
		{
			return new Dictionary<CardAttributes, int> { { attribute, points } };
		}

		[Fact]
		public void ANewGameFillsItsRaceSlotReloadsAndNotesEveryWrite()
		{
			// No human game exists before Create, and creating one leaves the orc slot empty.
			Assert.Null(Get());
			Create();
			var game = Get();
			Assert.Null(Get(Races.Orc));
			Assert.Equal(("Merlin", 500, 1L, "Merlin"), (game.Name, game.Coins, game.Id, game.UserCards.Hero.Name));
			// The hand comes back ordered by position: militia at 8, hero at 9, militia at 10.
			Assert.Equal(new[] { (101, 8), (12, 9), (101, 10) }, game.GetInHandCards().Select(c => (c.UserCard.TemplateId, c.Position)));
			Assert.Equal(new[] { Fireball }, game.ConsumableAbilityIds);
			Assert.Equal((2, 3), (game.GetConsumableAbilityCount(Fireball), game.UserCards.Hero.PointsToSpend));
			Assert.True(game.HasCardsToLevelUp);

			var quest = Assert.Single(game.MainQuests);
			Assert.Equal(3, quest.GetEnemies(MainQuestDifficulties.Hard).Count());
			// Completing the quest and setting the hand each add one TableChanges row, and the
			// latest row is stamped within a minute of now.
			var changes = Query<long>("SELECT COUNT(*) FROM TableChanges");
			quest.MarkCompleted(MainQuestDifficulties.Normal);
			game.SetInHandCards(new[] { new UserCardAndPostion(game.UserCards.Hero, 14) });
			Assert.Equal(changes + 2, Query<long>("SELECT COUNT(*) FROM TableChanges"));
			Assert.InRange(DateTime.UtcNow - Query<DateTime>("SELECT ChangedAt FROM TableChanges ORDER BY ChangedAt DESC LIMIT 1"), TimeSpan.Zero, TimeSpan.FromMinutes(1));

			game = Get();
			Assert.Equal(new[] { 1, 2 }, game.MainQuests.Select(q => q.Id));
			Assert.Equal(new[] { MainQuestDifficulties.Normal }, game.MainQuests.First().CompletedDifficulties);
			Assert.Equal((12, 14), game.GetInHandCards().Select(c => (c.UserCard.TemplateId, c.Position)).Single());

			// A second human game replaces the first in the human slot: the reload shows Arthur
			// with hero 11, three hand cards and one quest again.
			Create("Arthur", 11);
			game = Get();
			Assert.Equal(("Arthur", 11, 3), (game.Name, game.UserCards.Hero.TemplateId, game.GetInHandCards().Count()));
			Assert.Single(game.MainQuests);
		}

		[Fact]
		public void CardsMergeUpgradeEvolveAndSellForCoinsAndRefuseOtherwise()
		{
			var game = Create();
			var hero = game.UserCards.Hero;
			var a = game.GetInHandCards().First().UserCard;
			var b = game.GetInHandCards().Last().UserCard;
			// A card merges neither with itself nor with the hero, and GetMergeInfo throws for
			// such a pair.
			Assert.False(a.CanMerge(a) || a.CanMerge(hero) || hero.CanMerge(hero));
			Assert.Throws<InvalidOperationException>(() => game.UserCards.GetMergeInfo(a, hero));

			// Merging the two militia costs 100 (500 to 400), keeps a, deletes b and gives a merge
			// level 1 and the perk the info promised.
			var info = game.UserCards.GetMergeInfo(a, b);
			Assert.Equal((1, 100), (info.ResultCard.MergeLevel, info.Price));
			Assert.NotEqual(-1, info.ResultCard.PerkAbilityId);
			Assert.Same(a, game.UserCards.Merge(a, b));
			Assert.True(b.IsDeleted);
			Assert.Equal((1, info.ResultCard.PerkAbilityId, 400), (a.MergeLevel, a.PerkAbilityId, game.Coins));
			Assert.Equal(new[] { a, hero }, game.GetInHandCards().Select(c => c.UserCard));

			// Two upgrades bring a to level 3 with 120 experience for 150 coins, 400 to 250, and
			// leave an evolution pending.
			a.Upgrade();
			a.Upgrade();
			Assert.Equal((3, 120, 250, true), (a.LocalLevel, a.Experience, game.Coins, a.EvolutionPending));
			// While evolution is pending, upgrades throw, and LevelUp rejects a template that is
			// not the card's evolution.
			Assert.Throws<InvalidOperationException>(() => a.Upgrade());
			Assert.Throws<InvalidOperationException>(() => a.LevelUp(hero.Template));
			a.LevelUp(a.Template.EvolvesTo2);
			// Evolving into template 103 keeps level 3 and clears the pending flag; the next
			// upgrade price of 300 is above the 250 coins, and the upgrade throws with level and
			// coins unchanged.
			Assert.Equal((103, 3, false, 300), (a.TemplateId, a.LocalLevel, a.EvolutionPending, a.UpgradePrice));
			Assert.Throws<InvalidOperationException>(() => a.Upgrade());
			Assert.Equal((3, 250), (a.LocalLevel, game.Coins));

			Assert.Throws<InvalidOperationException>(() => hero.Sell());
			Assert.Throws<InvalidOperationException>(() => hero.Upgrade());
			// Strength cannot take points here, and 4 Agility points exceed the hero's 3.
			Assert.Throws<InvalidOperationException>(() => hero.SpendPoints(Points(CardAttributes.Strength, 1)));
			Assert.Throws<InvalidOperationException>(() => hero.SpendPoints(Points(CardAttributes.Agility, 4)));
			// Spending 2 Intellect and 1 Luck uses all 3 points and clears HasCardsToLevelUp.
			hero.SpendPoints(Points(CardAttributes.Intellect, 2).Concat(Points(CardAttributes.Luck, 1)));
			Assert.Equal((0, 7f, 3f), (hero.PointsToSpend, hero.GetAttributeValue(CardAttributes.Intellect), hero.GetAttributeValue(CardAttributes.Luck)));
			Assert.False(game.HasCardsToLevelUp);

			game = Get();
			var card = game.UserCards.GetAll().Single(c => !c.Template.IsHero);
			Assert.Equal((a.Id, 103, 3, 120, 1, a.PerkAbilityId, 250), (card.Id, card.TemplateId, card.LocalLevel, card.Experience, card.MergeLevel, card.PerkAbilityId, game.Coins));
			Assert.Equal((0, 2, 1), (game.UserCards.Hero.PointsToSpend, game.UserCards.Hero.GetSpentPoints(CardAttributes.Intellect), game.UserCards.Hero.GetSpentPoints(CardAttributes.Luck)));
			// Selling the card credits 240, 250 to 490, and leaves only the hero.
			card.Sell();
			Assert.True(card.IsDeleted);
			Assert.Equal(490, Get().Coins);
			Assert.Same(game.UserCards.Hero, Assert.Single(game.UserCards.GetAll()));
		}

		[Fact]
		public void TheShopChestsAdsAndInvitationsChargeAndCreditCoins()
		{
			var game = Create();
			var hero = game.UserCards.Hero;
			hero.SpendPoints(Points(CardAttributes.Stamina, 3));
			Assert.Throws<InvalidOperationException>(() => game.Purchase(PurchaseType.GetById("sp_card_ogre")));
			// The reset costs 300 (500 to 200), returns the 3 spent points and clears Stamina.
			game.Purchase(PurchaseType.GetById("sp_reset_hero"));
			Assert.Equal((200, 3, 0), (game.Coins, hero.PointsToSpend, hero.GetSpentPoints(CardAttributes.Stamina)));
			// A human card for 200 empties the coins and adds a template 101 card; the spells then
			// throw with no coins left.
			game.Purchase(PurchaseType.GetById("sp_card_human"));
			Assert.Equal((0, 101), (game.Coins, game.UserCards.GetAll().Last().TemplateId));
			Assert.Throws<InvalidOperationException>(() => game.Purchase(PurchaseType.GetById("sp_spells")));
			// The coin pack and the spells pack leave 900 coins, and Fireballs go from 2 to 5.
			game.Purchase(PurchaseType.GetById("sp_coins_1000"));
			game.Purchase(PurchaseType.GetById("sp_spells"));
			Assert.Equal((900, 5), (game.Coins, game.GetConsumableAbilityCount(Fireball)));
			// Two Fireballs are sold, leaving 3, so selling 4 more throws.
			game.SellConsumableAbility(Fireball, 2);
			Assert.Throws<InvalidOperationException>(() => game.SellConsumableAbility(Fireball, 4));
			game.RewardAdView();
			Assert.Equal(100, game.RewardUserInvitation());
			// The Fireball sale, the ad view and the 100-coin invitation reward together take 900
			// to 1100.
			Assert.Equal((1100, 3), (game.Coins, game.GetConsumableAbilityCount(Fireball)));

			// The chest costs 150 (1100 to 950); whatever choice 2 gives shows up after the reload
			// as extra coins, extra Fireballs or a fifth card beside the hero, two militia and the
			// bought card.
			var item = game.PurchaseChest(PurchaseType.GetById("sp_chest"), 2).GetItem(2);
			game = Get();
			Assert.Equal(950 + ((item as CoinsChestItem)?.Coins ?? 0), game.Coins);
			Assert.Equal(3 + ((item as SpellsChestItem)?.Count ?? 0), game.GetConsumableAbilityCount(Fireball));
			Assert.Equal(4 + (item is CardChestItem ? 1 : 0), game.UserCards.GetAll().Count());
		}

		[Fact]
		public void ABattleAgainstTheBotConsumesItsSpellsAndIsRewardedOnce()
		{
			var game = Create();
			var quest = game.MainQuests.First();
			// The bot stands on top with the quest's easy enemies at positions 1 onward; the
			// game's hand cards stand at the bottom at their own positions.
			var bot = BotBattleUser.Create();
			var battle = new Battle();
			var enemies = new List<BattleUnitPrototypeAndPosition>();
			foreach(var enemy in quest.GetEnemies(MainQuestDifficulties.Easy))
			{
				enemies.Add(new BattleUnitPrototypeAndPosition(enemy.GenerateBattleUnitPrototype(), enemies.Count + 1));
			}
			battle.AddUser(BattleUserLocations.Top, bot, enemies);
			battle.AddUser(BattleUserLocations.Bottom, game, game.GetInHandCards().Select(c => new BattleUnitPrototypeAndPosition((IBattleUnitPrototype)c.UserCard, c.Position)).ToList());

			int casts = 0;
			// The bot picks the move for whichever unit acts, the game's units included, and each
			// turn is ended at once.
			while(battle.State == BattleState.InProgress)
			{
				var unit = battle.CurrentActingUnit;
				IBattleUnit target;
				var ability = bot.ChooseMove(unit, out target);
				var spell = unit.Abilities.SingleOrDefault(u => u.BattleAbility.Id == Fireball);
				// The first time the acting unit holds a Fireball, it is cast on the spell's first
				// target instead of the bot's choice.
				if(spell != null && casts == 0)
				{
					ability = spell;
					target = ((IActiveBattleAbility)spell.BattleAbility).GetTargets(unit).First();
				}
				// Casts the bot picks itself are counted too, hence one or two in total.
				casts += ability?.BattleAbility.Id == Fireball ? 1 : 0;
				battle.ChangeUnitAbility(ability, target);
				battle.EndTurn();
			}
			Assert.InRange(casts, 1, 2);
			// Consuming twice still removes each cast only once: 2 minus casts remain.
			game.ConsumeAbilities(battle);
			game.ConsumeAbilities(battle);
			Assert.Equal(2 - casts, game.GetConsumableAbilityCount(Fireball));

			var reward = game.GetReward(battle, quest, MainQuestDifficulties.Easy, null);
			// A second GetReward for the same battle returns the same reward object, so the reward
			// is granted once.
			Assert.Same(reward, game.GetReward(battle, quest, MainQuestDifficulties.Easy, null));
			// The base experience is 25 for a win, else 6.
			Assert.Equal(battle.IsWinner(game) ? 25 : 6, reward.Experience);
			game = Get();
			// After the reload the coins hold 500 plus reward and bonus, each hand card has the
			// combined experience, and a bonus card or ability adds one.
			var experience = reward.Experience + reward.BonusExperience;
			Assert.Equal(500 + reward.Coins + reward.BonusCoins, game.Coins);
			Assert.All(game.GetInHandCards(), c => Assert.Equal(experience, c.UserCard.Experience));
			Assert.Equal(3 + (reward.BonusCard == null ? 0 : 1), game.UserCards.GetAll().Count());
			Assert.Equal(2 - casts + (reward.BonusAbility == null ? 0 : 1), game.GetConsumableAbilityCount(Fireball));
		}
	}
}
