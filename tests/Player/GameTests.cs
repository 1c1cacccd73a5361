/*
 * Covers starting and resuming single-player games through PlayerProcess: the new-game form, the
 * tutorial steps, the prompt before a new game replaces a saved one, Continue across two runs that
 * share a data path, and the help popup. The help popup must show the same rows when shown twice
 * and different content in the shop.
 */
using Xunit;

namespace Tests.Player
{
	[Collection("Player")]
	public class GameTests
	{
		[Fact]
		public void ANewGameNeedsANameAndStartsOnTheMap()
		{
			using(var player = new PlayerProcess())
			{
				player.WaitFor("Canvas/Version", "1.0.0");
				player.Do("click btnOk", "click NewGameButton", "click OrcRaceButton", "click MageClassButton");
				// Start stays disabled until a hero name is typed.
				Assert.Contains("[disabled]", player.Dump("StartGameButton"));
				player.Do("type HeroNameInputField Grom", "click StartGameButton");
				Assert.Contains("MoneyText \"500\"", player.WaitFor("Canvas/Hud", "MoneyText"));
				Assert.Contains("GlobalMap.MainQuest1", player.Dump("Canvas/Map"));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void TheTutorialShowsItsStepsOnce()
		{
			using(var player = new PlayerProcess())
			{
				player.NewGame("Orc", "Mage", "Grom");
				Assert.Contains("Welcome", player.Dump("TutorialCanvas(Clone)"));
				// Three clicks on the blocker leave the tutorial text up, and the fourth removes
				// it.
				player.Do("click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker");
				Assert.Contains("TextContainer", player.Dump("TutorialCanvas(Clone)"));
				player.Do("click TutorialBlocker");
				Assert.DoesNotContain("TextContainer", player.Dump("TutorialCanvas(Clone)"));

				// Escape returns to the load screen; reloading the game must not show the tutorial
				// again.
				player.Do("key escape");
				player.WaitFor("LoadOrcGame", "Grom");
				player.Do("click ContinueButton", "click LoadOrcGame");
				player.WaitFor("Canvas/Hud", "MoneyText");
				Assert.DoesNotContain("TextContainer", player.Dump("TutorialCanvas(Clone)"));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void ANewGameOverASavedOneAsksFirst()
		{
			using(var player = new PlayerProcess())
			{
				player.NewGame("Orc", "Mage", "Grom");
				player.Do("key escape");
				player.WaitFor("LoadOrcGame", "Grom");
				// With a saved game, picking a race asks first: Cancel keeps the class window
				// shut, and Ok opens it.
				player.Do("click NewGameButton", "click OrcRaceButton", "click ButtonContainer/Cancel");
				// Only the first line of the dump, the panel's own entry, is checked, so the same
				// word deeper in the tree does not count.
				Assert.DoesNotContain("ClassWindowOpen", player.Dump("Canvas/Panel").Split('\n')[0]);
				player.Do("click OrcRaceButton", "click ButtonContainer/Ok");
				Assert.Contains("ClassWindowOpen", player.Dump("Canvas/Panel").Split('\n')[0]);
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void ContinueLoadsTheSavedGameAndEscapeGoesBackUntilTheGameEnds()
		{
			string dataPath;
			using(var player = new PlayerProcess())
			{
				dataPath = player.DataPath;
				player.NewGame("Orc", "Mage", "Grom");
				Assert.True(player.Ends());
			}

			// Passing the first run's DataPath reopens the same installation, so its saved hero is
			// listed and Continue is enabled.
			using(var player = new PlayerProcess(dataPath))
			{
				Assert.Contains("\"Grom\"", player.WaitFor("LoadOrcGame", "Grom"));
				Assert.DoesNotContain("[disabled]", player.Dump("ContinueButton"));
				player.Do("click ContinueButton", "click LoadOrcGame");
				player.WaitFor("Canvas/Hud", "MoneyText");
				player.Do("key escape");
				player.WaitFor("LoadOrcGame", "Grom");
				// Escape from the load screen must end the process.
				Assert.True(player.Ends("key escape"));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void HelpShowsTheRowsItsSceneFillsAgainOnASecondShow()
		{
			using(var player = new PlayerProcess())
			{
				player.NewGame();
				player.PassTutorial();
				player.Do("click SliderBookmark", "click VerticalSwipePanel/SwipePanel/Menu", "click PopUpMenu/Menu/Help", "click HelpButton");
				var help = player.Dump("SwipePanel/PopupHelp");
				Assert.Contains("Global Map", help);
				Assert.Contains("CustomIconText \"Main quest marker on map.\"", help);
				Assert.Contains("Custom2IconText \"Side quest marker on map.\"", help);
				// No row may have an IconText name followed directly by a newline, that is, a row
				// left without text.
				Assert.DoesNotMatch("IconText\n", help);
				player.Do("click PopupHelp/EnabledContainer/Blocker", "click HelpButton");
				// The second show must give an identical dump, with no rows added or lost.
				Assert.Equal(help, player.Dump("SwipePanel/PopupHelp"));

				player.Do("click PopupHelp/EnabledContainer/Blocker", "click SliderBookmark", "wait 0.5", "click Shop");
				player.WaitFor("SPProducts", "sp_reset_hero");
				player.Do("click SliderBookmark", "click VerticalSwipePanel/SwipePanel/Menu", "click PopUpMenu/Menu/Help", "click HelpButton");
				help = player.Dump("SwipePanel/PopupHelp");
				Assert.Contains("This is Shop.", help);
				// The shop's help has no icon rows, and no IconContainer is left anywhere in the
				// scene.
				Assert.DoesNotContain("IconContainer", help);
				Assert.DoesNotContain("IconContainer", player.Dump());
				Assert.Empty(player.Errors);
			}
		}
	}
}
