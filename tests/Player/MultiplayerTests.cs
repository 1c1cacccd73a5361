/*
 * Runs one or two Player processes against the shared test server and walks multiplayer flows end
 * to end: registration and hero choice, chat, invitation codes and their sharing texts, the shop
 * and ad reward, cancelling a battle search, signing out, and battles against the bot and another
 * player. Each Player gets the server's address from the class fixture, which xUnit creates once
 * and shares across the class's tests. Each registration uses an e-mail made unique with a new
 * GUID. Every test ends by checking that no errors were collected from any of its processes.
 */
using System;
using System.Text.RegularExpressions;
using Tests.ClientServices;
using Xunit;

namespace Tests.Player
{
	[Collection("Player")]
	public class MultiplayerTests : IClassFixture<ServerFixture>
	{
		/// <summary>
		/// The fixture holds the server whose Url every Player here is started with.
		/// </summary>
		private readonly ServerFixture _server;

		public MultiplayerTests(ServerFixture server)
		{
			_server = server;
		}

		[Fact]
		public void RegisteringChoosesAHeroAndEntersTheLobby()
		{
			using(var alice = new PlayerProcess(servicesUrl: _server.Url))
			{
				alice.OpenMultiplayerLogin();
				// A GUID in the e-mail keeps the address unused on the shared server.
				alice.Do("type InsertName/Text Alice", "type InsertEmail/Text alice" + Guid.NewGuid().ToString("N") + "@mail.example",
					"type InsertPassword/Text secret", "click OkButton");
				alice.WaitFor("RegisterCanvas", "HumanRaceContainer");
				alice.Do("click HumanRaceContainer/1");
				Assert.Contains("WarriorClassButton", alice.Dump("RegisterCanvas"));
				// Picking the human race showed the class buttons; Back returns to the race choice
				// so the orc race can be picked instead.
				alice.Do("click HeroSelection/Back", "click OrcRaceContainer/2Image", "click WarriorClassButton");
				var lobby = alice.WaitFor("PersonalStatistics", "Alice");
				// A new account starts with 0/0/0 battle stats, 500 coins and a rest bonus of 5.
				Assert.Matches("BattleStatsTextContainer\\s+Text \"0/0/0\"", lobby);
				Assert.Matches("CurrencyTextContainer\\s+Text \"500\"", lobby);
				Assert.Matches("RestBonusTextContainer\\s+Text \"5\"", lobby);
				Assert.Matches("TimerTextContainer\\s+Text \"\\d+h \\d+m \\d+s\"", lobby);
				Assert.Contains("Text \"Find a battle\"", lobby);
				Assert.Contains("Fight other players here.", alice.Dump("TutorialCanvas(Clone)"));
				// The leaderboard is given up to 30 seconds to list the new account, with a rating
				// of 1000.
				Assert.Contains("<color=#9ACD32>Alice</color> 1000", alice.WaitFor("LeaderBoardScrollView", ">Alice<", 30));
				Assert.Matches("RatingStatsTextContainer\\s+Text \"1000/\\d+\"", alice.Dump("PersonalStatistics"));
				Assert.Empty(alice.Errors);
			}
		}

		[Fact]
		public void TwoPlayersChat()
		{
			using(var alice = new PlayerProcess(servicesUrl: _server.Url))
			using(var bob = new PlayerProcess(servicesUrl: _server.Url))
			{
				alice.Register("Alice");
				bob.Register("Bob", "ElfRaceContainer/3", "MageClassButton");
				alice.Do("type ChatContainer/InputContainer/Text Hello Bob", "click SendButton");
				// The dump shows the message's line break as a backslash and n, after the sender's
				// coloured, bold name.
				Assert.Contains("Alice</color></b>\\nHello Bob", bob.WaitFor("ChatCanvas", "Hello Bob"));
				bob.Do("type ChatContainer/InputContainer/Text Hi Alice", "click SendButton");
				Assert.Contains("<color=#FFA500>Bob</color></b>\\nHi Alice", alice.WaitFor("ChatCanvas", "Hi Alice"));
				Assert.Empty(alice.Errors);
				Assert.Empty(bob.Errors);
			}
		}

		[Fact]
		public void AFriendsInvitationCodeGivesCoins()
		{
			using(var alice = new PlayerProcess(servicesUrl: _server.Url))
			using(var bob = new PlayerProcess(servicesUrl: _server.Url))
			{
				alice.Register("Alice");
				bob.Register("Bob");
				alice.Do("click PersonalStatistics/Invite");
				// The code is read off the invite popup's dump as INV followed by digits.
				var code = Regex.Match(alice.WaitFor("InviteCanvas", "InvitationCode \""), "INV\\d+").Value;
				// Bob redeems Alice's code from his own invite popup; the one-second wait lets it
				// open before typing.
				bob.Do("click PersonalStatistics/Invite", "wait 1", "type FriendInvitationCode " + code, "click RedeemCodeButton");
				Assert.Contains("You received 100 coins", bob.WaitFor("PopupOkCancel", "You received"));
				bob.Do("click Ok", "click Panel/Close");
				// The 100-coin reward raises the starting 500 to 600.
				bob.WaitFor("CurrencyTextContainer", "600");
				Assert.Empty(alice.Errors);
				Assert.Empty(bob.Errors);
			}
		}

		[Fact]
		public void SharingTheInvitationCodePrintsItsPostAndTweet()
		{
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				player.Register("Ivy");
				player.Do("click PersonalStatistics/Invite");
				var code = Regex.Match(player.WaitFor("InviteCanvas", "InvitationCode \""), "INV\\d+").Value;
				Assert.Contains("FeedShare https://play.google.com/store/apps/details?id=ru.DalsaNia.Azedeem Join \"Azedeem: End of Era!\", enter invitation code " + code,
					string.Join("\n", player.Do("click InviteCanvas/EnabledContainer/Panel/FBShare")));
				// The tweet carries the same text URL-encoded: + for spaces, %22 for quotes, %3A
				// for the colon and %2C for the comma.
				Assert.Contains("OpenURL http://twitter.com/intent/tweet?text=Join+%22Azedeem%3A+End+of+Era!%22%2C+enter+invitation+code+" + code,
					string.Join("\n", player.Do("click InviteCanvas/EnabledContainer/Panel/TwitterShare")));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void TheShopSellsForTheServersCoins()
		{
			using(var carol = new PlayerProcess(servicesUrl: _server.Url))
			using(var other = new PlayerProcess(servicesUrl: _server.Url))
			{
				// The returned e-mail lets the second process log in to the same account, so two
				// sessions share one server balance.
				var email = carol.Register("Carol", "HumanRaceContainer/1Image", "HealerClassButton");
				other.OpenMultiplayerLogin();
				other.LogIn(email);
				other.WaitFor("HeroNameContainer", "Carol");

				carol.Do("click SliderBookmark", "wait 0.5", "click Shop");
				carol.WaitFor("MPProducts", "mp_card_human");
				carol.Do("click mp_card_orc");
				Assert.DoesNotContain("EnabledContainer", carol.Dump("PopupOkCancel"));
				carol.Do("click mp_reset_hero", "click Ok");
				Assert.Contains("Purchase succeeded!", carol.WaitFor("PopupOkCancel", "Purchase"));
				// The hero reset costs 300: 500 becomes 200.
				Assert.Contains("MoneyText \"200\"", carol.Dump("UI_Hud"));

				other.Do("click SliderBookmark", "wait 0.5", "click Shop");
				other.WaitFor("MPProducts", "mp_reset_hero");
				// The second session still shows 500, yet its purchase below is refused for lack
				// of coins, so the server decides with its own balance rather than the shown one.
				Assert.Contains("MoneyText \"500\"", other.Dump("UI_Hud"));
				other.Do("click mp_reset_hero", "click Ok");
				Assert.Contains("Operation failed with message: Not enough coins.", other.WaitFor("PopupOkCancel", "Operation failed"));
				other.Do("click Ok", "wait 0.5");
				Assert.DoesNotContain("EnabledContainer", other.Dump("PopupOkCancel"));
				Assert.Empty(carol.Errors);
				Assert.Empty(other.Errors);
			}
		}

		[Fact]
		public void TheLobbysAdCreditsTheCoinsWithTheirLogEntry()
		{
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				player.Register("Gus");
				player.Do("click AdReward/Button");
				Assert.Contains("Watch a short video to get 60 coins?", player.Dump("PopupOkCancel"));
				player.Do("click Ok");
				// 60 ad coins on top of the starting 500.
				player.WaitFor("CurrencyTextContainer", "560");
				Assert.DoesNotContain("Button", player.Dump("AdReward"));
				player.Do("click GoldTransactionInfo");
				Assert.Contains("Got 60 coins.", player.WaitFor("PopupInfoCanvas", "coins"));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void ABattleSearchCanBeCancelled()
		{
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				player.Register("Kit");
				// The same button starts the search and, clicked again, cancels it.
				player.Do("click NextBattleButton");
				Assert.Contains("Searching for an opponent", player.Dump("NextBattleButton"));
				player.Do("click NextBattleButton");
				Assert.Contains("Find a battle", player.Dump("NextBattleButton"));
				player.Do("wait 4");
				// Four seconds later the scene is still Multiplayer, so no battle started after
				// the cancel.
				Assert.Contains("Multiplayer", player.Do("scene"));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void SigningOutAsksFirstAndTheNextVisitAsksForALogIn()
		{
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				var email = player.Register("Lou");
				player.Do("click SliderBookmark", "wait 0.5", "click SwipePanel/Menu", "click ToMainMenu");
				Assert.Contains("Sign out of your account?", player.Dump("PopupOkCancel"));
				// Confirming the sign-out returns to the main menu scene within the two-second
				// wait.
				player.Do("click Ok", "wait 2");
				Assert.Contains("MainMenu", player.Do("scene"));
				player.Do("click MultiplayerButton");
				// With the account signed out, the login popup opens again in its register state.
				Assert.Contains("RegisterEnabled", player.WaitFor("ClientTGLoginCanvas(Clone)", "OkButton"));
				player.Do("click CancelButton", "wait 2");
				Assert.Contains("MainMenu", player.Do("scene"));

				player.Do("click MultiplayerButton");
				player.WaitFor("ClientTGLoginCanvas(Clone)", "OkButton");
				// Logging in again with the saved e-mail and the default password restores the
				// hero.
				player.LogIn(email);
				player.WaitFor("HeroNameContainer", "Lou");
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void LeavingABattleRightAfterAMoveCountsTheLossInTheLobby()
		{
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				player.Register("Hal");
				player.Do("click NextBattleButton");
				// The battle's ability bar is given up to 30 seconds to appear.
				player.WaitFor("World/CardAbilities", "Ability_1", 30);
				player.PassTutorial();
				// One ability is played on Card_1, then the swipe menu leads out of the battle and
				// Ok confirms leaving.
				player.Do("click Ability_1", "click Card_1", "click SliderBookmark", "click VerticalSwipePanel/SwipePanel/Multiplayer", "click ButtonContainer/Ok");
				// Leaving counts in the third counter; the player still gets 5 coins over 500, and
				// the rest bonus drops from 5 to 4.
				player.WaitFor("BattleStatsTextContainer", "0/0/1", 30);
				Assert.Contains("505", player.Dump("CurrencyTextContainer"));
				Assert.Contains("4", player.Dump("RestBonusTextContainer"));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void BattlesAgainstTheBotAndAnotherPlayerAndTheServersInventory()
		{
			using(var dave = new PlayerProcess(servicesUrl: _server.Url))
			using(var erin = new PlayerProcess(servicesUrl: _server.Url))
			{
				dave.Register("Dave");
				dave.Do("click NextBattleButton");
				// A rested battle: the bonus shows the rested experience (a loss 6 and 6, a win 25 and 12 + 25).
				Assert.Matches("ExpText \"(6|25)\"\\n.*\\n\\s+Bonus\\n\\s+ExperienceOrGold\\n\\s+ExpText \"(6|37)\"", dave.PlayBattle());
				dave.Do("click btnContinue");
				// Exactly one of the three counters reads 1 after the bot battle, whatever its
				// outcome.
				Assert.Matches("BattleStatsTextContainer\\s+Text \"(1/0/0|0/0/1|0/1/0)\"", dave.WaitFor("PersonalStatistics", "Dave"));

				erin.Register("Erin", "ElfRaceContainer/3", "MageClassButton");
				dave.Do("click NextBattleButton");
				erin.Do("click NextBattleButton");
				Assert.Contains("Erin", dave.WaitFor("BattleName", "Erin"));
				// Both players are stepped in turn inside one loop, since BattleStep only acts
				// when that player's ability bar shows and then waits 0.3 seconds; once a player's
				// reward is seen it is kept and that player is no longer stepped.
				string daveReward = null, erinReward = null;
				for(var deadline = DateTime.UtcNow.AddSeconds(300); (daveReward == null || erinReward == null) && DateTime.UtcNow < deadline;)
				{
					daveReward = daveReward ?? dave.BattleStep();
					erinReward = erinReward ?? erin.BattleStep();
				}
				Assert.True(daveReward != null && erinReward != null);
				// Exactly one of the two reward screens says Victory.
				Assert.NotEqual(daveReward.Contains("Victory"), erinReward.Contains("Victory"));

				erin.Do("click btnContinue");
				erin.WaitFor("PersonalStatistics", "Erin");
				erin.Do("click SliderBookmark", "wait 0.5", "click Inventory");
				erin.WaitFor("BattleFormation", "BattleFormationCard_9");
				// Card 8 of the formation is opened, its image clicked and Ok confirmed, after
				// which the card info's level image shows 2.
				erin.Do("click BattleFormationCard_8", "click CardInfo/EnabledContainer/Image", "click ButtonContainer/Ok");
				Assert.Contains("\"2\"", erin.WaitFor("CardInfo/EnabledContainer/LevelImage", "2"));
				Assert.Empty(dave.Errors);
				Assert.Empty(erin.Errors);
			}
		}
	}
}
