/*
 * Tutorial step that shows one message aimed at a named object through TutorialController, and
 * ends when that controller calls back.
 */
using System;

namespace Assets.Scripts.Tutorial.Steps
{
	class PointerMessageStep : ITutorialStep
	{
		private string _forObjectName;
		private string _text;

		public PointerMessageStep(string forObjectName, string text)
		{
			_forObjectName = forObjectName;
			_text = text;
		}

		public void Start(Action<object> endCallback, object state)
		{
			// The state goes back unchanged, so Tutorial can find the next step.
			TutorialController.Instance.Show(_forObjectName, _text, () => endCallback(state));
		}
	}
}
