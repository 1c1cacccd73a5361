/*
 * Carries the current and previous screen positions of a drag step.
 */
using System;
using Assets.Scripts.UnityHelpers.Internal;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    public class ControllerDragEventArgs : EventArgs
    {
        public ControllerDragEventArgs(
            Vector2 screenPoint, 
            Vector2 screenPointPrevious)
        {
            ScreenPoint = screenPoint;
            ScreenPointPrevious = screenPointPrevious;
        }

        public Vector2 ScreenPoint
        {
            get;
            private set;
        }

        public Vector2 ScreenPointPrevious
        {
            get;
            private set;
        }

        /// <summary>
        /// Uses Vector2 equality, which treats points closer than a tiny tolerance as equal.
        /// </summary>
        public bool HasChanges { get { return ScreenPoint != ScreenPointPrevious; } }
    }
}
