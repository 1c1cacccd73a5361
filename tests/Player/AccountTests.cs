/*
 * Checks the account features of the player against a ServerFixture, using a PlayerProcess that
 * takes commands such as click and type and reports screen state through Dump and WaitFor. Post
 * calls a server service over HTTP with the e-mail and salted password headers. Register uses Post
 * to create an account with the password "secret", so a test can start from a known user. The
 * tests cover registering in the popup, switching to the test server and back, wrong and reminded
 * passwords, the name prompt on the first FBLoginDisabled sign-in, and backing up and restoring
 * cloud saves.
 */
using System;
using System.Linq;
using System.Net.Http;
using DalsaNia.CommonTypes;
using Tests.ClientServices;
using Xunit;

namespace Tests.Player
{
	[Collection("Player")]
	public class AccountTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public AccountTests(ServerFixture server)
		{
			_server = server;
		}

		/// <summary>
		/// Asks the server as the account with the password "secret" (without the client's Cpdr
		/// registrations, which tests running beside this one clear).
		/// </summary>
		private string Post(string service, string email, string body = "{}")
		{
			using(var http = new HttpClient())
			{
				// The service name is appended directly to the fixture URL.
				var request = new HttpRequestMessage(HttpMethod.Post, _server.Url + service) { Content = new StringContent(body) };
				request.Headers.Add("Email", email);
				// The header carries "secret" salted with this e-mail, the value Register stores,
				// so the same e-mail must be used for both.
				request.Headers.Add("Password", PasswordHelper.SaltAndCompute(email, "secret"));
				// Send is synchronous and the body is read with .Result; the response text is
				// returned whatever the status code.
				return http.Send(request).Content.ReadAsStringAsync().Result;
			}
		}

		/// <summary>
		/// A new account with the password "secret"; returns its e-mail.
		/// </summary>
		private string Register()
		{
			// A Guid in "N" format is 32 hex digits, which gives each test its own account.
			var email = Guid.NewGuid().ToString("N") + "@mail.example";
			// The JSON is built by concatenation, so the e-mail must contain no quotes; a
			// Guid-based one has none.
			Post("Users.Register", email, "{\"Email\": \"" + email + "\", \"NickName\": \"Kim\", \"Password\": \"" + PasswordHelper.SaltAndCompute(email, "secret") + "\"}");
			return email;
		}

		[Fact]
		public void TheAccountPopupRegisters()
		{
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				// Each test first waits for "not authorized", so the player has finished starting
				// before anything is clicked.
				player.WaitFor("CloudSavesLabel", "not authorized");
				player.Do("click CloudSavesLabel", "type InsertName/Text Ann", "type InsertEmail/Text " + Guid.NewGuid().ToString("N") + "@mail.example",
					"type InsertPassword/Text secret", "click OkButton");
				player.WaitFor("CloudSavesLabel", "synced");
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void TheTestServerSwitchShowsItsStateAndKeepsTheAccountOfEachServer()
		{
			var email = Register();
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				player.WaitFor("CloudSavesLabel", "not authorized");
				player.Do("click CloudSavesLabel");
				player.LogIn(email);
				player.WaitFor("CloudSavesLabel", "synced");
				// Turning the test server on must drop the log-in, and turning it off must bring
				// the first server's session back as "synced", so each server keeps its own
				// account.
				player.Do("click btnOk", "click SettingsButton", "click TestServerButton");
				Assert.Contains("Test server on", player.Dump("TestServerButton"));
				player.WaitFor("CloudSavesLabel", "not authorized");
				player.Do("click TestServerButton");
				Assert.Contains("Test server off", player.Dump("TestServerButton"));
				player.WaitFor("CloudSavesLabel", "synced");
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void AWrongPasswordIsRefusedAndTheRightOneLogsIn()
		{
			var email = Register();
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				player.WaitFor("CloudSavesLabel", "not authorized");
				player.Do("click CloudSavesLabel");
				player.LogIn(email, "wrong");
				// The refusal comes as a popup that must be dismissed with Ok before the next
				// log-in.
				player.WaitFor("PoupOkCancelCanvas(Clone)", "Wrong email or password");
				player.Do("click ButtonContainer/Ok");
				player.LogIn(email);
				player.WaitFor("CloudSavesLabel", "synced");
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void ARemindedPasswordIsMailedAndLogsIn()
		{
			var email = Register();
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				player.WaitFor("CloudSavesLabel", "not authorized");
				player.Do("click CloudSavesLabel", "click ForgetPasswordDisabled", "type InsertEmail/Text " + email, "click OkButton");
				player.WaitFor("PoupOkCancelCanvas(Clone)", "New password was sent to your email.");
				string mail = null;
				// Finds the server output line that starts with "Mail to" and this e-mail; the new
				// password is taken from it as the last space-separated word.
				Assert.True(Tests.MessageNetworking.LoopbackFixture.WaitUntil(() => (mail = _server.Output.LastOrDefault(l => l != null && l.StartsWith("Mail to " + email))) != null));
				player.Do("click ButtonContainer/Ok");
				player.LogIn(email, mail.Split(' ').Last());
				player.WaitFor("CloudSavesLabel", "synced");
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void AFacebookSignInAsksForANameOnlyTheFirstTime()
		{
			// Two runs with fresh processes: the first must ask for a name, and the second must go
			// straight to "synced".
			for(int run = 0; run < 2; run++)
			{
				using(var player = new PlayerProcess(servicesUrl: _server.Url))
				{
					player.WaitFor("CloudSavesLabel", "not authorized");
					player.Do("click CloudSavesLabel", "click FBLoginDisabled");
					if(run == 0)
					{
						player.WaitFor("Content", "InsertName");
						player.Do("type InsertName/Text Fay", "click OkButton");
					}
					player.WaitFor("CloudSavesLabel", "synced");
					Assert.Empty(player.Errors);
				}
			}
		}

		[Fact]
		public void SavesAreBackedUpAndRestoredOnAnotherInstallation()
		{
			var email = Guid.NewGuid().ToString("N") + "@mail.example";
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				player.WaitFor("CloudSavesLabel", "not authorized");
				player.Do("click CloudSavesLabel", "type InsertName/Text Sam", "type InsertEmail/Text " + email, "type InsertPassword/Text secret", "click OkButton");
				player.WaitFor("CloudSavesLabel", "synced");
				player.NewGame("Elf", "Healer", "Lira");
				// Succeeds once GetSaves lists an entry with an "Id", showing that the save
				// reached the server.
				Assert.True(Tests.MessageNetworking.LoopbackFixture.WaitUntil(() => Post("SinglePlayerSaves.GetSaves", email).Contains("\"Id\""), 30));
				Assert.Empty(player.Errors);
			}

			// No data path is passed, so this run does not reuse the first run's data and the save
			// can only come from the cloud.
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				player.WaitFor("CloudSavesLabel", "not authorized");
				player.Do("click btnOk", "click NewGameButton", "click LoadFromCloud");
				player.LogIn(email);
				player.WaitFor("PoupOkCancelCanvas(Clone)", "Yes");
				player.Do("click ButtonContainer/Ok");
				player.WaitFor("LoadElfGame", "Lira");
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void RestoringFromTheCloudAfterALogInSkipsThisDevicesOwnSaves()
		{
			var email = Register();
			string dataPath;
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				dataPath = player.DataPath;
				player.WaitFor("CloudSavesLabel", "not authorized");
				player.Do("click CloudSavesLabel");
				player.LogIn(email);
				player.WaitFor("CloudSavesLabel", "synced");
				player.NewGame("Elf", "Healer", "Lira");
				Assert.True(Tests.MessageNetworking.LoopbackFixture.WaitUntil(() => Post("SinglePlayerSaves.GetSaves", email).Contains("\"Id\""), 30));
				Assert.Empty(player.Errors);
			}

			// Reusing dataPath reopens the same installation, which is already "synced"; because
			// that device's own save is skipped, the restore finds nothing.
			using(var player = new PlayerProcess(dataPath, _server.Url))
			{
				player.WaitFor("CloudSavesLabel", "synced");
				player.Do("click btnOk", "click NewGameButton", "click LoadFromCloud");
				Assert.Contains("No cloud save was found.", player.WaitFor("PoupOkCancelCanvas(Clone)", "cloud"));
				Assert.Empty(player.Errors);
			}
		}
	}
}
