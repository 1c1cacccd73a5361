/*
 * Spins the end-turn object about its Y axis at 500 degrees per second while ShowProgress is true.
 * Clearing the flag snaps it back to identity rotation. Instance searches the scene on every
 * access.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.Battle
{
    public class EndTurnController : MonoBehaviour
    {
        private bool _showProgress = false;

        public static EndTurnController Instance
        {
            get { return FindObjectOfType<EndTurnController>(); }
        }

        public bool ShowProgress
        {
            get { return _showProgress; }
            set
            {
                // Repeated assignments of the same value return here, so only a real change to
                // false resets the rotation.
                if (_showProgress == value)
                {
                    return;
                }

                _showProgress = value;

                if (!value)
                {
                    gameObject.transform.rotation = Quaternion.identity;
                }
            }
        }

        void Update()
        {
            if (!ShowProgress)
            {
                return;
            }

            gameObject.transform.Rotate(new Vector3(0, 500 * Time.deltaTime, 0));
        }
    }
}
