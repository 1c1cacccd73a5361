using System;
using Xunit;

namespace Tests.Player
{
	[Collection("Player")]
	public class BattleTests
	{
		/// <summary>
		/// Plays the player's units with their first ability on the first enemy card until the
		/// reward popup shows, and returns it.
		/// </summary>
		private static string PlayToTheEnd(PlayerProcess player)
		{
			var deadline = DateTime.UtcNow.AddSeconds(120);
			while(DateTime.UtcNow < deadline)
			{
				var winLose = player.Dump("Canvas/WinLose");
				if(winLose.Contains("WinLoseText"))
				{
					return winLose;
				}
				if(player.Dump("World/CardAbilities").Contains("Ability_1"))
				{
					player.Do("click Ability_1", "click Card_1");
				}
				player.Do("wait 0.3");
			}
			throw new TimeoutException("The battle did not end.\n" + player.Dump());
		}

		[Fact]
		public void QuestBattleIsPlayedToItsRewardAndBack()
		{
			using(var player = new PlayerProcess())
			{
				player.NewGame();
				player.Do("click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker");
				Assert.Contains("Easy", player.Dump("GlobalMap.MainQuest1"));
				Assert.DoesNotContain("MainQuest2", player.Dump("Canvas/Map"));

				player.Do("click GlobalMap.MainQuest1/Easy");
				player.WaitFor("World/CardAbilities", "Ability_1");
				player.Do("click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker");
				player.Do("longpress Ability_1");
				Assert.Contains("EnabledContainer", player.Dump("Canvas/AbilityTooltip"));
				player.Do("click World/BackGround");
				Assert.DoesNotContain("EnabledContainer", player.Dump("Canvas/AbilityTooltip"));

				var reward = PlayToTheEnd(player);
				Assert.Contains("Victory", reward);
				player.Do("click btnContinue");
				var map = player.WaitFor("Canvas/Map", "MainQuest2");
				Assert.Contains("Easy *", map);
				Assert.DoesNotContain("\"500\"", player.Dump("Canvas/Hud/MoneyText"));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void LeavingABattleEarlyAsksFirst()
		{
			using(var player = new PlayerProcess())
			{
				player.NewGame();
				player.Do("click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker");
				player.Do("click GlobalMap.SideQuest1");
				player.WaitFor("World/CardAbilities", "Ability_1");
				player.Do("click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker");

				player.Do("click SliderBookmark", "click VerticalSwipePanel/SwipePanel/GlobalMap");
				player.WaitFor("PoupOkCancelCanvas(Clone)", "Yes");
				player.Do("click ButtonContainer/Cancel", "wait 0.5");
				Assert.Equal("Battle", player.Do("scene")[0]);

				player.Do("click SliderBookmark", "click VerticalSwipePanel/SwipePanel/GlobalMap", "click ButtonContainer/Ok");
				player.WaitFor("Canvas/Hud", "MoneyText");
				Assert.Empty(player.Errors);
			}
		}
	}
}
