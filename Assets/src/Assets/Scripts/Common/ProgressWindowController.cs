/*
 * Shows a modal busy overlay while work runs through the IThreading service obtained from Cpdr,
 * then reports the outcome. Show activates the overlay, queues the work, captures either its
 * result or the exception it throws, and uses ThreadHelper.Invoke to hide the overlay and call
 * finished(error, result). Unless noMessageOnError is set, an error is first shown in a message
 * box, and finished runs only after that box is dismissed. Instance finds the overlay or creates
 * it from Resources and initializes it.
 */
using System;
using UnityEngine;
using Assets.Scripts.UnityHelpers;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;


namespace Assets.Scripts.Common
{
    public class ProgressWindowController : MonoBehaviour
    {
        private GameObject _enabledContainer;

        /// <summary>
        /// Instance calls Initialize before Show activates the overlay. This flag keeps the later
        /// Start from hiding an overlay that is already in use.
        /// </summary>
        private bool _initialized;

        public static ProgressWindowController Instance
        {
            get
            {
                var instance = FindObjectOfType<ProgressWindowController>();
                if (instance == null)
                {
                    var prefab = Resources.Load<GameObject>("Windows/ProgressWindowCanvas");
                    var prefabInstance = Instantiate(prefab);

                    prefabInstance.GetComponent<ProgressWindowController>().Initialize();
                }
                return FindObjectOfType<ProgressWindowController>();
            }
        }


        /// <summary>
        /// The container is made active here and then hidden by Initialize, which runs from
        /// Instance or Start.
        /// </summary>
        private void Awake()
        {
            _enabledContainer = transform.Find("EnabledContainer").gameObject;
            _enabledContainer.SetActive(true);
        }
        
        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (_initialized)
                return;

            _enabledContainer.SetActive(false);

            _initialized = true;
        }

        public void Show(Action work, Action<Exception, object> finished, bool noMessageOnError = false)
        {
            // Adapts a no-result action; finished then receives null as the result.
            Show(() => { work(); return null; }, finished, noMessageOnError);
        }


        public void Show(Func<object> work, Action<Exception, object> finished, bool noMessageOnError = false)
        {
            _enabledContainer.SetActive(true);
            Cpdr.Get<IThreading>().QueueWorkItem(() =>
            {
                Exception error = null;
                object result = null;
                try
                {
                    // On failure result stays null and the exception is kept, so nothing escapes
                    // the queued work item.
                    result = work();
                }
                catch (Exception exc)
                {
                    error = exc;
                }

                ThreadHelper.Invoke(() =>
                {
                    _enabledContainer.SetActive(false);
                    if (error != null && !noMessageOnError)
                        MessageBox.Show("Operation failed with message: " + error.Message, () => { finished(error, result); }, MessageBoxButtons.Ok, true);
                    else
                    {
                        try
                        {
                            // The callback runs only after the overlay is hidden, so it may show
                            // other windows or start another Show.
                            finished(error, result);
                        }
                        catch (Exception exc)
                        {
                            Debug.LogError(exc);
                            // Exceptions thrown by finished are logged and then rethrown to
                            // ThreadHelper.Invoke.
                            throw;
                        }
                    }
                });
            });
        }
    }
}
