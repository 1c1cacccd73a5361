/*
 * Keeps one race's single-player progress in memory: name, coins, cards, spell counts and
 * completed quest difficulties. Every change goes through Save, which rewrites all of it. Get
 * rebuilds a game from the rows keyed by race, and Create builds a fresh one. The mutating methods
 * check first: Pay and AddCoins throw before coins change. They then update the in-memory
 * collections and end with Save. A card marked IsDeleted stays in _cards until the next Save
 * prunes it, so readers go through Cards. ConsumeAbilities and GetReward remember the last battle
 * they handled so that a repeat call credits nothing twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using CardGame.SharedClientServer.ChestItems;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.SinglePlayer
{
	/// <summary>
	/// A single-player save, one per race in ChangeableDB. Each change rewrites the race's rows in one transaction and adds
	/// a TableChanges row (UTC ticks), which SaveSyncService watches; without a ChangeableDB the game lives in memory only
	/// (the stand-in server's multiplayer profiles). A new game has the hero and two base cards of its race in the hand,
	/// StartCoins coins and two spells of the hero's class.
	/// </summary>
	public class SPGame : ClientGameBase, IClientGame
	{
		public const int StartCoins = 500;
		public const int InvitationReward = 100;
		public const int MainQuestCount = 4;

		/// <summary>
		/// Open runs these every time, and IF NOT EXISTS makes the repeats harmless. Get and Save
		/// read and write the Strength to Luck columns by the names of UserCard.HeroAttributes, so
		/// those names and these columns must match.
		/// </summary>
		private static readonly string[] _schema =
		{
			"CREATE TABLE IF NOT EXISTS Games(Race INTEGER PRIMARY KEY, Name TEXT, Coins INTEGER)",
			"CREATE TABLE IF NOT EXISTS UserCards(Race INTEGER, Id INTEGER, TemplateId INTEGER, Rarity INTEGER, LocalLevel INTEGER, Experience INTEGER, MergeLevel INTEGER, PerkAbilityId INTEGER, PointsToSpend INTEGER, Strength INTEGER, Intellect INTEGER, Agility INTEGER, Stamina INTEGER, Luck INTEGER, HandPosition INTEGER, PRIMARY KEY(Race, Id))",
			"CREATE TABLE IF NOT EXISTS ConsumableAbilities(Race INTEGER, AbilityId INTEGER, Count INTEGER, PRIMARY KEY(Race, AbilityId))",
			"CREATE TABLE IF NOT EXISTS CompletedQuests(Race INTEGER, QuestId INTEGER, Difficulty INTEGER, PRIMARY KEY(Race, QuestId, Difficulty))",
			"CREATE TABLE IF NOT EXISTS TableChanges(ChangedAt INTEGER)"
		};

		/// <summary>
		/// Null means nothing is persisted; Save then only prunes deleted cards.
		/// </summary>
		private readonly ISqlDB _changeableDB;
		/// <summary>
		/// Also holds cards marked IsDeleted until Save removes them; read through Cards to skip
		/// them.
		/// </summary>
		private readonly List<UserCard> _cards = new List<UserCard>();
		/// <summary>
		/// Maps ability id to count. AddSpells drops an entry once it reaches zero or below, so any
		/// key present has a positive count. Being sorted, ids come out in ascending order.
		/// </summary>
		private readonly SortedDictionary<int, int> _spells = new SortedDictionary<int, int>();
		/// <summary>
		/// One entry per quest and difficulty; the set ignores a repeated pair.
		/// </summary>
		private readonly HashSet<(int QuestId, MainQuestDifficulties Difficulty)> _completed = new HashSet<(int, MainQuestDifficulties)>();
		/// <summary>
		/// Compared by reference in ConsumeAbilities to skip a battle already handled.
		/// </summary>
		private IBattle _consumedBattle;
		/// <summary>
		/// With _reward, lets GetReward return the same reward for a repeated battle without
		/// crediting it again.
		/// </summary>
		private IBattle _rewardedBattle;
		private BattleReward _reward;

		private SPGame(Races race, string name, int coins, ISqlDB changeableDB, ISqlDB contentDB) : base(contentDB)
		{
			Race = race;
			Name = name;
			Coins = coins;
			_changeableDB = changeableDB;
			UserCards = new UserCardCollection(this);
		}

		/// <summary>
		/// The race's number: never the bot's -1.
		/// </summary>
		public long Id { get { return (long)Race; } }
		public Races Race { get; private set; }
		public string Name { get; private set; }
		public int Coins { get; private set; }
		public IUserCards UserCards { get; private set; }
		/// <summary>
		/// A copied array, so ConsumeAbilities can change _spells while looping over it.
		/// </summary>
		public IEnumerable<int> ConsumableAbilityIds { get { return _spells.Keys.ToArray(); } }
		public bool HasCardsToLevelUp { get { return Cards.Any(c => c.PointsToSpend > 0 || c.EvolutionPending); } }

		/// <summary>
		/// The first main quest, and each next one once the one before is completed at any difficulty.
		/// </summary>
		public IEnumerable<MainQuest> MainQuests
		{
			// TakeWhile stops at the first quest whose predecessor has no completed difficulty:
			// with only quest 1 completed, the result is quests 1 and 2.
			get { return Enumerable.Range(1, MainQuestCount).TakeWhile(id => id == 1 || GetCompletedDifficulties(id - 1).Any()).Select(id => new MainQuest(this, id)).ToArray(); }
		}

		public IEnumerable<SideQuest> SideQuests { get { return SideQuest.All; } }

		internal IEnumerable<UserCard> Cards { get { return _cards.Where(c => !c.IsDeleted); } }
		/// <summary>
		/// The cast holds because UserCards is the UserCardCollection built in the constructor.
		/// First throws when the save has no hero card.
		/// </summary>
		private UserCard Hero { get { return (UserCard)UserCards.Hero; } }

		public static SPGame Get(Races race, ISqlDB changeableDB, ISqlDB contentDB)
		{
			// Open also creates missing tables, so reading a new database yields null rather than
			// failing.
			using(var connection = Open(changeableDB))
			{
				SPGame game = null;
				// Race is the Games key, so at most one row sets game; with no row the method
				// returns null before reading anything else.
				Run(connection, "SELECT Name, Coins FROM Games WHERE Race = @race",
					r => game = new SPGame(race, r.GetValue<string>("Name"), r.GetValue<int>("Coins"), changeableDB, contentDB), "@race", (int)race);
				if(game == null)
				{
					return null;
				}

				// Ordering by Id keeps _cards in id order.
				Run(connection, "SELECT * FROM UserCards WHERE Race = @race ORDER BY Id", r =>
				{
					var card = new UserCard(game, r.GetValue<long>("Id"), CardTemplate.GetById(r.GetValue<int>("TemplateId")), (Rarities)r.GetValue<int>("Rarity"))
					{
						LocalLevel = r.GetValue<int>("LocalLevel"),
						Experience = r.GetValue<int>("Experience"),
						MergeLevel = r.GetValue<int>("MergeLevel"),
						PerkAbilityId = r.GetValue<int>("PerkAbilityId"),
						PointsToSpend = r.GetValue<int>("PointsToSpend"),
						HandPosition = r.GetValue<int?>("HandPosition")
					};
					// Each attribute's spent points come from the column of the same name.
					foreach(var attribute in UserCard.HeroAttributes)
					{
						card.SetSpentPoints(attribute, r.GetValue<int>(attribute.ToString()));
					}
					game._cards.Add(card);
				}, "@race", (int)race);
				Run(connection, "SELECT AbilityId, Count FROM ConsumableAbilities WHERE Race = @race",
					r => game._spells.Add(r.GetValue<int>("AbilityId"), r.GetValue<int>("Count")), "@race", (int)race);
				Run(connection, "SELECT QuestId, Difficulty FROM CompletedQuests WHERE Race = @race",
					r => game._completed.Add((r.GetValue<int>("QuestId"), (MainQuestDifficulties)r.GetValue<int>("Difficulty"))), "@race", (int)race);
				return game;
			}
		}

		/// <summary>
		/// A new game for the hero's race, in place of that race's save.
		/// </summary>
		public static SPGame Create(string name, int heroTemplateId, ISqlDB changeableDB, ISqlDB contentDB)
		{
			var hero = CardTemplate.GetById(heroTemplateId);
			var game = new SPGame(hero.Race, name, StartCoins, changeableDB, contentDB);
			// The first non-hero, non-evolved card template of the hero's race.
			var baseCard = CardTemplate.GetAll().First(t => t.Race == hero.Race && !t.IsHero && !t.IsEvolved);
			// Hand positions 8, 9 and 10 put the hero between two copies of the base card.
			game.AddCard(baseCard, Rarities.Standard, 8);
			// The hero starts with one level's points to spend.
			game.AddCard(hero, Rarities.Standard, 9).PointsToSpend = UserCard.PointsPerLevel;
			game.AddCard(baseCard, Rarities.Standard, 10);
			// Two copies of one random spell of the hero's class.
			game.AddSpells(AbilityTemplate.GetRandomSpellIds(hero.CardClass, 1).First(), 2);
			if(changeableDB != null)
			{
				// Save opens the database without running the schema, so the tables are created
				// here first.
				Open(changeableDB).Dispose();
			}
			// Save deletes this race's rows before inserting, which replaces any earlier save of
			// the race.
			game.Save();
			return game;
		}

		public int GetConsumableAbilityCount(int abilityId)
		{
			int count;
			// TryGetValue leaves count at 0 for an id not held.
			_spells.TryGetValue(abilityId, out count);
			return count;
		}

		public IEnumerable<UserCardAndPostion> GetInHandCards()
		{
			return Cards.Where(c => c.HandPosition != null).OrderBy(c => c.HandPosition).Select(c => new UserCardAndPostion(c, c.HandPosition.Value)).ToArray();
		}

		public void SetInHandCards(IEnumerable<UserCardAndPostion> cards)
		{
			// Every card, deleted ones included, leaves the hand first, so any card not listed
			// ends up out of it.
			_cards.ForEach(c => c.HandPosition = null);
			foreach(var card in cards)
			{
				((UserCard)card.UserCard).HandPosition = card.Position;
			}
			Save();
		}

		public void SellConsumableAbility(int abilityId, int count)
		{
			// Checked before any change; for example, holding 2 and selling 3 throws with coins
			// and spells untouched.
			if(count > GetConsumableAbilityCount(abilityId))
			{
				throw new InvalidOperationException("Not so many spells.");
			}
			// With a sell price of 10 and a count of 3, this adds 30 coins and lowers the count by
			// 3. AddSpells removes the entry if the count reaches 0.
			AddCoins(AbilityTemplate.GetById(abilityId).SellPrice * count);
			AddSpells(abilityId, -count);
			Save();
		}

		/// <summary>
		/// Pays the coin price at the hero's level (none for real money) and credits the product: coins, a card,
		/// spells of the hero's class, or the hero's spent points back to spend again.
		/// </summary>
		public void Purchase(PurchaseType purchaseType)
		{
			// Throws before anything is credited when the hero's level or the coins fall short.
			Pay(purchaseType);
			AddCoins(purchaseType.Coins);
			if(purchaseType.CardTemlate != null)
			{
				AddCard(purchaseType.CardTemlate, CardTemplate.GetRandomRarity(), null);
			}
			// One spell is added per requested count; a count of 0 adds none.
			foreach(var id in AbilityTemplate.GetRandomSpellIds(Hero.Template.CardClass, purchaseType.ConsumableAbilitiesCount))
			{
				AddSpells(id, 1);
			}
			if(purchaseType.ResetHero)
			{
				Hero.ResetPoints();
			}
			Save();
		}

		public Chest PurchaseChest(PurchaseType purchaseType, int choice)
		{
			// The chest is created only after payment succeeds; only the chosen item is credited,
			// and the whole chest is returned.
			Pay(purchaseType);
			var chest = Chest.Create(Race, Hero.Template.CardClass);
			var item = chest.GetItem(choice);
			if(item is CoinsChestItem coins)
			{
				AddCoins(coins.Coins);
			}
			else if(item is SpellsChestItem spells)
			{
				spells.AbilityIds.ToList().ForEach(id => AddSpells(id, 1));
			}
			else if(item is CardChestItem card)
			{
				AddCard(card.Template, card.Rarity, null);
			}
			Save();
			return chest;
		}

		/// <summary>
		/// Once per battle: subtracts the spells this player used in it.
		/// </summary>
		public void ConsumeAbilities(IBattle battle)
		{
			// A repeat call with the same battle changes and saves nothing.
			if(battle == _consumedBattle)
			{
				return;
			}
			_consumedBattle = battle;
			foreach(var id in ConsumableAbilityIds)
			{
				// Sets each held spell to what the battle reports left. For example, holding 5
				// with 3 left gives AddSpells(id, -2), leaving 3; with 0 left the entry is
				// removed. Removal during the loop is possible because ConsumableAbilityIds is a
				// copy.
				AddSpells(id, -(GetConsumableAbilityCount(id) - battle.GetConsumbaleAbilityCount(this, id)));
			}
			Save();
		}

		/// <summary>
		/// Credits the battle's reward once (a second call returns it again): experience to the hero and the hand,
		/// coins, the bonus card or spell. The reward's level is the quest's, or the hero's without a quest; a rested
		/// battle doubles the experience.
		/// </summary>
		public BattleReward GetReward(IBattle battle, MainQuest mainQuest, MainQuestDifficulties? difficulty, SideQuest sideQuest, bool rested = false)
		{
			if(battle == _rewardedBattle)
			{
				return _reward;
			}

			// difficulty.Value throws when a main quest comes without a difficulty. Quest 2 at
			// difficulty 3 gives level 2 + 3 - 1 = 4.
			var level = mainQuest != null ? mainQuest.GetLevel(difficulty.Value) : sideQuest != null ? sideQuest.Level : Hero.LocalLevel;
			var reward = BattleReward.Create(battle.IsWinner(this), level, Race, Hero.Template.CardClass, rested);
			var experience = reward.Experience + reward.BonusExperience + reward.RestedExperianceBonus;
			// Union keeps the hero once even when it is also in the hand; ToArray fixes the set of
			// cards before experience is added.
			foreach(var card in Cards.Where(c => c.HandPosition != null).Union(new[] { Hero }).ToArray())
			{
				card.AddExperience(experience);
			}
			AddCoins(reward.Coins + reward.BonusCoins);
			if(reward.BonusCard != null)
			{
				AddCard(reward.BonusCard, Rarities.Standard, null);
			}
			if(reward.BonusAbility != null)
			{
				AddSpells(reward.BonusAbility.Id, 1);
			}
			// Set only after all crediting has succeeded, so a throw above leaves the battle
			// unrewarded.
			_rewardedBattle = battle;
			_reward = reward;
			Save();
			return reward;
		}

		public void RewardAdView()
		{
			AddCoins(PurchaseType.GetAdViewReward(Hero.LocalLevel));
			Save();
		}

		public int RewardUserInvitation()
		{
			AddCoins(InvitationReward);
			Save();
			return InvitationReward;
		}

		internal IEnumerable<MainQuestDifficulties> GetCompletedDifficulties(int questId)
		{
			// Difficulties come out in ascending order.
			return _completed.Where(q => q.QuestId == questId).Select(q => q.Difficulty).OrderBy(d => d).ToArray();
		}

		internal void MarkCompleted(int questId, MainQuestDifficulties difficulty)
		{
			// Saves even when the pair was already recorded.
			_completed.Add((questId, difficulty));
			Save();
		}

		/// <summary>
		/// Throws, changing nothing, when the hero's level is below the product's or the coins would go below 0.
		/// </summary>
		private void Pay(PurchaseType purchaseType)
		{
			if(purchaseType.MinHeroLevel > Hero.LocalLevel)
			{
				throw new InvalidOperationException(string.Format("Hero level {0} is needed.", purchaseType.MinHeroLevel));
			}
			// The price depends on the hero's level; AddCoins throws when the coins do not cover
			// it.
			AddCoins(-purchaseType.GetCoinPrice(Hero.LocalLevel));
		}

		/// <summary>
		/// Throws, changing nothing, when the coins would go below 0.
		/// </summary>
		internal void AddCoins(int coins)
		{
			// With Coins at 50, adding -80 gives -30, so this throws and Coins stays 50.
			if(Coins + coins < 0)
			{
				throw new InvalidOperationException("Not enough coins.");
			}
			Coins += coins;
		}

		internal void Save()
		{
			// Runs even without a database, so deleted cards always leave memory here.
			_cards.RemoveAll(c => c.IsDeleted);
			if(_changeableDB == null)
			{
				return;
			}
			// All deletes and inserts commit together; a throw before Commit disposes the
			// transaction uncommitted.
			using(var connection = _changeableDB.Open())
			using(var transaction = connection.BeginTransaction())
			{
				var race = (int)Race;
				foreach(var table in new[] { "Games", "UserCards", "ConsumableAbilities", "CompletedQuests" })
				{
					// Table names come from the fixed list above; only the race is passed as a
					// parameter.
					Run(connection, "DELETE FROM " + table + " WHERE Race = @race", null, "@race", race);
				}
				Insert(connection, "Games", ("Race", race), ("Name", Name), ("Coins", Coins));
				foreach(var card in _cards)
				{
					// A null HandPosition is stored as given; Get reads the column back as int?.
					Insert(connection, "UserCards", new (string, object)[]
					{
						("Race", race), ("Id", card.Id), ("TemplateId", card.TemplateId), ("Rarity", (int)card.Rarity), ("LocalLevel", card.LocalLevel),
						("Experience", card.Experience), ("MergeLevel", card.MergeLevel), ("PerkAbilityId", card.PerkAbilityId),
						("PointsToSpend", card.PointsToSpend), ("HandPosition", card.HandPosition)
					}.Concat(UserCard.HeroAttributes.Select(a => (a.ToString(), (object)card.GetSpentPoints(a)))).ToArray());
				}
				foreach(var spell in _spells)
				{
					Insert(connection, "ConsumableAbilities", ("Race", race), ("AbilityId", spell.Key), ("Count", spell.Value));
				}
				foreach(var quest in _completed)
				{
					Insert(connection, "CompletedQuests", ("Race", race), ("QuestId", quest.QuestId), ("Difficulty", (int)quest.Difficulty));
				}
				// Appended on every save and never deleted here, so the table grows with each
				// change.
				Insert(connection, "TableChanges", ("ChangedAt", DateTime.UtcNow));
				transaction.Commit();
			}
		}

		private UserCard AddCard(CardTemplate template, Rarities rarity, int? handPosition)
		{
			// The new id is one above the highest in _cards, counting deleted cards not yet
			// pruned. DefaultIfEmpty makes the first card 1, and ids 1, 2 and 5 give 6.
			var card = new UserCard(this, _cards.Select(c => c.Id).DefaultIfEmpty().Max() + 1, template, rarity) { HandPosition = handPosition };
			_cards.Add(card);
			return card;
		}

		private void AddSpells(int abilityId, int count)
		{
			// Holding 2 and adding -2 gives 0, so the entry is removed; a negative result is
			// removed too.
			_spells[abilityId] = GetConsumableAbilityCount(abilityId) + count;
			if(_spells[abilityId] <= 0)
			{
				_spells.Remove(abilityId);
			}
		}

		private static ISqlConnection Open(ISqlDB db)
		{
			// The caller owns and disposes the returned connection.
			var connection = db.Open();
			foreach(var sql in _schema)
			{
				Run(connection, sql, null);
			}
			return connection;
		}

		private static void Insert(ISqlConnection connection, string table, params (string Column, object Value)[] values)
		{
			// Column names double as parameter names: ("Race", 1), ("Coins", 9) become "INSERT
			// INTO Games(Race, Coins) VALUES(@Race, @Coins)".
			var columns = values.Select(v => v.Column).ToArray();
			Run(connection, "INSERT INTO " + table + "(" + string.Join(", ", columns) + ") VALUES(@" + string.Join(", @", columns) + ")", null,
				values.SelectMany(v => new[] { "@" + v.Column, v.Value }).ToArray());
		}

		/// <summary>
		/// Runs sql with its parameters given as name, value pairs; read, when given, takes each row.
		/// </summary>
		private static void Run(ISqlConnection connection, string sql, Action<ISqlDataReader> read, params object[] parameters)
		{
			using(var command = connection.CreateCommand(sql))
			{
				// Parameters come in pairs, a name at each even index and its value at the next,
				// so the array needs an even length.
				for(int i = 0; i < parameters.Length; i += 2)
				{
					command.AddParameter((string)parameters[i], parameters[i + 1]);
				}
				// Also used for DELETE, INSERT and CREATE; when read is null the rows are read and
				// ignored.
				using(var reader = command.ExecuteReader())
				{
					while(reader.Read())
					{
						read?.Invoke(reader);
					}
				}
			}
		}
	}
}
