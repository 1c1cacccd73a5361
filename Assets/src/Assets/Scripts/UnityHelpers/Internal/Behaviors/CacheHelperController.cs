/*
 * A per-scene key-value store kept on a MonoBehaviour. Instance finds the scene's controller, or
 * creates one on a new object, which goes away with its scene. Get returns a stored value, or
 * creates it lazily and stores it; Set overwrites a value and Remove deletes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers.Internal.Behaviors
{
    /// <summary>
    /// Values kept for the life of the scene.
    /// </summary>
    public class CacheHelperController : MonoBehaviour
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static CacheHelperController Instance
        {
            get
            {
                var instance = FindObjectOfType<CacheHelperController>();
                // Under Unity's ==, a destroyed controller counts as null, so a fresh one is
                // created in that case.
                return instance != null ? instance : new GameObject("CacheHelperController").AddComponent<CacheHelperController>();
            }
        }

        /// <summary>
        /// A missing key is created with create, or gives default(T) without it.
        /// </summary>
        public T Get<T>(string key, Func<T> create)
        {
            object value;
            if (_values.TryGetValue(key, out value))
                return (T)value;
            if (create == null)
                return default(T);

            var created = create();
            // The created value is stored even if it is null, so create runs only once per key.
            _values[key] = created;
            return created;
        }

        public void Set<T>(string key, T value)
        {
            _values[key] = value;
        }

        public void Remove(string key)
        {
            _values.Remove(key);
        }
    }
}
