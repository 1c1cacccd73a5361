/*
 * Collections tutorial of four TutorialCollection messages, shown in order. The targets are
 * string.Empty, the CardInfo/EnabledContainer/Image path, AbilitiesUnitCard and Selected.
 */
using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	class CollectionsTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep(string.Empty, TranslationHelper.GetText("TutorialCollection.Step1"));
			yield return new PointerMessageStep("CardInfo/EnabledContainer/Image", TranslationHelper.GetText("TutorialCollection.Step2"));
			yield return new PointerMessageStep("AbilitiesUnitCard", TranslationHelper.GetText("TutorialCollection.Step3"));
			yield return new PointerMessageStep("Selected", TranslationHelper.GetText("TutorialCollection.Step4"));
		}
	}
}
