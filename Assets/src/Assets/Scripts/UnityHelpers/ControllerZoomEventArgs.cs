/*
 * Carries a zoom step as a percentage change. CameraHelper multiplies it by a step to move the
 * camera.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    public class ControllerZoomEventArgs : EventArgs
    {
        public ControllerZoomEventArgs(float magnitudePercentageDelta)
        {
            MagnitudePercentageDelta = magnitudePercentageDelta;
        }

        public float MagnitudePercentageDelta
        {
            get;
            private set;
        }
    }
}
