/*
 * Event data for Navigating: calling MarkAsNavigateWithContinue makes the panel wait for
 * ContinueNavigating.
 */
using System;

namespace Assets.Scripts.Common
{
    public class VericalSwipePanelNavigateEventArgs : EventArgs
    {
        public bool NavigateWithContinue { get; private set; }

        public void MarkAsNavigateWithContinue()
        {
            NavigateWithContinue = true;
        }
    }
}
