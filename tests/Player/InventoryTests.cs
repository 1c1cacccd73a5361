/*
 * Tests the inventory through PlayerProcess. StartIn begins a new game, opens a scene through the
 * slider drawer and waits for a path to show a text; CardCollectionTests uses it as well. The
 * tests cover the formation and the rule that it is not saved without the hero, card training and
 * evolution, hero attribute points, merging, selling cards, and selling spells.
 */
using Xunit;

namespace Tests.Player
{
	[Collection("Player")]
	public class InventoryTests
	{
		/// <summary>
		/// A new human warrior game (Militia at 8 and 10, the hero Arthur at 9), then the scene through the drawer.
		/// </summary>
		internal static PlayerProcess StartIn(string scene, string path, string text)
		{
			var player = new PlayerProcess();
			player.NewGame();
			// The half-second wait lets the drawer open before the scene button is clicked.
			player.Do("click SliderBookmark", "wait 0.5", "click " + scene);
			// The player is returned still running, so each caller wraps it in using to dispose
			// it.
			player.WaitFor(path, text);
			return player;
		}

		[Fact]
		public void CardListHeroAndFormationSavedOnlyWithTheHero()
		{
			using(var player = StartIn("Inventory", "CardInfo", "Militia"))
			{
				var formation = player.Dump("BattleFormation");
				// Slot 9 shows an image, the hero, and slot 11 shows none.
				Assert.Contains("BattleFormationCard_9\n    Image", formation);
				Assert.Contains("BattleFormationCard_11\n", formation);
				player.Do("click BattleFormationCard_9");
				Assert.Contains("TitleImage \"Arthur\"", player.Dump("CardInfo"));

				// Double clicks move the hero at 9 and the Militia at 10 out of the formation into
				// the card list, which then shows entries 2 and 3.
				player.Do("doubleclick BattleFormationCard_9", "doubleclick BattleFormationCard_10");
				var list = player.Dump("InventoryContainer/UserCardsListCotroller");
				Assert.Contains("\n    2\n", list);
				Assert.Contains("\n    3\n", list);
				player.Do("click SliderBookmark", "wait 0.5", "click GlobalMap", "wait 0.3");
				// Leaving for the map without the hero is refused; after Cancel, a double click on
				// entry 2 puts the hero back in slot 9.
				Assert.Contains("The formation has no hero", player.Dump("PopupOkCancel"));
				player.Do("click ButtonContainer/Cancel", "doubleclick UserCards/2");
				Assert.Contains("BattleFormationCard_9\n    Image", player.Dump("BattleFormation"));

				// After a trip to the map the inventory shows the saved formation: the hero is
				// back at 9, slot 10 is still empty, and only entry 3 is in the list.
				player.Do("click SliderBookmark", "wait 0.5", "click GlobalMap");
				player.WaitFor("SliderBookmark", "SliderBookmark");
				player.Do("click SliderBookmark", "wait 0.5", "click Inventory");
				player.WaitFor("CardInfo", "Militia");
				formation = player.Dump("BattleFormation");
				Assert.Contains("BattleFormationCard_9\n    Image", formation);
				Assert.Contains("BattleFormationCard_10\n  BattleFormationCard_11", formation);
				list = player.Dump("InventoryContainer/UserCardsListCotroller");
				Assert.DoesNotContain("\n    2\n", list);
				Assert.Contains("\n    3\n", list);
				Assert.True(player.Ends());
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void UpgradeEvolveAndHeroPoints()
		{
			using(var player = StartIn("Inventory", "CardInfo", "Militia"))
			{
				player.Do("click CardInfo/EnabledContainer/Image", "wait 0.2");
				// Two rounds of training at 50 coins each take the Militia to level 3, where the
				// next click opens the evolution choice instead.
				Assert.Contains("Train this card for 50 coins?", player.Dump("PopupOkCancel"));
				player.Do("click ButtonContainer/Ok", "wait 0.5", "click CardInfo/EnabledContainer/Image", "wait 0.2", "click ButtonContainer/Ok", "wait 0.5");
				Assert.Contains("LevelImage \"3\"", player.Dump("CardInfo"));
				player.Do("click CardInfo/EnabledContainer/Image", "wait 0.2");
				var popup = player.Dump("PopupChooseEvolutionCanvas");
				Assert.Contains("\"Knight\"", popup);
				Assert.Contains("\"Archer\"", popup);
				// ImageLeft picks Knight, so the card's title becomes Knight.
				player.Do("click ImageLeft", "wait 0.2");
				Assert.Contains("TitleImage \"Knight\"", player.Dump("CardInfo"));

				// Two stamina points and one luck point spend every point, leaving 0 and disabling
				// StaminaPlus; moving one stamina point to agility and accepting gives 4 in each.
				player.Do("click BattleFormationCard_9", "click StaminaPlus", "click StaminaPlus", "click LuckPlus");
				var buttons = player.Dump("LevelUpAttributesButtons");
				Assert.Contains("StaminaPlus [disabled]", buttons);
				Assert.Contains("StaminaMinus\n", buttons);
				Assert.Contains("PointsImage \"0\"", player.Dump("CardInfo"));
				player.Do("click StaminaMinus", "click AgilityPlus", "click AcceptPoints");
				var hero = player.Dump("CardInfo");
				Assert.Contains("AgilityImageText \"4\"", hero);
				Assert.Contains("StaminaImageText \"4\"", hero);
				// Once the points are accepted, the points counter is no longer shown.
				Assert.DoesNotContain("PointsImage", hero);
				player.Do("click StaminaImage", "wait 0.2");
				Assert.Contains("Health +10 per point", player.Dump("PopupOkCancel"));
				Assert.True(player.Ends());
				Assert.Empty(player.Errors);
			}
		}

		[Fact]
		public void MergeSellAndSpells()
		{
			using(var player = StartIn("Inventory", "CardInfo", "Militia"))
			{
				// Merging entries 1 and 3 costs 100 and gives a card with the Second Chance perk
				// and attack 24.
				player.Do("click ArmoryTabs/NonSelected", "doubleclick MergeContainer/UserCardsListCotroller/UserCards/1",
					"doubleclick MergeContainer/UserCardsListCotroller/UserCards/3");
				Assert.Contains("Text \"100\"", player.WaitFor("ResultPriceLabel", "100"));
				Assert.Contains("PerkIcon", player.Dump("Slots"));
				player.Do("click Slots/Merge");
				var merged = player.WaitFor("PopupNewCardCanvas", "PerkDescription");
				Assert.Contains("Second Chance", merged);
				Assert.Contains("AttackText \"24\"", merged);
				player.Do("click PopupNewCard/EnabledContainer/Back/ButtonContainer/Ok", "click InventoryTabs/NonSelected");
				// The merged card sits in slot 8, and slot 10 is left empty.
				Assert.Contains("BattleFormationCard_10\n  BattleFormationCard_11", player.Dump("BattleFormation"));
				Assert.Contains("AttackText \"24\"", player.Dump("BattleFormationCard_8"));
				Assert.Contains("AttackImageText \"24\"", player.Dump("CardInfo"));

				player.Do("click BattleFormationCard_8", "click CardInfo/EnabledContainer/SellCard", "wait 0.2");
				Assert.Contains("Sell it?", player.Dump("PopupOkCancel"));
				player.Do("click ButtonContainer/Ok", "wait 0.2");
				// After the sale slot 8 is empty and no card is selected.
				Assert.Contains("BattleFormationCard_8\n  BattleFormationCard_9", player.Dump("BattleFormation"));
				Assert.DoesNotContain("EnabledContainer", player.Dump("CardInfo"));

				player.Do("click SpellTabs/NonSelected");
				var spells = player.Dump("SpellCanvas");
				// Two Double Slash spells: selling one leaves 1, and selling the other removes the
				// count.
				Assert.Contains("CountText \"2\"", spells);
				Assert.Contains("TitleImage \"Double Slash\"", spells);
				player.Do("click SpellInfo/EnabledContainer/SellCard", "click ButtonContainer/Ok");
				Assert.Contains("CountText \"1\"", player.WaitFor("Spells", "CountText \"1\""));
				player.Do("click SpellInfo/EnabledContainer/SellCard", "click ButtonContainer/Ok", "wait 0.5");
				Assert.DoesNotContain("CountText", player.Dump("SpellCanvas"));
				Assert.True(player.Ends());
				Assert.Empty(player.Errors);
			}
		}
	}
}
