/*
 * Walks through the card collection screen: it selects a creature, checks its card info, opens and
 * closes its detail and ability popups, then switches to magic and checks a spell's damage and
 * description.
 */
using Xunit;

namespace Tests.Player
{
	[Collection("Player")]
	public class CardCollectionTests
	{
		[Fact]
		public void CreaturesAndMagicWithDetails()
		{
			using(var player = InventoryTests.StartIn("CardCollection", "CardInfo", "Human Warlord"))
			{
				Assert.Contains("Warrior\n        11\n", player.Dump("CardListCanvas"));
				player.Do("click CardUnitList/Warrior/102");
				var info = player.Dump("CardInfo");
				Assert.Contains("Text \"Knight\"", info);
				Assert.Contains("DefenceImageText\n        Text \"18\"", info);
				player.Do("click CardInfo/EnabledContainer/Image");
				Assert.Contains("A sturdy fighter", player.Dump("PopupCardDetailsCanvas"));
				player.Do("click PopupCardDetailsCanvas/EnabledContainer/Blocker", "click AbilitiesUnitCard");
				// Opening the ability details must also close the card details popup.
				Assert.DoesNotContain("EnabledContainer", player.Dump("PopupCardDetailsCanvas"));
				Assert.Contains("Shield Up: Raises own defence", player.Dump("AbilityDetailsCanvas"));
				player.Do("click AbilityDetailsCanvas/EnabledContainer");
				Assert.DoesNotContain("EnabledContainer", player.Dump("AbilityDetailsCanvas"));

				player.Do("click NonSelected/Magic");
				Assert.Contains("Text \"Double Slash\"", player.Dump("CardInfo"));
				// Dump with no path covers the whole scene, so the unit list must be gone from it
				// entirely after switching to Magic.
				Assert.DoesNotContain("CardUnitListScrollContainer", player.Dump());
				player.Do("click CardSpellList/146", "click CardInfo/EnabledContainer/Image");
				// The spell's damage is shown as a percentage, 250% for card 146.
				Assert.Contains("DamageImageText\n        Text \"250%\"", player.Dump("CardInfo"));
				Assert.Contains("Spell: burns an enemy.", player.Dump("PopupCardDetailsCanvas"));
				Assert.True(player.Ends());
				Assert.Empty(player.Errors);
			}
		}
	}
}
