// Plain stand-in of Unity (UnityEngine) for the Player: engine components as plain state.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material _material;

		public bool enabled { get; set; } = true;
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		public Material material
		{
			get { return _material ?? (_material = new Material((Material)Resources.Load("Default-Material", typeof(Material)))); }
			set { _material = value; }
		}

		public Material sharedMaterial
		{
			get { return material; }
			set { _material = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}

	public sealed class ParticleSystem : Component
	{
		public float startSize { get; set; } = 1;
		public Vector3 startRotation3D { get; set; }
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
	}

	public class Collider2D : Behaviour
	{
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}

	public sealed class Light : Behaviour
	{
		public float intensity { get; set; } = 1;
		public Color color { get; set; } = Color.white;
	}

	public sealed class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; } = (TerrainData)Resources.Load("TerrainData", typeof(TerrainData));

		public Vector3 GetPosition()
		{
			return transform.position;
		}
	}

	public sealed class Animator : Behaviour
	{
		internal Dictionary<string, bool> _bools = new Dictionary<string, bool>();

		public void SetBool(string name, bool value)
		{
			_bools[name] = value;
		}

		public bool GetBool(string name)
		{
			bool value;
			return _bools.TryGetValue(name, out value) && value;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float volume { get; set; } = 1;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void Pause()
		{
			isPlaying = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
		}
	}

	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public RenderMode renderMode { get; set; }
		public float scaleFactor { get; set; } = 1;

		public static void ForceUpdateCanvases()
		{
		}
	}
}
