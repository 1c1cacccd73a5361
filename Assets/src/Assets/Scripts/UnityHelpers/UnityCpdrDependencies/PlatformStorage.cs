/*
 * Implements platform key-value storage on Unity PlayerPrefs. The public GetValue, HasValue and
 * SetValue run the matching Core method and copy its result out of the closure. Supported types
 * are int, string, float and long. A long is stored as a string because PlayerPrefs has no 64-bit
 * setter. Any other type throws NotSupportedException.
 */
using System;
using System.Globalization;
using DalsaNia.CommonTypes.CpdrDependencies;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers.UnityCpdrDependencies
{
    /// <summary>
    /// PlayerPrefs access goes through ThreadHelper.Invoke, which returns once the callback has
    /// run on the main thread, so the public methods read a current result.
    /// </summary>
    class PlatformStorage : IPlatformStorage
    {
        public T GetValue<T>(string key)
        {
            var result = default(T);
            ThreadHelper.Invoke(() => result = GetValueCore<T>(key));
            return result;
        }

        public bool HasValue(string key)
        {
            bool result = false;
            ThreadHelper.Invoke(() => result = HasValueCore(key));
            return result;
        }

        public void SetValue<T>(string key, T value)
        {
            ThreadHelper.Invoke(() => SetValueCore<T>(key, value));
        }

        public bool HasValueCore(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public void SetValueCore<T>(string key, T value)
        {
            if (typeof(T) == typeof(int))
            {
                // The cast through object unboxes value, and the typeof check above guarantees T
                // is int here.
                PlayerPrefs.SetInt(key, (int)(object)value);
            }
            else if (typeof(T) == typeof(string))
            {
                PlayerPrefs.SetString(key, (string)(object)value);
            }
            else if (typeof(T) == typeof(float))
            {
                PlayerPrefs.SetFloat(key, (float)(object)value);
            }
            else if (typeof(T) == typeof(long))
            {
                // A long is kept as its decimal text, and GetValueCore reads it back with
                // long.Parse.
                var stringValue = ((long)(object)value).ToString();
                PlayerPrefs.SetString(key, stringValue);
            }
            else
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Type '{0}' is not supported.", typeof(T)));
            }

            // Save writes preferences to storage after every set, not only when the application
            // quits.
            PlayerPrefs.Save();
        }

        public T GetValueCore<T>(string key)
        {
            // A missing key returns default(T) before any type check, so even an unsupported type
            // gets default here and does not throw.
            if (!PlayerPrefs.HasKey(key))
                return default(T);

            if (typeof(T) == typeof(int))
            {
                return (T)(object)PlayerPrefs.GetInt(key);
            }
            else if (typeof(T) == typeof(string))
            {
                return (T)(object)PlayerPrefs.GetString(key);
            }
            else if (typeof(T) == typeof(float))
            {
                return (T)(object)PlayerPrefs.GetFloat(key);
            }
            else if (typeof(T) == typeof(long))
            {
                string stringValue = PlayerPrefs.GetString(key);
                // long.Parse throws FormatException if the stored text is not a whole number.
                return (T)(object)long.Parse(stringValue);
            }

            throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Type '{0}' is not supported.", typeof(T)));
        }
    }
}
