/*
 * Defines the swipe-panel tutorial as a fixed sequence of pointer-message steps. Each step pairs a
 * slash-separated object path with a text looked up through TranslationHelper.
 */
using System.Collections.Generic;
using Assets.Scripts.Tutorial.Steps;

using Translator = Assets.Scripts.UnityHelpers.TranslationHelper;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
    internal class SwipePanelTutorial
        : Tutorial
    {
        public SwipePanelTutorial()
        {
        }

        /// <summary>
        /// Steps are produced lazily in the order written. Each text is looked up only when the
        /// enumerator reaches that step, so any reordering here changes the order the player sees.
        /// </summary>
        protected override IEnumerable<ITutorialStep> GetSteps()
        {
            yield return new PointerMessageStep("Shop",
                Translator.GetText("TutorialSwipePanel.Step1"));

            yield return new PointerMessageStep("CardCollection",
                Translator.GetText("TutorialSwipePanel.Step2"));

            yield return new PointerMessageStep("SwipePanel/GlobalMap",
                Translator.GetText("TutorialSwipePanel.Step3"));

            yield return new PointerMessageStep("VerticalSwipePanel/SwipePanel/Inventory",
                Translator.GetText("TutorialSwipePanel.Step4"));

            yield return new PointerMessageStep("VerticalSwipePanel/SwipePanel/Menu",
                Translator.GetText("TutorialSwipePanel.Step7"));
        }
    }
}
