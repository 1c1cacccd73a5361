/*
 * Plays quest battles through PlayerProcess: a whole main quest with its tutorials, ability
 * tooltip and reward, the share buttons after a win, and the confirmation shown when a battle is
 * left through the map.
 */
using Xunit;

namespace Tests.Player
{
	[Collection("Player")]
	public class BattleTests
	{
		[Fact]
		public void QuestBattleIsPlayedToItsRewardAndBack()
		{
			using(var player = new PlayerProcess())
			{
				player.NewGame();
				player.PassTutorial();
				// Before the battle the first main quest offers Easy and the second quest is not
				// on the map; winning must reveal it.
				Assert.Contains("Easy", player.Dump("GlobalMap.MainQuest1"));
				Assert.DoesNotContain("MainQuest2", player.Dump("Canvas/Map"));

				player.Do("click GlobalMap.MainQuest1/Easy");
				player.WaitFor("World/CardAbilities", "Ability_1");
				player.PassTutorial();
				// A long press opens the tooltip, and a click on the background closes it again.
				player.Do("longpress Ability_1");
				Assert.Contains("EnabledContainer", player.Dump("Canvas/AbilityTooltip"));
				player.Do("click World/BackGround");
				Assert.DoesNotContain("EnabledContainer", player.Dump("Canvas/AbilityTooltip"));

				player.Do("click World/CardContainer/EndTurn");
				player.WaitFor("World/CardContainer/Card_9", "CardSelection");

				var reward = player.PlayBattle();
				Assert.Contains("Victory", reward);
				player.Do("click btnContinue");
				var map = player.WaitFor("Canvas/Map", "MainQuest2");
				// The won quest shows a star, and the money text no longer reads 500.
				Assert.Contains("Easy *", map);
				Assert.DoesNotContain("\"500\"", player.Dump("Canvas/Hud/MoneyText"));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void SharingAWinPrintsItsPostAndTweet()
		{
			using(var player = new PlayerProcess())
			{
				player.StartQuestBattle("GlobalMap.MainQuest1/Easy");
				Assert.Contains("Victory", player.PlayBattle());
				// The share buttons are checked through the lines Do returns for each click, which
				// record the share call and the URL opened.
				Assert.Contains("FeedShare https://play.google.com/store/apps/details?id=com.example.app Just beat level in \"Azedeem: End of Era!\" and received",
					string.Join("\n", player.Do("click WinLose/EnabledContainer/Panel/FBShare")));
				Assert.Contains("OpenURL http://twitter.com/intent/tweet?text=Just+beat+level+in",
					string.Join("\n", player.Do("click WinLose/EnabledContainer/Panel/TwitterShare")));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void LeavingABattleEarlyAsksFirst()
		{
			using(var player = new PlayerProcess())
			{
				player.StartQuestBattle("GlobalMap.SideQuest1");

				player.Do("click SliderBookmark", "click VerticalSwipePanel/SwipePanel/GlobalMap");
				player.WaitFor("PoupOkCancelCanvas(Clone)", "Yes");
				// Cancel keeps the battle, so after half a second the scene is still Battle; the
				// second attempt confirms with Ok and reaches the map HUD.
				player.Do("click ButtonContainer/Cancel", "wait 0.5");
				Assert.Equal("Battle", player.Do("scene")[0]);

				player.Do("click SliderBookmark", "click VerticalSwipePanel/SwipePanel/GlobalMap", "click ButtonContainer/Ok");
				player.WaitFor("Canvas/Hud", "MoneyText");
				Assert.Empty(player.Errors);
			}
		}
	}
}
