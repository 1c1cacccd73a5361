using System.IO;
using Xunit;

namespace Tests.Player
{
	[Collection("Player")]
	public class MainMenuTests
	{
		[Fact]
		public void OldSettingsMigrateAndSettingsSurviveARestart()
		{
			var dataPath = Directory.CreateTempSubdirectory("player").FullName;
			File.WriteAllText(Path.Combine(dataPath, "PlayerPrefs.txt"), "s\tAppSettings.IsOn\tSound\n");
			using(var player = new PlayerProcess(dataPath))
			{
				player.WaitFor("Canvas/Version", "1.0.0");
				Assert.Contains("Music: off", player.Dump("MusicButton"));
				Assert.Contains("Sound: on", player.Dump("SoundButton"));
				player.Do("click btnOk", "click SettingsButton", "click SoundButton");
				Assert.Contains("[SecondWindowOpen]", player.Dump("Canvas/Panel").Split('\n')[0]);
				Assert.Contains("OpenURL https://community.example/cardgame", player.Do("click VKButton"));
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
	}
}
