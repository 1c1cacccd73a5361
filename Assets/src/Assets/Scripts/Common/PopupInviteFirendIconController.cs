/*
 * Turns its game object into a button that opens the invite window, and keeps a HasReward badge in
 * step with ClientTGHelper.HasRewardForInvitation by polling it every two seconds while the object
 * is active.
 */
using UnityEngine;
using Assets.Scripts.UnityHelpers;
using System.Collections;
using System.Collections.Generic;
using DalsaNia.CommonTypes;
using DalsaNia.BasicClientServices;

namespace Assets.Scripts.Common
{
    class PopupInviteFirendIconController : MonoBehaviour
    {
        private GameObject _hasRewardGO;
        private void Awake()
        {
            gameObject.OnClick(a => PopupInviteFirendController.Show());
            _hasRewardGO = gameObject.FindChild("HasReward");
            // Hidden only briefly: StartCoroutine in OnEnable runs the first loop pass immediately
            // and sets the real state.
            _hasRewardGO.SetActive(false);
        }

        /// <summary>
        /// Deactivation stops the coroutine, so it starts again each time the object is activated.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(UpdateHasReward());
        }

        /// <summary>
        /// Never ends on its own; it stops only when the object is deactivated or destroyed.
        /// </summary>
        private IEnumerator UpdateHasReward()
        {
            while (true)
            {
                _hasRewardGO.SetActive(ClientTGHelper.HasRewardForInvitation);
                yield return new WaitForSeconds(2);
            }
        }
    }
}
