/*
 * Inventory tutorial of five TutorialInventory messages. After an opening message with
 * string.Empty as its target, it points at CardInfo/EnabledContainer/Image, LevelImageText,
 * UserCardsListCotroller and BattleFormation. UserCardsListCotroller is also a target in
 * ArmoryTutorial.
 */
using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	class InventoryTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep(string.Empty, TranslationHelper.GetText("TutorialInventory.Step1"));
			yield return new PointerMessageStep("CardInfo/EnabledContainer/Image", TranslationHelper.GetText("TutorialInventory.Step2"));
			yield return new PointerMessageStep("LevelImageText", TranslationHelper.GetText("TutorialInventory.Step3"));
			yield return new PointerMessageStep("UserCardsListCotroller", TranslationHelper.GetText("TutorialInventory.Step4"));
			yield return new PointerMessageStep("BattleFormation", TranslationHelper.GetText("TutorialInventory.Step5"));
		}
	}
}
