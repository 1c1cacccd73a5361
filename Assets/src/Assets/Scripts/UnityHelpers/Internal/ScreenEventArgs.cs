/*
 * Holds one gesture: the ordered ScreenEventFrame samples the controller adds once per frame, and
 * a string-keyed bag of values. Count, First, Previous and Current index into the frames. The
 * constructor copies only the GameObject values of the previous gesture, so ints and vectors start
 * fresh in each gesture.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers.Internal
{
    /// <summary>
    /// A gesture: its samples from the press to the release, and values the detectors keep for the
    /// rest of it. Object values (the last clicked and the focused object) carry over to the next
    /// gesture.
    /// </summary>
    public class ScreenEventArgs
    {
        /// <summary>
        /// Used as the finger id of the mouse pointer in place of a touch id.
        /// </summary>
        public const int ClickFingerId = -1;
        public const int ZoomFingerId = -2;

        private readonly List<ScreenEventFrame> _frames = new List<ScreenEventFrame>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ScreenEventArgs(ScreenEventArgs previousGesture)
        {
            if (previousGesture == null)
                return;

            // Only GameObject values carry over: an object stored under one key survives, while an
            // int under another key does not.
            foreach (var value in previousGesture._values.Where(v => v.Value is GameObject))
                _values.Add(value.Key, value.Value);
        }

        public int Count
        {
            get { return _frames.Count; }
        }

        public ScreenEventFrame First
        {
            // First and Current throw on a gesture with no frames; the controller always adds a
            // frame before raising ScreenEvent.
            get { return _frames[0]; }
        }

        public ScreenEventFrame Previous
        {
            // With a single frame, Previous is index 0 and so equals Current.
            get { return _frames[_frames.Count > 1 ? _frames.Count - 2 : 0]; }
        }

        public ScreenEventFrame Current
        {
            get { return _frames[_frames.Count - 1]; }
        }

        public void AddFrame(ScreenEventFrame frame)
        {
            _frames.Add(frame);
        }

        public bool HasValue(string key)
        {
            return _values.ContainsKey(key);
        }

        public T GetObject<T>(string key)
        {
            object value;
            // A missing key or a value of another type gives default(T), so GetInt on a missing
            // key returns 0 and GetVector3 returns Vector3.zero.
            return _values.TryGetValue(key, out value) && value is T ? (T)value : default(T);
        }

        public void AddObject(string key, object value)
        {
            // Overwrites any value already stored under the key, whatever its type.
            _values[key] = value;
        }

        public int GetInt(string key)
        {
            return GetObject<int>(key);
        }

        public void AddInt(string key, int value)
        {
            _values[key] = value;
        }

        public Vector3 GetVector3(string key)
        {
            return GetObject<Vector3>(key);
        }

        public void AddVector3(string key, Vector3 value)
        {
            _values[key] = value;
        }
    }
}
