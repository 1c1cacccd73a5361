// Plain stand-in of Unity (UnityEngine) for the Player: PlayerPrefs kept in a file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object _lock = new object();
		static Dictionary<string, object> _values;
		static string _file;

		static Dictionary<string, object> Values()
		{
			var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
			if (_values != null && file == _file)
				return _values;
			_file = file;
			_values = new Dictionary<string, object>();
			if (File.Exists(file))
			{
				foreach (var line in File.ReadAllLines(file))
				{
					var parts = line.Split('\t');
					if (parts.Length != 3)
						continue;
					var key = Uri.UnescapeDataString(parts[1]);
					var text = Uri.UnescapeDataString(parts[2]);
					if (parts[0] == "i")
						_values[key] = int.Parse(text, CultureInfo.InvariantCulture);
					else if (parts[0] == "f")
						_values[key] = float.Parse(text, CultureInfo.InvariantCulture);
					else
						_values[key] = text;
				}
			}
			return _values;
		}

		static T Get<T>(string key, T defaultValue)
		{
			lock (_lock)
			{
				object value;
				return Values().TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
			}
		}

		static void Set(string key, object value)
		{
			lock (_lock)
			{
				if (value == null)
					Values().Remove(key);
				else
					Values()[key] = value;
				// This stub writes the whole file on every change, unlike Unity, which keeps
				// changes in memory until Save is called or the application quits.
				Write();
			}
		}

		static void Write()
		{
			var lines = Values().Select(p => (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t"
				+ Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
			var temp = _file + ".tmp";
			File.WriteAllLines(temp, lines);
			File.Move(temp, _file, true);
		}

		public static string GetString(string key)
		{
			return Get(key, "");
		}

		public static int GetInt(string key)
		{
			return Get(key, 0);
		}

		public static float GetFloat(string key)
		{
			return Get(key, 0f);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static void DeleteKey(string key)
		{
			Set(key, null);
		}

		public static bool HasKey(string key)
		{
			lock (_lock)
				return Values().ContainsKey(key);
		}

		public static void Save()
		{
			lock (_lock)
				Write();
		}
	}
}
