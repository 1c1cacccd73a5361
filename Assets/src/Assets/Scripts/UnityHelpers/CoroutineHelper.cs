/*
 * Lets static code start coroutines by running them on CoroutineController.Instance.
 */
using Assets.Scripts.UnityHelpers.Internal.Behaviors;
using System.Collections;

namespace Assets.Scripts.UnityHelpers
{
    internal static class CoroutineHelper
    {
        public static void StartCoroutine(IEnumerator routine)
        {
            CoroutineController.Instance.StartCoroutine(routine);
        }
    }
}
