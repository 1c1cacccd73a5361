/*
 * Records one finger's state: the GameObject at its screen point, the point itself, the finger id
 * and its phase. Every value is set once in the constructor and cannot change afterwards.
 */
using Assets.Scripts.UnityHelpers.Internal;
using DalsaNia.CommonTypes.Geometry;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    public class ControllerFingerInfo
    {
        public ControllerFingerInfo(
            GameObject screenPointGO,
            Vector2TG screenPoint, 
            int fingerId, 
            FingerPhase phase)
        {
            ScreenPointGO = screenPointGO;
            ScreenPoint = screenPoint;
            FingerId = fingerId;
            Phase = phase;
        }

        public GameObject ScreenPointGO
        {
            get;
            private set;
        }

        public Vector2TG ScreenPoint
        {
            get;
            private set;
        }

        public int FingerId
        {
            get;
            private set;
        }

        public FingerPhase Phase
        {
            get;
            private set;
        }
    }
}
