/*
 * Runs end-to-end account scenarios against the TGServer process that ServerFixture starts:
 * log-in, password reminder, Facebook linking, invitation codes, cloud saves, purchases and user
 * lookup. Each test registers fresh users with unique emails, so all the tests can share one
 * server process. Mail the server would send is read from the server's captured console output.
 */
using System;
using System.Linq;
using DalsaNia.BasicClientServices;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies.Exceptions;
using Tests.MessageNetworking;
using Xunit;

namespace Tests.ClientServices
{
	[Collection("MessageNetworking")]
	public class AccountTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public AccountTests(ServerFixture server)
		{
			_server = server;
		}

		[Fact]
		public void RegisterLogInRemindPasswordAndRestore()
		{
			var registered = _server.Register("Ann");
			var resolver = _server.CreateResolver();

			// Register in ServerFixture always uses the password "secret".
			var client = ClientTG.LogIn(resolver, registered.Email, "secret");
			Assert.Equal(registered.Id, client.Id);
			Assert.Equal("Ann", client.NickName);
			Assert.Throws<NotAuthorizedException>(() => ClientTG.LogIn(resolver, registered.Email, "wrong"));

			// A serialized session restores to the same user and stays valid until the password
			// changes.
			var restored = ClientTG.Deserialize(resolver, client.Serialize());
			Assert.Equal(client.Id, restored.Id);
			Assert.True(restored.ValidateLogIn());

			// The server prints the reminder as a "Mail to <email> ..." line whose last word is
			// the new password. After that, the older session no longer validates, and the mailed
			// password logs in.
			ClientTG.RemindPassword(resolver, registered.Email);
			string mail = null;
			// The matched line is assigned inside the condition so that it is still available
			// after the wait succeeds.
			Assert.True(LoopbackFixture.WaitUntil(() => (mail = _server.Output.LastOrDefault(l => l != null && l.StartsWith("Mail to " + registered.Email))) != null));
			Assert.False(restored.ValidateLogIn());
			Assert.Equal(client.Id, ClientTG.LogIn(resolver, registered.Email, mail.Split(' ').Last()).Id);
		}

		[Fact]
		public void FacebookSignInFindsLinkedAccountsOnly()
		{
			var resolver = _server.CreateResolver();
			// A fresh token each run keeps earlier runs from having linked it. Unlinked, the call
			// returns only an email, and registering with that email links the token.
			var token = "fb-" + Guid.NewGuid().ToString("N");

			var unlinked = ClientTG.RegisterOrLoginWithFacebook(resolver, token);
			Assert.Null(unlinked.ClientTG);
			var registered = ClientTG.Register(resolver, "Fay", unlinked.Email, PasswordHelper.GeneratePassword(), false);

			var linked = ClientTG.RegisterOrLoginWithFacebook(resolver, token);
			Assert.Equal(registered.Id, linked.ClientTG.Id);
		}

		[Fact]
		public void InvitationCodeRewardsTheInviterOnce()
		{
			var inviter = _server.Register("Ivy");
			var invited = _server.Register("Ian");
			var code = inviter.GetInvitationInfo().Code;

			// A user cannot redeem their own code. The invited user can redeem it once, which
			// records the inviter on the invited user and not the other way round.
			Assert.Throws<JsonPostException>(() => inviter.RedeemInvitationCode(code));
			invited.RedeemInvitationCode(code);
			Assert.Equal(inviter.Id, invited.GetInvitationInfo().InvitedBy);
			Assert.Null(inviter.GetInvitationInfo().InvitedBy);
			Assert.Throws<JsonPostException>(() => invited.RedeemInvitationCode(code));

			// The reward is counted once and can be consumed once. A second consume throws.
			Assert.Equal(1, inviter.GetPendingRewardForInvitedUsersCount());
			inviter.ConsumeRewardForInvitation();
			Assert.Equal(0, inviter.GetPendingRewardForInvitedUsersCount());
			Assert.Throws<JsonPostException>(() => inviter.ConsumeRewardForInvitation());
		}

		[Fact]
		public void CloudSavesComeBackAsSaved()
		{
			var client = _server.Register("Sam");
			// The byte 250 checks that values above 127 survive the round trip.
			var data = new byte[] { 1, 2, 3, 250 };

			var id = client.SaveToCloud(data);
			var save = client.GetSaves().Single();
			Assert.Equal(id, save.Id);
			Assert.Equal(client.InstallationId, save.InstallationId);
			Assert.Equal(data, client.GetSaveData(id));
			// Saves belong to one user, so another user sees none.
			Assert.Empty(_server.Register("Other").GetSaves());
		}

		[Fact]
		public void PurchaseRegistrationIsRefused()
		{
			// The server refuses purchase registration and reports it as PurchaseFailedException.
			Assert.Throws<PurchaseFailedException>(() => _server.Register("Pat").RegisterPurchase("{\"Store\":\"StandIn\"}"));
		}

		[Fact]
		public void UsersAreFoundByIds()
		{
			var first = _server.Register("Una");
			var second = _server.Register("Ugo");

			// The unknown id -5 is left out of the result, and the others come back in the order
			// asked.
			var users = first.GetUsersByIds(new[] { first.Id, second.Id, -5 }).ToList();

			Assert.Equal(new[] { "Una", "Ugo" }, users.Select(u => u.Name));
		}
	}
}
