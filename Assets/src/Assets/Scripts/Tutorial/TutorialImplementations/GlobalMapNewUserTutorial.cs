/*
 * Global map tutorial for a new user. An opening TutorialGlobalMap message uses string.Empty as
 * its target, followed by messages pointing at ExperienceText, MoneyText and CardCountText.
 */
using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	class GlobalMapNewUserTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep(string.Empty, TranslationHelper.GetText("TutorialGlobalMap.Step1"));
			yield return new PointerMessageStep("ExperienceText", TranslationHelper.GetText("TutorialGlobalMap.Step2"));
			yield return new PointerMessageStep("MoneyText", TranslationHelper.GetText("TutorialGlobalMap.Step3"));
			yield return new PointerMessageStep("CardCountText", TranslationHelper.GetText("TutorialGlobalMap.Step4"));
		}
	}
}
