/*
 * Armory tutorial of four TutorialArmory messages, run in the order they are yielded. The second
 * points at UserCardsListCotroller. The others pass string.Empty as the target name.
 */
using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	class ArmoryTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep(string.Empty, TranslationHelper.GetText("TutorialArmory.Step1"));
			yield return new PointerMessageStep("UserCardsListCotroller", TranslationHelper.GetText("TutorialArmory.Step2"));
			yield return new PointerMessageStep(string.Empty, TranslationHelper.GetText("TutorialArmory.Step3"));
			yield return new PointerMessageStep(string.Empty, TranslationHelper.GetText("TutorialArmory.Step4"));
		}
	}
}
