using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	/// <summary>
	/// Single-step tutorial that shows the TutorialNewLevel.Step1 text aimed at PointsImage.
	/// </summary>
	class NewLevelTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep("PointsImage", TranslationHelper.GetText("TutorialNewLevel.Step1"));
		}
	}
}
