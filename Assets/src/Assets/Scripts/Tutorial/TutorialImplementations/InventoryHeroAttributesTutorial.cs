/*
 * Five-step hero-attributes tutorial. Each step pairs one TutorialInventoryHeroAttributes text
 * with a target, in this order: StrengthImage, IntellectImage, AgilityImage, StaminaImage and
 * LuckImage. Every step names a target.
 */
using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	class InventoryHeroAttributesTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep("StrengthImage", TranslationHelper.GetText("TutorialInventoryHeroAttributes.Step1"));
			yield return new PointerMessageStep("IntellectImage", TranslationHelper.GetText("TutorialInventoryHeroAttributes.Step2"));
			yield return new PointerMessageStep("AgilityImage", TranslationHelper.GetText("TutorialInventoryHeroAttributes.Step3"));
			yield return new PointerMessageStep("StaminaImage", TranslationHelper.GetText("TutorialInventoryHeroAttributes.Step4"));
			yield return new PointerMessageStep("LuckImage", TranslationHelper.GetText("TutorialInventoryHeroAttributes.Step5"));
		}
	}
}
