/*
 * Passes calls straight to ThreadController.Instance: CheckAccess returns its answer, and Invoke
 * hands the action over, with no state kept here.
 */
using System;
using Assets.Scripts.UnityHelpers.Internal.Behaviors;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    public class ThreadHelper
    {
        #region public methods

        public static bool CheckAccess()
        {
            return ThreadController.Instance.CheckAccess();
        }

        public static void Invoke(Action action)
        {
            ThreadController.Instance.Invoke(action);
        }

        #endregion

    }
}
