/*
 * Carries the data for a camera drag: where the drag started and where it is now on screen, plus
 * the camera position at the start.
 */
using System;
using Assets.Scripts.UnityHelpers.Internal;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    public class ControllerCameraDragEventArgs : EventArgs
    {
        public ControllerCameraDragEventArgs(
            Vector3 cameraPositionInitial,
            Vector2 screenPoint, 
            Vector2 screenPointInitial)
        {
            CameraPositionInitial = cameraPositionInitial;
            ScreenPoint = screenPoint;
            ScreenPointInitial = screenPointInitial;
        }

        /// <summary>
        /// Screen position where the drag began. CameraHelper measures the drag from here.
        /// </summary>
        public Vector2 ScreenPointInitial
        {
            get;
            private set;
        }

        /// <summary>
        /// Current screen position of the drag.
        /// </summary>
        public Vector2 ScreenPoint
        {
            get;
            private set;
        }

        /// <summary>
        /// World point
        /// </summary>
        public Vector3 CameraPositionInitial
        {
            get;
            private set;
        }
    }
}
