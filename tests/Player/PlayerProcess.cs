using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests.Player
{
	/// <summary>
	/// The game as a player runs it: `dotnet Player.dll` with its own data folder, driven by typed
	/// commands. Script errors the engine logs, and texts shown without a translation, are
	/// collected in Errors.
	/// </summary>
	public class PlayerProcess : IDisposable
	{
		private readonly Process _process;
		private readonly BlockingCollection<string> _output = new BlockingCollection<string>();
		public readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();
		public readonly string DataPath;

		public PlayerProcess(string dataPath = null, string servicesUrl = null)
		{
			DataPath = dataPath ?? Directory.CreateTempSubdirectory("player").FullName;
			var startInfo = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = AppContext.BaseDirectory
			};
			startInfo.Environment["CARDGAME_DATA_PATH"] = DataPath;
			startInfo.Environment["CARDGAME_SERVICES_URL"] = servicesUrl;
			_process = Process.Start(startInfo);
			_process.OutputDataReceived += (sender, args) =>
			{
				if(args.Data != null)
				{
					_output.Add(args.Data);
				}
			};
			_process.ErrorDataReceived += (sender, args) =>
			{
				if(args.Data != null && (args.Data.StartsWith("Exception:") || args.Data.StartsWith("Error:")))
				{
					Errors.Enqueue(args.Data);
				}
			};
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
		}

		/// <summary>
		/// Carries out the commands and returns what they printed.
		/// </summary>
		public List<string> Do(params string[] commands)
		{
			var end = Guid.NewGuid().ToString();
			foreach(var command in commands.Concat(new[] { "echo " + end }))
			{
				_process.StandardInput.WriteLine(command);
			}

			var lines = new List<string>();
			string line;
			while(_output.TryTake(out line, TimeSpan.FromSeconds(60)) && line != end)
			{
				lines.Add(line);
				if(line.Contains("Translation missing"))
				{
					Errors.Enqueue(line);
				}
			}
			Assert.True(line == end, "The Player did not answer: " + string.Join("\n", commands));
			return lines;
		}

		public string Dump(string path = "")
		{
			return string.Join("\n", Do("dump " + path));
		}

		/// <summary>
		/// Dumps the path until the screen shows the text, for up to the given seconds.
		/// </summary>
		public string WaitFor(string path, string text, double seconds = 20)
		{
			var deadline = DateTime.UtcNow.AddSeconds(seconds);
			string screen;
			while(!(screen = Dump(path)).Contains(text) && DateTime.UtcNow < deadline)
			{
				Do("wait 0.2");
			}
			Assert.True(screen.Contains(text), "Not on screen: " + text + "\n" + screen);
			return screen;
		}

		/// <summary>
		/// Starts a single-player game from the main menu and waits for the map.
		/// </summary>
		public void NewGame(string race = "Human", string cardClass = "Warrior", string name = "Arthur")
		{
			WaitFor("Canvas/Version", ".");
			Do("click btnOk", "click NewGameButton", "click " + race + "RaceButton", "click " + cardClass + "ClassButton", "type HeroNameInputField " + name, "click StartGameButton");
			WaitFor("Canvas/Hud", "MoneyText");
		}

		/// <summary>
		/// Clicks through the four steps of the tutorial on the screen.
		/// </summary>
		public void PassTutorial()
		{
			Do("click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker", "click TutorialBlocker");
		}

		/// <summary>
		/// Starts a new game and its battle of the quest on the map, past the tutorials.
		/// </summary>
		public void StartQuestBattle(string quest)
		{
			NewGame();
			PassTutorial();
			Do("click " + quest);
			WaitFor("World/CardAbilities", "Ability_1");
			PassTutorial();
		}

		/// <summary>
		/// From the start to the login popup of multiplayer.
		/// </summary>
		public void OpenMultiplayerLogin()
		{
			WaitFor("Canvas/Version", "1.0.0");
			Do("click btnOk", "click MultiplayerButton");
			WaitFor("ClientTGLoginCanvas(Clone)", "OkButton");
		}

		/// <summary>
		/// Registers a new account in multiplayer and enters its lobby with the hero of the race and class buttons;
		/// returns the account's e-mail. The password is "secret".
		/// </summary>
		public string Register(string name, string race = "HumanRaceContainer/1", string heroClass = "WarriorClassButton")
		{
			var email = name + Guid.NewGuid().ToString("N") + "@mail.example";
			OpenMultiplayerLogin();
			Do("type InsertName/Text " + name, "type InsertEmail/Text " + email, "type InsertPassword/Text secret", "click OkButton");
			WaitFor("RegisterCanvas", "NewGameRaceContainer");
			Do("click " + race, "click " + heroClass);
			WaitFor("HeroNameContainer", name);
			return email;
		}

		/// <summary>
		/// Logs in on the login popup that is open.
		/// </summary>
		public void LogIn(string email, string password = "secret")
		{
			Do("click LoginDisabled", "type InsertEmail/Text " + email, "type InsertPassword/Text " + password, "click OkButton");
		}

		/// <summary>
		/// One step of a battle: acts with the acting unit's first ability on the first card it may
		/// target (or ends the turn), and returns the reward popup once it shows, else null.
		/// </summary>
		public string BattleStep()
		{
			var winLose = Dump("Canvas/WinLose");
			if(winLose.Contains("WinLoseText"))
			{
				return winLose;
			}
			if(Dump("World/CardAbilities").Contains("Ability_1"))
			{
				Do("click Ability_1");
				// A card that may not be targeted shows the CardEnabled overlay.
				var target = Regex.Matches(Dump("World/CardContainer"), @"^  (Card_\d+)((\n    .*)*)", RegexOptions.Multiline)
					.FirstOrDefault(card => !card.Groups[2].Value.Contains("CardEnabled") && !card.Groups[2].Value.Contains("CardDeadText"));
				Do(target != null ? "click " + target.Groups[1].Value : "click World/CardContainer/EndTurn");
			}
			Do("wait 0.3");
			return null;
		}

		public string PlayBattle()
		{
			var deadline = DateTime.UtcNow.AddSeconds(300);
			string reward = null;
			while(reward == null && DateTime.UtcNow < deadline)
			{
				reward = BattleStep();
			}
			Assert.True(reward != null, "The battle did not end.\n" + Dump());
			return reward;
		}

		/// <summary>
		/// Gives the command and tells whether the Player ends on it.
		/// </summary>
		public bool Ends(string command = "quit")
		{
			_process.StandardInput.WriteLine(command);
			return _process.WaitForExit(20000);
		}

		public void Dispose()
		{
			if(!_process.HasExited)
			{
				_process.Kill();
			}
		}
	}
}
