/*
 * One gesture sample. Three dictionaries keyed by finger id hold the phase, the screen position
 * and the object hit. AddFinger fills all three together, so a finger in one dictionary is in all
 * of them. CreatedAt stamps the sample with local time, so the time between samples can be
 * measured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers.Internal
{
    /// <summary>
    /// One sample of a gesture: each finger down at that moment, with its phase, position and the
    /// object under it.
    /// </summary>
    public class ScreenEventFrame
    {
        private readonly Dictionary<int, FingerPhase> _phases = new Dictionary<int, FingerPhase>();
        private readonly Dictionary<int, Vector2> _positions = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, GameObject> _objects = new Dictionary<int, GameObject>();

        public ScreenEventFrame()
        {
            CreatedAt = DateTime.Now;
        }

        public DateTime CreatedAt { get; private set; }

        public IEnumerable<int> Fingers
        {
            get { return _phases.Keys; }
        }

        public int FingerCount
        {
            get { return _phases.Count; }
        }

        public int FirstFingerId
        {
            // The first key in the dictionary's enumeration order; it throws for a frame with no
            // fingers.
            get { return _phases.Keys.First(); }
        }

        public void AddFinger(int fingerId, FingerPhase phase, Vector2 position, GameObject go)
        {
            // Adding the same finger id again overwrites its earlier phase, position and object.
            _phases[fingerId] = phase;
            _positions[fingerId] = position;
            _objects[fingerId] = go;
        }

        public bool HasFinger(int fingerId)
        {
            return _phases.ContainsKey(fingerId);
        }

        public FingerPhase GetPhase(int fingerId)
        {
            // GetPhase and GetPosition throw KeyNotFoundException for a finger that is absent, so
            // HasFinger is the check to use first.
            return _phases[fingerId];
        }

        public Vector2 GetPosition(int fingerId)
        {
            return _positions[fingerId];
        }

        public GameObject GetObject(int fingerId)
        {
            // TryGetValue leaves null for an absent finger, just as a missed raycast stores null.
            GameObject go;
            _objects.TryGetValue(fingerId, out go);
            return go;
        }
    }
}
