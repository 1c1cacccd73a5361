/*
 * Gives static access to a key-value cache by forwarding every call to
 * CacheHelperController.Instance.
 */
using Assets.Scripts.UnityHelpers.Internal.Behaviors;
using System;

namespace Assets.Scripts.UnityHelpers
{
    public static class CacheHelper
    {
        public static T Get<T>(string key, Func<T> create)
        {
            return CacheHelperController.Instance.Get<T>(key, create);
        }

        /// <summary>
        /// Forwards a null factory, so nothing is created for a missing key here.
        /// </summary>
        public static T Get<T>(string key)
        {
            return CacheHelperController.Instance.Get<T>(key, null);
        }

        public static void Set<T>(string key, T value)
        {
            CacheHelperController.Instance.Set(key, value);
        }

        public static void Remove(string key)
        {
            CacheHelperController.Instance.Remove(key);
        }
    }
}
