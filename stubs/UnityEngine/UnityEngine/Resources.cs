// Plain stand-in of Unity (UnityEngine) for the Player: Resources gives blank placeholders for the art that does not ship.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] _textExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml" };
		internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path)
		{
			// Unlike Unity, which loads the first asset of any type at the path, this stub only
			// looks for a text file and gives null when none ships.
			return Load(path, typeof(TextAsset));
		}

		/// <summary>
		/// A TextAsset from a file under Resources where one ships; a prefab GameObject (which the
		/// host's PrefabBuilder may fill); otherwise a blank object of the asked type.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			var type = systemTypeInstance;
			if (typeof(Component).IsAssignableFrom(type))
				return ((GameObject)Load(path, typeof(GameObject))).GetComponent(type);
			Object asset;
			if (cache.TryGetValue((path, type), out asset))
				return asset;
			var name = path.Split('/').Last();
			if (type == typeof(TextAsset))
			{
				var baseName = Path.Combine(AppContext.BaseDirectory, "Resources", path);
				var file = _textExtensions.Select(e => baseName + e).FirstOrDefault(File.Exists);
				if (file == null)
					return null;
				asset = new TextAsset(File.ReadAllBytes(file));
			}
			else if (type == typeof(GameObject))
			{
				// Any path gives a blank prefab here, and below it any creatable type gives a
				// blank object, where Unity returns null when nothing is at the path.
				var go = new GameObject(name);
				EngineHost.roots.Remove(go);
				go.asset = true;
				asset = go;
			}
			else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Object))
				asset = (Object)Activator.CreateInstance(type, true);
			else
				return null;
			asset.name = name;
			cache[(path, type)] = asset;
			if (asset is GameObject prefab && EngineHost.PrefabBuilder != null)
				EngineHost.PrefabBuilder(path, prefab);
			return asset;
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var folder = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			// Only TextAsset is listed; Unity returns assets of any asked type.
			if (systemTypeInstance != typeof(TextAsset) || !Directory.Exists(folder))
				return new Object[0];
			return Directory.GetFiles(folder).Where(f => _textExtensions.Contains(Path.GetExtension(f))).OrderBy(f => f)
				.Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'), typeof(TextAsset))).ToArray();
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		internal TextAsset(byte[] bytes)
		{
			_bytes = bytes;
		}

		public string text { get { return Encoding.UTF8.GetString(_bytes); } }
	}

	public class Texture : Object
	{
		public int width { get; protected set; } = 64;
		public int height { get; protected set; } = 64;
	}

	public sealed class Texture2D : Texture
	{
		Texture2D()
		{
		}
	}

	public class Sprite : Object
	{
		Sprite()
		{
		}

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; } = new Rect(0, 0, 64, 64);
		public Vector2 pivot { get; private set; }
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / 100, rect.height / 100, 0.2f)); } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? "" : texture.name };
		}
	}

	public class Material : Object
	{
		Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

		Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			_textures = new Dictionary<string, Texture>(source._textures);
		}

		public Color color { get; set; } = Color.white;

		public void SetTexture(string name, Texture value)
		{
			_textures[name] = value;
		}

		internal override Object CloneAsset()
		{
			return new Material(this) { name = name + "(Clone)" };
		}
	}

	public sealed class AudioClip : Object
	{
		AudioClip()
		{
		}
	}

	public sealed class TerrainData : Object
	{
		public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);
	}
}
