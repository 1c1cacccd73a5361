/*
 * Runs a subclass's steps in order. Each step receives a callback and an object array holding the
 * current index, the step array and the end callback. The callback starts the next step until none
 * are left.
 */
using System;
using System.Linq;
using Assets.Scripts.Tutorial.Steps;

namespace Assets.Scripts.Tutorial
{
	abstract class Tutorial : ITutorial
	{
		protected abstract System.Collections.Generic.IEnumerable<ITutorialStep> GetSteps();

		public void Start(Action endCallback)
		{
			var steps = GetSteps().ToArray();
			// With no steps, the end callback runs at once, or nothing happens if it is null.
			if (steps.Length == 0)
			{
				if (endCallback != null)
					endCallback();

				return;
			}

			steps[0].Start(ExecuteNextStep, new object[] { 0, steps, endCallback });
		}

		private static Action<object> _executeNextStepAction;

		private static void ExecuteNextStep(object state)
		{
			var stateArray = (object[])state;

			// Example: with four steps, the end of step 0 gives i = 1, and the end of step 3 gives
			// i = 4, which runs the end callback.
			var i = (int)stateArray[0] + 1;

			var steps = (ITutorialStep[])stateArray[1];

			var endCallback = (Action)stateArray[2];

			if (i >= steps.Length)
			{
				if (endCallback != null)
					endCallback();

				return;
			}

			var step = steps[i];
			step.Start(_executeNextStepAction ?? (_executeNextStepAction = ExecuteNextStep), new object[] { i, steps, endCallback });
		}
	}
}
