/*
 * Battle tutorial of four TutorialBattle messages. Steps two and three point at
 * CardSpecialAbilityIcon and EndTurn. Steps one and four pass string.Empty as the target name.
 */
using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	class BattleTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep(string.Empty, TranslationHelper.GetText("TutorialBattle.Step1"));
			yield return new PointerMessageStep("CardSpecialAbilityIcon", TranslationHelper.GetText("TutorialBattle.Step2"));
			yield return new PointerMessageStep("EndTurn", TranslationHelper.GetText("TutorialBattle.Step3"));
			yield return new PointerMessageStep(string.Empty, TranslationHelper.GetText("TutorialBattle.Step4"));
		}
	}
}
