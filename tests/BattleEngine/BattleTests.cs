/*
 * Plays battles through the engine against a bot opponent and checks the changes the engine
 * reports. Each test builds a Battle through Start, which seats the bot on top with its enemies at
 * positions 1 upward and the test player's hand on the bottom at the positions its cards name. The
 * changes queued at the start are read right after Start, before any move. Moves go through Move,
 * which gives the acting unit an ability and a target, ends the turn and returns the changes read
 * after it. FixedRandom pins every draw of Random to one value, so outcomes that depend on it
 * repeat from run to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.BattleEngine.BattleAbilities.Features;
using CardGame.BattleEngine.BattleUnitAbilities;
using CardGame.BattleEngine.Changes;
using CardGame.ClientBll.SinglePlayer;
using Xunit;

namespace Tests.BattleEngine
{
	public class BattleTests
	{
		/// <summary>
		/// Test user with the fixed Id 1; the count of a consumable ability comes from Spells, and
		/// an id missing from Spells counts as zero.
		/// </summary>
		private class Player : IBattleUser
		{
			public Dictionary<int, int> Spells = new Dictionary<int, int>();
			public long Id { get { return 1; } }
			public string Name { get { return "Player"; } }
			public IEnumerable<int> ConsumableAbilityIds { get { return Spells.Keys; } }
			public int GetConsumableAbilityCount(int abilityId) { int count; return Spells.TryGetValue(abilityId, out count) ? count : 0; }
		}

		/// <summary>0.99: no weather and no miss; 0: fire rain and every hit misses.</summary>
		private class FixedRandom : Random
		{
			private readonly double _value;
			public FixedRandom(double value) { _value = value; }
			/// <summary>
			/// System.Random builds NextDouble and Next(min, max) from Sample, so every such draw
			/// uses _value: with 0.99, Next(0, 10) gives (int)(0.99 * 10) = 9, and with 0 it gives
			/// 0.
			/// </summary>
			protected override double Sample() { return _value; }
		}

		/// <summary>
		/// xUnit makes a new instance of the class for each test, so Spells set in one test do not
		/// carry into another.
		/// </summary>
		private readonly Player _player = new Player();
		private readonly BotBattleUser _bot = BotBattleUser.Create();

		/// <summary>
		/// Level 1 and standard rarity unless a test asks otherwise; perkAbilityId is -1 where a
		/// test passes none, as opposed to 44 or 108 below.
		/// </summary>
		private static BattleUnitPrototypeAndPosition Card(int templateId, int position, int perkAbilityId = -1, int level = 1)
		{
			return new BattleUnitPrototypeAndPosition(new BattleUnitPrototype(templateId, level, Rarities.Standard, 0, perkAbilityId), position);
		}

		private Battle Start(Battle battle, IEnumerable<RandomCardInfo> enemies, params BattleUnitPrototypeAndPosition[] hand)
		{
			// An enemy's position is read from Count before it is added, so enemies take positions
			// 1, 2, 3 and so on in the order given.
			var enemyPrototypes = new List<BattleUnitPrototypeAndPosition>();
			foreach(var enemy in enemies)
			{
				enemyPrototypes.Add(new BattleUnitPrototypeAndPosition(enemy.GenerateBattleUnitPrototype(), enemyPrototypes.Count + 1));
			}
			battle.AddUser(BattleUserLocations.Top, _bot, enemyPrototypes);
			battle.AddUser(BattleUserLocations.Bottom, _player, hand.ToList());
			return battle;
		}

		private Battle Start(double random, int[] enemyTemplateIds, params BattleUnitPrototypeAndPosition[] hand)
		{
			// Each template id becomes a RandomCardInfo with only TemplateId set, and the battle's
			// Random is fixed at the given value.
			return Start(new Battle(new FixedRandom(random)), enemyTemplateIds.Select(id => new RandomCardInfo { TemplateId = id }), hand);
		}

		private static IBattleUnitAbility Ability(IBattleUnit unit, int abilityId)
		{
			// Single throws when the unit lacks the ability or has it twice, which fails the test
			// at once.
			return unit.Abilities.Single(a => a.BattleAbility.Id == abilityId);
		}

		private static int[] Targets(IBattle battle, int position, int abilityId)
		{
			var ability = Ability(battle.GetUnitByPostion(position), abilityId);
			// The positions are sorted, so the expected arrays do not depend on the order
			// GetTargets yields units in.
			return ((IActiveBattleAbility)ability.BattleAbility).GetTargets(ability.BattleUnit).Select(u => u.Position).OrderBy(p => p).ToArray();
		}

		/// <summary>The acting unit's move (a pass without abilityId), as the scene makes it; the changes it queued.</summary>
		private static List<IBattleChange> Move(IBattle battle, int? abilityId = null, int target = 0)
		{
			if(abilityId != null)
			{
				battle.ChangeUnitAbility(Ability(battle.CurrentActingUnit, abilityId.Value), battle.GetUnitByPostion(target));
			}
			battle.EndTurn();
			return battle.GetChanges().ToList();
		}

		private static BattleUnitDto State(IBattle battle, int position)
		{
			// The cast to the concrete BattleUnit gives access to State, the unit's current
			// health, buffs and attributes.
			return ((BattleUnit)battle.GetUnitByPostion(position)).State;
		}

		[Fact]
		public void AWholeBattlePlaysToItsEndInTheOrderTheSceneHandles()
		{
			// Uses a default Random, with two random elf cards against three level-3 cards; the
			// player's side is played by a second bot's ChooseMove.
			var battle = Start(new Battle(), Enumerable.Repeat(new RandomCardInfo { Race = Races.Elf, MinLevel = 1, MaxLevel = 2 }, 2),
				Card(402, 8, level: 3), Card(402, 9, level: 3), Card(402, 12, level: 3));
			var changes = battle.GetChanges().ToList();
			var ai = BotBattleUser.Create();
			while(battle.State == BattleState.InProgress)
			{
				var unit = battle.CurrentActingUnit;
				// The acting unit between calls is always the player's, so the bot's turns must
				// run inside EndTurn.
				Assert.Same(_player, unit.Owner);
				Assert.Equal(unit.Position, changes.OfType<NextTurnChange>().Last().CurrentActingPosition);
				IBattleUnit target;
				var ability = ai.ChooseMove(unit, out target);
				battle.ChangeUnitAbility(ability, target);
				battle.EndTurn();
				changes.AddRange(battle.GetChanges());
			}

			var first = Assert.IsType<BattleFullInfoChange>(changes[0]);
			Assert.Equal(BattleState.InProgress, first.State);
			// The opening full info lists the bot (id -1) as User1 and the player as User2, and
			// the units by position: enemies 1 and 2, hand 8, 9 and 12.
			Assert.Equal(new[] { -1L, 1L }, new[] { first.User1.UserId, first.User2.UserId });
			Assert.Equal(new[] { 1, 2, 8, 9, 12 }, first.Units.Select(u => u.Position));
			var turns = changes.OfType<NextTurnChange>().ToList();
			Assert.True(turns[0].GlobalTurn && turns[0].Turn.Turn == 1);
			// Zip pairs each turn with the one before it; a turn is marked global exactly when its
			// Turn number went up, e.g. 1 to 2 gives true and 2 to 2 gives false.
			Assert.All(turns.Skip(1).Zip(turns), t => Assert.Equal(t.First.Turn.Turn > t.Second.Turn.Turn, t.First.GlobalTurn));
			Assert.Contains(changes, c => c is AbilityOrBuffActionChange a && !a.IsBuff);
			var last = Assert.IsType<BattleFullInfoChange>(changes.Last());
			Assert.Equal(2, changes.OfType<BattleFullInfoChange>().Count());
			// The closing full info has no acting position, and every enemy (position 7 or below)
			// is dead.
			Assert.Equal((BattleState.Finished, BattleResult.BottomWon, (int?)null), (last.State, last.Result, last.CurrentActingPosition));
			Assert.True(last.Units.Where(u => u.Position <= 7).All(u => u.IsDead));
			Assert.True(battle.IsWinner(_player));
			Assert.False(battle.IsWinner(_bot));
			// Once the battle is finished, EndTurn queues no change.
			battle.EndTurn();
			Assert.Empty(battle.GetChanges());
		}

		[Fact]
		public void TargetsFollowTheLineOfSightBlocksAndHealsStayOnTheirSide()
		{
			// Five enemies stand at positions 1 to 5; the expected sets differ only by the acting
			// unit's position and ability, e.g. ability 43 from 8 reaches 1 to 4 while ability 2
			// from 10 reaches all five.
			var battle = Start(0.99, new[] { 101, 101, 101, 101, 101 }, Card(101, 8), Card(303, 9), Card(103, 10), Card(103, 12), Card(203, 13), Card(401, 14));
			Assert.Equal(new[] { 1, 2, 3, 4 }, Targets(battle, 8, 43));
			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Targets(battle, 10, 2));
			Assert.Equal(new[] { 1, 2, 3, 4 }, Targets(battle, 12, 2));
			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Targets(battle, 13, 89));
			Assert.Equal(new[] { 8, 9, 10, 12, 13, 14 }, Targets(battle, 9, 9));
			Assert.Empty(Targets(battle, 14, 43));
			// With no target, ability 43 of unit 14 also reports itself disabled.
			Assert.False(((IActiveBattleAbility)Ability(battle.GetUnitByPostion(14), 43).BattleAbility).IsEnabled(battle.GetUnitByPostion(14)));
			Assert.Equal(new[] { 8, 9, 10 }, Targets(battle, 1, 43));
			Assert.Empty(Targets(battle, 5, 43));
		}

		[Fact]
		public void AbilitiesDamageHealBuffAndStun()
		{
			var battle = Start(0.99, new[] { 101, 101 }, Card(101, 8), Card(303, 9), Card(102, 10), Card(203, 11));
			battle.GetChanges();
			var strike = Ability(battle.CurrentActingUnit, 43);
			var impact = new BattleAbilityImpact(strike);
			((IActiveBattleAbility)strike.BattleAbility).CollectImpact(strike.BattleUnit, battle.GetUnitByPostion(1), impact);
			Assert.Equal(-16, impact.GetFinalImpact().GetImpact(battle.GetUnitByPostion(1)).Total);
			Assert.Equal(100, State(battle, 1).Health);

			var action = Move(battle, 43, 1).OfType<AbilityOrBuffActionChange>().First();
			Assert.Equal((8, 43, -16, 84), (action.CasterPosition, action.CastedAbilityId, action.GetImpact(1).Total, action.ChangedUnits.Single().Health));

			// Picks the player's unit with the most health missing (lowest Health - LifeLimit), so
			// the heal of 18 is capped: a unit at 90 of 100 ends at 100, not 108.
			var hurt = Enumerable.Range(8, 4).Select(p => State(battle, p)).OrderBy(u => u.Health - u.LifeLimit).First();
			var health = hurt.Health;
			action = Move(battle, 9, hurt.Position).OfType<AbilityOrBuffActionChange>().First();
			Assert.Equal(18, action.GetImpact(hurt.Position).Total);
			Assert.Equal(Math.Min((int)hurt.LifeLimit, health + 18), action.ChangedUnits.Single().Health);

			// Ability 27 is chosen with target position 0; its buff lands on unit 10 and raises
			// Defence to 23.
			action = Move(battle, 27).OfType<AbilityOrBuffActionChange>().First();
			var shielded = action.ChangedUnits.Single();
			Assert.Equal((10, 23f, 27), (shielded.Position, shielded.GetAttributeValue(CardAttributes.Defence), shielded.Buffs.Single().CasterAbilityId));

			var changes = Move(battle, 53, 1);
			action = changes.OfType<AbilityOrBuffActionChange>().First();
			Assert.Equal(-15, action.GetImpact(1).Total);
			Assert.Contains(action.ChangedUnits.Single().Buffs, b => b.Stun);
			changes.AddRange(Move(battle));
			// After the stunning cast and the pass that follows it, the next acting units are 8
			// and then 9, with no cast from unit 1 in between, and its stun is gone afterwards.
			Assert.Equal(new int?[] { 8, 9 }, changes.OfType<NextTurnChange>().Select(t => t.CurrentActingPosition));
			Assert.DoesNotContain(changes, c => c is AbilityOrBuffActionChange a && a.CasterPosition == 1);
			Assert.DoesNotContain(State(battle, 1).Buffs, b => b.Stun);

			Assert.Single(State(battle, 10).Buffs);
			// Passes turns until unit 10 acts with its buff gone; Defence falls back to 18, so the
			// buff of 27 was worth 23 - 18 = 5.
			while(battle.CurrentActingUnit.Position != 10 || State(battle, 10).Buffs.Count > 0)
			{
				Move(battle);
			}
			Assert.Equal(18f, State(battle, 10).GetAttributeValue(CardAttributes.Defence));
		}

		[Fact]
		public void HitsMissAndFireRainBurnsEveryUnitEachRound()
		{
			// With every draw at 0, the battle opens under fire rain, whose burn (254) is the
			// second queued change, and each hit misses.
			var battle = Start(0, new[] { 101 }, Card(101, 8));
			var changes = battle.GetChanges().ToList();
			Assert.Equal(BattleGlobaleEffects.FireRain, ((BattleFullInfoChange)changes[0]).GlobalEffect);
			var burn = Assert.IsType<AbilityOrBuffActionChange>(changes[1]);
			Assert.True(burn.IsBuff);
			Assert.Equal(254, burn.CastedAbilityId);
			Assert.Equal(new[] { -5, -5 }, burn.ImpactPositions.Select(p => burn.GetImpact(p).Total));

			var miss = Move(battle, 43, 1).OfType<AbilityOrBuffActionChange>().First();
			Assert.Equal(new[] { 1 }, miss.MissedPositions);
			Assert.Empty(miss.ChangedUnits);
			// Both units have burned twice, once at the start and once more by the time the move
			// returns: 100 - 2 × 5 = 90.
			Assert.All(new[] { 1, 8 }, p => Assert.Equal(100 - 2 * 5, State(battle, p).Health));
		}

		[Fact]
		public void EndTurnAlonePassesAndPatienceGainsAttack()
		{
			var battle = Start(0.99, new[] { 101 }, Card(101, 8, 44), Card(101, 9));
			battle.GetChanges();
			// A move without an ability only ends the turn, yet perk 44 still fires exactly once
			// as the first change, leaving unit 8 with Attack 27 before the turn passes to 9.
			var changes = Move(battle);
			var patience = Assert.IsType<AbilityOrBuffActionChange>(changes[0]);
			Assert.Equal((8, 44, 27f), (patience.CasterPosition, patience.CastedAbilityId, patience.ChangedUnits.Single().GetAttributeValue(CardAttributes.Attack)));
			Assert.Equal(1, changes.OfType<AbilityOrBuffActionChange>().Count(a => a.CasterPosition == 8));
			Assert.Equal(9, battle.CurrentActingUnit.Position);
		}

		[Fact]
		public void AnAbilityWaitsItsCooldown()
		{
			var battle = Start(0.99, new[] { 101 }, Card(103, 8));
			battle.GetChanges();
			var debuffed = Move(battle, 6, 1).OfType<AbilityOrBuffActionChange>().First().ChangedUnits.Single();
			Assert.Equal(0f, debuffed.GetAttributeValue(CardAttributes.Defence));
			var spear = Ability(battle.CurrentActingUnit, 6);
			Assert.Equal(2, spear.Cooldown);
			Assert.False(((IActiveBattleAbility)spear.BattleAbility).IsEnabled(spear.BattleUnit));
			// Choosing 6 while it cools down casts nothing, but the turn still ends and the
			// cooldown falls from 2 to 1; one more turn brings it to 0 and enables it again.
			Assert.DoesNotContain(Move(battle, 6, 1), c => c is AbilityOrBuffActionChange a && a.CasterPosition == 8);
			Assert.Equal(1, spear.Cooldown);
			Move(battle);
			Assert.Equal(0, spear.Cooldown);
			Assert.True(((IActiveBattleAbility)spear.BattleAbility).IsEnabled(spear.BattleUnit));
		}

		[Fact]
		public void SpellsOfTheHerosClassRunOutInTheBattle()
		{
			_player.Spells[104] = 1;
			_player.Spells[146] = 3;
			var battle = Start(0.99, new[] { 101 }, Card(11, 8));
			battle.GetChanges();
			// Ability 146 is not among the unit's abilities, although the player holds three of
			// it.
			Assert.DoesNotContain(battle.CurrentActingUnit.Abilities, a => a.BattleAbility.Id == 146);
			Assert.Equal(1, battle.GetConsumbaleAbilityCount(_player, 104));
			Assert.Equal(-42, Move(battle, 104, 1).OfType<AbilityOrBuffActionChange>().First().GetImpact(1).Total);
			// The battle's own count drops to 0 while the player's count stays at 1, so using a
			// spell in battle does not change the user's stock.
			Assert.Equal((0, 1), (battle.GetConsumbaleAbilityCount(_player, 104), _player.GetConsumableAbilityCount(104)));
			// A second cast of 104 with none left produces no action from unit 8.
			Assert.DoesNotContain(Move(battle, 104, 1), c => c is AbilityOrBuffActionChange a && a.CasterPosition == 8);
		}

		[Fact]
		public void ABattleIsLostWhenThePlayersUnitsDieAfterSecondChance()
		{
			// Three enemies against one unit with perk 108; the player only passes until the
			// battle ends.
			var battle = Start(0.99, new[] { 402, 402, 402 }, Card(301, 8, 108));
			var changes = battle.GetChanges().ToList();
			while(battle.State == BattleState.InProgress)
			{
				changes.AddRange(Move(battle));
			}

			var units = changes.OfType<AbilityOrBuffActionChange>().SelectMany(a => a.ChangedUnits).Where(u => u.Position == 8).ToList();
			// Unit 8 is seen once alive at health 1 with buff 108 gone, and its last state is
			// dead.
			Assert.Contains(units, u => u.Health == 1 && !u.IsDead && u.Buffs.All(b => b.BuffId != 108));
			Assert.True(units.Last().IsDead);
			Assert.Equal(BattleResult.TopWon, ((BattleFullInfoChange)changes.Last()).Result);
			Assert.False(battle.IsWinner(_player));
			Assert.True(battle.IsWinner(_bot));
		}
	}
}
