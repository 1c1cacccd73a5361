/*
 * Drives the game's Player process through its main menu with typed commands and checks what it
 * shows and prints. The first test seeds a data folder with an old-format settings entry and runs
 * the Player twice on that folder. It checks that the old entry is migrated away while a changed
 * setting survives the restart. The other tests check the links the settings buttons open and when
 * the review popup shows on the map.
 */
using System.IO;
using Xunit;

namespace Tests.Player
{
	/// <summary>
	/// Tests in the "Player" collection are run by xUnit one after another, never in parallel with
	/// each other.
	/// </summary>
	[Collection("Player")]
	public class MainMenuTests
	{
		[Fact]
		public void OldSettingsMigrateAndSettingsSurviveARestart()
		{
			var dataPath = Directory.CreateTempSubdirectory("player").FullName;
			// The seeded old entry reads back below as music off and sound on.
			File.WriteAllText(Path.Combine(dataPath, "PlayerPrefs.txt"), "s\tAppSettings.IsOn\tSound\n");
			using(var player = new PlayerProcess(dataPath))
			{
				player.WaitFor("Canvas/Version", "1.0.0");
				Assert.Contains("Music: off", player.Dump("MusicButton"));
				Assert.Contains("Sound: on", player.Dump("SoundButton"));
				player.Do("click btnOk", "click SettingsButton", "click SoundButton");
				Assert.Contains("[SecondWindowOpen]", player.Dump("Canvas/Panel").Split('\n')[0]);
				// Ends sends quit and is true only if the process exits within 20 seconds.
				Assert.True(player.Ends());
				Assert.Empty(player.Errors);
			}

			using(var player = new PlayerProcess(dataPath))
			{
				Assert.Contains("Music: off", player.WaitFor("MusicButton", "Music:"));
				Assert.Contains("Sound: off", player.Dump("SoundButton"));
				Assert.DoesNotContain("PopupWhatsNewCanvas", player.Dump());
				Assert.DoesNotContain("AppSettings.IsOn", File.ReadAllText(Path.Combine(dataPath, "PlayerPrefs.txt")));
				Assert.True(player.Ends("click ExitButton"));
			}
		}

		[Fact]
		public void SettingsButtonsOpenTheStoreCommunityAndOtherGamesPages()
		{
			using(var player = new PlayerProcess())
			{
				player.WaitFor("Canvas/Version", "1.0.0");
				player.Do("click btnOk", "click SettingsButton");
				// Do returns the printed lines as a list, so Contains here needs one line equal to
				// the whole text, not a substring.
				Assert.Contains("OpenURL market://details?id=ANDROID_PACKAGE_ID", player.Do("click VoteButton"));
				Assert.Contains("OpenURL https://community.example/cardgame", player.Do("click VKButton"));
				Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.DalsaNia.TowerDefence", player.Do("click OtherGamesButton"));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void TheReviewPopupShowsOnTheMapOnceItsDateHasPassed()
		{
			var dataPath = Directory.CreateTempSubdirectory("player").FullName;
			File.WriteAllText(Path.Combine(dataPath, "PlayerPrefs.txt"), "s\tTutorialsPassed\tGlobalMapNewUser\ns\tReview.DoNotAskBefore\t2020.01.01 00:00:00\n");
			using(var player = new PlayerProcess(dataPath))
			{
				player.NewGame();
				Assert.Contains("RateNow", player.Dump("PoupReviewCanvas(Clone)"));
				Assert.Contains("OpenURL market://details?id=ANDROID_PACKAGE_ID", player.Do("click RateNow"));
				Assert.DoesNotContain("EnabledContainer", player.Dump("PoupReviewCanvas(Clone)"));
				// A swipe with the popup hidden is no "Later".
				player.Do("click SliderBookmark");
				Assert.Contains("Review.DoNotAskBefore\t2020.01.01", File.ReadAllText(Path.Combine(dataPath, "PlayerPrefs.txt")));
				Assert.Empty(player.Errors);
			}
		}
	}
}
