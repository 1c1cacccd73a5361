/*
 * Attaches the inventory scene's scripts: a help drawer with twelve rows, the card list and battle
 * formation, the card info panel with its attribute and sell buttons, the evolution popup, the
 * merge canvas and the spell tab. CardList sets up a user-card list. Its sample gets a card
 * widget, the list object is passed to EngineHost.Seal, and then the list controller is added.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Scenes.Inventory;
using UnityEngine;

namespace Player
{
	internal static partial class Scenes
	{
		private static void Inventory()
		{
			Drawer(12);
			At("Inventory").AddComponent<InventoryController>();
			At("Canvas/Tabs").AddComponent<TabController>();

			const string inventory = "Canvas/Container/InventoryContainer/";
			CardList(inventory + "UserCardsListCotroller");
			// Formation cards 8 to 14 start with their selection and image hidden.
			for(int i = 8; i <= 14; i++)
			{
				At(inventory + "BattleFormation/BattleFormationCard_" + i + "/Selection").SetActive(false);
				At(inventory + "BattleFormation/BattleFormationCard_" + i + "/Image").SetActive(false);
			}
			At(inventory + "BattleFormation").AddComponent<BattleFormationController>();

			var info = At(inventory + "CardInfo").AddComponent<CardInfoController>();
			const string panel = inventory + "CardInfo/EnabledContainer/";
			Button(panel + "SellCard", go => info.Sell_Click());
			foreach(var name in new[] { "StrengthOrIntellect", "Agility", "Stamina", "Luck" })
			{
				// Plus and minus of all four attributes share one handler, which receives the
				// clicked object and can tell the eight buttons apart only by it.
				Button(panel + "LevelUpAttributesButtons/" + name + "Plus", info.LevelUpAttributes_Click);
				Button(panel + "LevelUpAttributesButtons/" + name + "Minus", info.LevelUpAttributes_Click);
			}
			Button(panel + "CancelPoints", go => info.CancelPoints_Click());
			Button(panel + "AcceptPoints", go => info.AcceptPoints_Click());
			Button(panel + "AttributesHero/StrengthImage", go => info.HeroStregth_Click());
			Button(panel + "AttributesHero/IntellectImage", go => info.HeroIntellect_Click());
			Button(panel + "AttributesHero/AgilityImage", go => info.HeroAgility_Click());
			Button(panel + "AttributesHero/StaminaImage", go => info.HeroStamina_Click());
			Button(panel + "AttributesHero/LuckImage", go => info.HeroLuck_Click());

			var evolution = At("PopupChooseEvolutionCanvas").AddComponent<PopupChooseEvolutionController>();
			Button("PopupChooseEvolutionCanvas/EnabledContainer/Back/ImageLeft", go => evolution.EvolveLeft_Click());
			Button("PopupChooseEvolutionCanvas/EnabledContainer/Back/ImageRight", go => evolution.EvolveRight_Click());
			At("AbilityDetailsCanvas").AddComponent<AbilityDetailsContoller>();

			// The magic tab is hidden at load, the armory is not: ArmoryController.Start takes the
			// cards of its slots, which it finds only when they are active.
			CardList("MergeCanvas/MergeContainer/UserCardsListCotroller");
			// SlotA, SlotB and Result each get a card widget before ArmoryController is added.
			foreach(var slot in new[] { "SlotA", "SlotB", "Result" })
			{
				At("MergeCanvas/MergeContainer/Slots/" + slot).AddComponent<UICardController>();
			}
			At("MergeCanvas/MergeContainer/Slots/PerkIcon").SetActive(false);
			At("PopupNewCardCanvas/PopupNewCard/EnabledContainer/Back/Scale/Card").AddComponent<UICardController>();
			At("MergeCanvas").AddComponent<ArmoryController>();

			At("SpellCanvas/SpellsContainer/SpellList/Spells/CardSample");
			EngineHost.Seal(At("SpellCanvas/SpellsContainer/SpellList/Spells"));
			At("SpellCanvas/SpellsContainer/SpellList").AddComponent<SpellListCotroller>();
			var spell = At("SpellCanvas/SpellsContainer/SpellInfo").AddComponent<SpellInfoController>();
			Button("SpellCanvas/SpellsContainer/SpellInfo/EnabledContainer/SellCard", go => spell.Sell_Click());
			// Hidden only after every lookup beneath it, because GameObject.Find does not return
			// inactive objects.
			At("SpellCanvas/SpellsContainer").SetActive(false);
		}

		/// <summary>
		/// A list of user cards whose sample carries the card widget its clones carry; the list holds
		/// only the sample and the clones.
		/// </summary>
		private static void CardList(string path)
		{
			// The sample gets its widget before Seal and before the list controller is added.
			At(path + "/UserCards/CardSample").AddComponent<UICardController>();
			EngineHost.Seal(At(path + "/UserCards"));
			At(path).AddComponent<UserCardsListCotroller>();
		}
	}
}
