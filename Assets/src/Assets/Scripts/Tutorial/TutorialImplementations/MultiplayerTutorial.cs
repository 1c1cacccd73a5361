/*
 * Multiplayer tutorial of eight TutorialMultiplayer messages. After an opening message with
 * string.Empty as its target, it points in turn at BattleStatsContainer, RatingStatsContainer,
 * TimerContainer, CurrencyLabel, ExperienceContainer, LeaderBoardContainer and ChatContainer.
 */
using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	class MultiplayerTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep(string.Empty, TranslationHelper.GetText("TutorialMultiplayer.Step1"));
			yield return new PointerMessageStep("BattleStatsContainer", TranslationHelper.GetText("TutorialMultiplayer.Step2"));
			yield return new PointerMessageStep("RatingStatsContainer", TranslationHelper.GetText("TutorialMultiplayer.Step3"));
			yield return new PointerMessageStep("TimerContainer", TranslationHelper.GetText("TutorialMultiplayer.Step4"));
			yield return new PointerMessageStep("CurrencyLabel", TranslationHelper.GetText("TutorialMultiplayer.Step5"));
			yield return new PointerMessageStep("ExperienceContainer", TranslationHelper.GetText("TutorialMultiplayer.Step6"));
			yield return new PointerMessageStep("LeaderBoardContainer", TranslationHelper.GetText("TutorialMultiplayer.Step7"));
			// Last step, so its callback reaches the end callback given to Start.
			yield return new PointerMessageStep("ChatContainer", TranslationHelper.GetText("TutorialMultiplayer.Step8"));
		}
	}
}
