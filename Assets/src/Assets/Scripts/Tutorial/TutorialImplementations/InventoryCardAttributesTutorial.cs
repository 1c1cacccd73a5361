/*
 * Five-step card-attributes tutorial. Each step pairs one TutorialInventoryCardAttributes text
 * with a target, in this order: AttackImage, HealthImage, DefenceImage, PriceImage and Abilities.
 * Every step names a target, so none passes string.Empty.
 */
using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	class InventoryCardAttributesTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep("AttackImage", TranslationHelper.GetText("TutorialInventoryCardAttributes.Step1"));
			yield return new PointerMessageStep("HealthImage", TranslationHelper.GetText("TutorialInventoryCardAttributes.Step2"));
			yield return new PointerMessageStep("DefenceImage", TranslationHelper.GetText("TutorialInventoryCardAttributes.Step3"));
			yield return new PointerMessageStep("PriceImage", TranslationHelper.GetText("TutorialInventoryCardAttributes.Step4"));
			yield return new PointerMessageStep("Abilities", TranslationHelper.GetText("TutorialInventoryCardAttributes.Step5"));
		}
	}
}
