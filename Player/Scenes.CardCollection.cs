/*
 * Sets up the card collection scene. It calls At on a path for each card template and each
 * consumable ability template, then adds the scene's controller components at fixed paths.
 */
using System.Linq;
using Assets.Scripts.Scenes.CardCollection;
using CardGame.SharedClientServer;
using UnityEngine;
using AbilityDetailsContoller = Assets.Scripts.Scenes.Inventory.AbilityDetailsContoller;

namespace Player
{
	internal static partial class Scenes
	{
		/// <summary>
		/// The collection holds a card of each template, grouped by class, and of each spell, named by id.
		/// </summary>
		private static void CardCollection()
		{
			Drawer(8);
			foreach(var template in CardTemplate.GetAll())
			{
				// Each card's path has its card class as one folder and its id as the leaf.
				At("CardListCanvas/CardUnitListScrollContainer/CardUnitList/" + template.CardClass + "/" + template.Id);
			}
			// Only consumable ability templates get a path in the spell list.
			foreach(var spell in AbilityTemplate.GetAll().Where(a => a.IsConsumable))
			{
				At("CardSpellListCanvas/CardSpellListScrollContainer/CardSpellList/" + spell.Id);
			}
			At("Canvas/Tabs").AddComponent<TabController>();
			At("Canvas/CardInfo").AddComponent<CardInfoController>();
			At("PopupCardDetailsCanvas").AddComponent<PoupCardDetailsController>();
			At("AbilityDetailsCanvas").AddComponent<AbilityDetailsContoller>();
			At("CardCollection").AddComponent<CardCollectionController>();
		}
	}
}
