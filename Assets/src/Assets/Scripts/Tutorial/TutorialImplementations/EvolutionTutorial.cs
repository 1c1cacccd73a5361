/*
 * Single-step tutorial that shows the TutorialEvolution.Step1 text aimed at
 * CardInfo/EnabledContainer/Image, then finishes.
 */
using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	class EvolutionTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep("CardInfo/EnabledContainer/Image", TranslationHelper.GetText("TutorialEvolution.Step1"));
		}
	}
}
