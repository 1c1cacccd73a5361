using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Player
{
	[Collection("Player")]
	public class MainMenuTests
	{
		[Fact]
		public void SettingsSurviveARestartAndExitQuits()
		{
			string dataPath;
			using(var player = new PlayerProcess())
			{
				dataPath = player.DataPath;
				player.WaitFor("Canvas/Version", "1.0.0");
				player.Do("click btnOk", "click SettingsButton", "click MusicButton", "click SoundButton");
				Assert.Contains("[SecondWindowOpen]", player.Dump("Canvas/Panel").Split('\n')[0]);
				Assert.Contains("Music: off", player.Dump("MusicButton"));
				Assert.Contains("OpenURL https://community.example/cardgame", player.Do("click VKButton"));
				Assert.True(player.Ends());
				Assert.Empty(player.Errors);
			}

			using(var player = new PlayerProcess(dataPath))
			{
				Assert.Contains("Music: off", player.WaitFor("MusicButton", "Music:"));
				Assert.Contains("Sound: off", player.Dump("SoundButton"));
				Assert.DoesNotContain("PopupWhatsNewCanvas", player.Dump());
				Assert.True(player.Ends("click ExitButton"));
			}
		}
	}
}
