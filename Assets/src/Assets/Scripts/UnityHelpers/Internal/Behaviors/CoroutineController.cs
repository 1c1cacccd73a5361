using UnityEngine;

namespace Assets.Scripts.UnityHelpers.Internal.Behaviors
{
    /// <summary>
    /// Runs the coroutines of code that has no object of its own. Lives across scenes.
    /// </summary>
    public class CoroutineController : MonoBehaviour
    {
        private static CoroutineController _instance;

        public static CoroutineController Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("CoroutineController");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<CoroutineController>();
                }
                return _instance;
            }
        }
    }
}
