/*
 * Spell inventory tutorial of eight TutorialMagicInventory messages, shown in the order they are
 * yielded. After an opening message with string.Empty as its target, it points at the
 * SpellInfo/EnabledContainer/Image path, ClassText, DamageImage, DurationImage, PriceImage,
 * SpellList and the DescriptionLong/Text path.
 */
using Assets.Scripts.Tutorial.Steps;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Tutorial.TutorialImplementations
{
	class MagicInventoryTutorial : Tutorial
	{
		protected override System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps()
		{
			yield return new PointerMessageStep(string.Empty, TranslationHelper.GetText("TutorialMagicInventory.Step1"));
			yield return new PointerMessageStep("SpellInfo/EnabledContainer/Image", TranslationHelper.GetText("TutorialMagicInventory.Step2"));
			yield return new PointerMessageStep("ClassText", TranslationHelper.GetText("TutorialMagicInventory.Step3"));
			yield return new PointerMessageStep("DamageImage", TranslationHelper.GetText("TutorialMagicInventory.Step4"));
			yield return new PointerMessageStep("DurationImage", TranslationHelper.GetText("TutorialMagicInventory.Step5"));
			yield return new PointerMessageStep("PriceImage", TranslationHelper.GetText("TutorialMagicInventory.Step6"));
			yield return new PointerMessageStep("SpellList", TranslationHelper.GetText("TutorialMagicInventory.Step7"));
			// Like the second step, this target is a slash-separated path. It is passed to
			// TutorialController as written.
			yield return new PointerMessageStep("DescriptionLong/Text", TranslationHelper.GetText("TutorialMagicInventory.Step8"));
		}
	}
}
