/*
 * Runs the Player through the single-player shop and the map's ad and invitation popups. The first
 * test buys with coins, meets a level-gated card and an unaffordable repeat, opens a chest and
 * sees a real-money purchase declined. The second, started with the shared server's address, takes
 * the ad reward, signs up from the invite button and tries an invalid invitation code.
 */
using System;
using Tests.ClientServices;
using Xunit;

namespace Tests.Player
{
	[Collection("Player")]
	public class ShopTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public ShopTests(ServerFixture server)
		{
			_server = server;
		}

		[Fact]
		public void ShopSellsForCoinsAndChestsAndTheStoreRefusesRealMoney()
		{
			using(var player = new PlayerProcess())
			{
				player.NewGame();
				player.Do("click SliderBookmark", "wait 0.5", "click Shop");
				// Items above the hero's level are marked disabled; the orc card needs hero level
				// 2.
				Assert.Contains("Disabled \"Hero level 2\"", player.WaitFor("sp_card_orc", "Hero level"));
				player.Do("click sp_card_ogre", "click Ok");
				// Buying the ogre card anyway fails with the level it needs and leaves the 500
				// coins untouched.
				Assert.Contains("Hero level 4 is needed.", player.WaitFor("PopupOkCancel", "Operation failed"));
				player.Do("click Ok");
				Assert.Contains("MoneyText \"500\"", player.Dump("UI_Hud"));

				player.Do("click sp_reset_hero");
				Assert.Contains("Buy it?", player.Dump("PopupOkCancel"));
				player.Do("click Ok");
				Assert.Contains("Purchase succeeded!", player.WaitFor("PopupOkCancel", "Purchase"));
				// The reset costs 300, taking 500 to 200, so clicking it again shows a
				// not-enough-coins popup at once.
				Assert.Contains("MoneyText \"200\"", player.Dump("UI_Hud"));
				player.Do("click Ok", "click sp_reset_hero");
				Assert.Contains("Not enough coins: you have 200.", player.Dump("PopupOkCancel"));

				// The chest is opened and its second choice taken; the reveal is given up to 30
				// seconds.
				player.Do("click Ok", "click sp_chest", "click ChestInfoPopUp/EnabledContainer/Background/ContinueButton", "click Choices/2");
				player.WaitFor("AfterPurchaseBlocker", "You got", 30);
				player.Do("click AfterPurchaseBlocker/EnabledContainer/Background/ContinueButton");
				Assert.DoesNotContain("Choices", player.Dump("ChestCanvas"));

				player.Do("click NonSelected/Real");
				var real = player.Dump("SPProducts/StoreContentReal");
				// The real-money tab lists the single-player coin pack but not the multiplayer
				// one.
				Assert.Contains("sp_coins_1000", real);
				Assert.DoesNotContain("mp_coins_1000", real);
				player.Do("click sp_coins_1000");
				// The store declines the payment, and Escape then leads back to the global map.
				Assert.Contains("Purchase sp_coins_1000 failed. PaymentDeclined", player.WaitFor("PopupOkCancel", "failed"));
				player.Do("click Ok", "key escape", "wait 2");
				Assert.Contains("GlobalMap", player.Do("scene"));
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void AdGivesCoinsAndTheInvitationPopupShowsTheCode()
		{
			using(var player = new PlayerProcess(servicesUrl: _server.Url))
			{
				player.NewGame();
				player.WaitFor("AdReward", "Button");
				player.Do("click AdReward/Button");
				Assert.Contains("Watch a short video to get 60 coins?", player.Dump("PopupOkCancel"));
				player.Do("click Ok");
				// 500 plus the 60 ad coins.
				player.WaitFor("Canvas/Hud", "MoneyText \"560\"");
				Assert.DoesNotContain("Button", player.Dump("AdReward"));

				player.Do("click Hud/Invite", "wait 0.5", "type InsertName/Text Bob", "type InsertEmail/Text bob" + Guid.NewGuid().ToString("N") + "@mail.example",
					"type InsertPassword/Text secret", "click OkButton");
				Assert.Matches("InvitationCode \"INV\\d+\"", player.WaitFor("InviteCanvas", "InvitationCode"));
				player.Do("click GetBonusButton");
				Assert.Contains("No invitation rewards yet.", player.Dump("PopupOkCancel"));
				// A made-up code is refused with an operation-failed popup.
				player.Do("click Ok", "type FriendInvitationCode NOCODE", "click RedeemCodeButton");
				Assert.Contains("cannot be redeemed", player.WaitFor("PopupOkCancel", "Operation failed"));
				player.Do("click Ok", "click Panel/Close");
				Assert.DoesNotContain("Panel", player.Dump("InviteCanvas"));
				Assert.Empty(player.Errors);
			}
		}
	}
}
