/*
 * Carries the object that fired a screen event and the object the handler is attached to. Both are
 * kept so a handler can tell them apart.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    public class ControllerScreenEventArgs : EventArgs
    {
        public ControllerScreenEventArgs(GameObject triggeredBy, GameObject subscribedTo)
        {
            TriggeredBy = triggeredBy;
            SubscribedTo = subscribedTo;
        }

        public GameObject TriggeredBy
        {
            get;
            private set;
        }

        public GameObject SubscribedTo
        {
            get;
            private set;
        }
    }
}
