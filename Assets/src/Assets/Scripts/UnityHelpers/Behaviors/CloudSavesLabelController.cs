/*
 * Drives a UI Text that shows the SaveSyncService state and reacts to taps on it. A coroutine
 * rewrites the label at once on Start and then every 1.5 seconds. A tap raises UnauthorizedClick
 * when the service is not initialized or not authorized, shows the service error in a MessageBox
 * in the error state, and does nothing otherwise.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UnityHelpers.Behaviors
{
    internal class CloudSavesLabelController
        : MonoBehaviour
    {
        public event Action UnauthorizedClick;

        private Text _text;
        
        /// <summary>
        /// Searches the scene on every access and returns null when no such controller exists.
        /// </summary>
        public static CloudSavesLabelController Instance
        {
            get
            {
                return FindObjectOfType<CloudSavesLabelController>();
            }
        }

        private void Awake()
        {
            // A Text component on the same GameObject is required. Without one, _text stays null
            // and the refresh loop fails on its first write.
            _text = gameObject.GetComponent<Text>();
            gameObject.OnClick(Text_Clicked);
        }

        private void Start()
        {
            StartCoroutine(StateRefresh());
        }

        /// <summary>
        /// Never finishes by itself. The label is written before the first wait, so it is correct
        /// as soon as Start runs.
        /// </summary>
        public IEnumerator StateRefresh()
        {
            while (true)
            {
                _text.text = GetLabelText();
                yield return new WaitForSeconds(1.5f);
            }
        }
        
        private string GetLabelText()
        {
            switch (SaveSyncService.State)
            {
                case SaveSyncServiceStates.NotInitialized:
                    return "Cloud state: not initialized.";
                case SaveSyncServiceStates.Working:
                    return "Cloud state: working.";
                case SaveSyncServiceStates.Waiting:
                    return "Cloud state: waiting.";
                case SaveSyncServiceStates.NotAuthorized:
                    return "Cloud state: not authorized.";
                case SaveSyncServiceStates.Error:
                    return "Cloud state: error.";
                case SaveSyncServiceStates.Synced:
                    return "Cloud state: synced.";
            }

            // Covers enum values that the switch does not list.
            return "Cloud state: unknown.";
        }

        /// <summary>
        /// Only the three states named below react. Taps in working, waiting or synced states are
        /// ignored.
        /// </summary>
        private void Text_Clicked(ControllerScreenEventArgs args)
        {
            switch (SaveSyncService.State)
            {
                case SaveSyncServiceStates.NotInitialized:
                case SaveSyncServiceStates.NotAuthorized:
                    if (UnauthorizedClick != null)
                        UnauthorizedClick();
                    break;
                case SaveSyncServiceStates.Error:
                    MessageBox.Show(SaveSyncService.Error);
                    break;
            }
        }
    }
}
