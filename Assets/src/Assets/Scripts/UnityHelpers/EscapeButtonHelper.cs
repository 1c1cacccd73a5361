/*
 * Keeps back-key handlers in the order they were registered. The first AddHandler starts a single
 * endless coroutine that checks the Escape key every frame. On a press, it removes handlers whose
 * Unity object was destroyed, then calls only the most recently added handler that is still active
 * and enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    /// <summary>
    /// The Escape (back) key goes to the newest handler whose object is still alive and active.
    /// </summary>
    internal static class EscapeButtonHelper
    {
        private static readonly List<IEscapeButtonHandler> _handlers = new List<IEscapeButtonHandler>();
        private static bool _listening;

        public static void AddHandler(IEscapeButtonHandler handler)
        {
            _handlers.Add(handler);
            // This flag ensures that only one listening coroutine runs, however many handlers are
            // added.
            if (_listening)
                return;

            _listening = true;
            CoroutineHelper.StartCoroutine(Listen());
        }

        public static void ApplicationQuit()
        {
            Application.Quit();
        }

        private static IEnumerator Listen()
        {
            while (true)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // The cast to MonoBehaviour brings in Unity's overloaded ==, under which a
                    // destroyed component equals null, so destroyed handlers are removed here.
                    _handlers.RemoveAll(h => (MonoBehaviour)h == null);
                    var handler = _handlers.LastOrDefault(h => ((MonoBehaviour)h).isActiveAndEnabled);
                    if (handler != null)
                        handler.OnEscape();
                }
                yield return null;
            }
        }
    }
}
