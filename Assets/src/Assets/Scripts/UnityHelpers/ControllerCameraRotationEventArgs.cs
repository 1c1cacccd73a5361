/*
 * Carries the previous and current 2D vectors of a rotation gesture.
 */
using System;
using Assets.Scripts.UnityHelpers.Internal;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    public class ControllerCameraRotationEventArgs : EventArgs
    {
        public ControllerCameraRotationEventArgs(
            Vector2 previousVector, 
            Vector2 currentVector)
        {
            PreviousVector = previousVector;
            CurrentVector = currentVector;
        }

        /// <summary>
        /// CameraHelper maps x and y onto world x and z and rotates from this vector to
        /// CurrentVector.
        /// </summary>
        public Vector2 PreviousVector
        {
            get;
            private set;
        }

        public Vector2 CurrentVector
        {
            get;
            private set;
        }
    }
}
