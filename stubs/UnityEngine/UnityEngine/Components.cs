// Plain stand-in of Unity (UnityEngine) for the Player: engine components as plain state.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material _material;

		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		public Material material
		{
			get { return _material ?? (_material = new Material((Material)Resources.Load("Default-Material", typeof(Material)))); }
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
	}

	public class Collider : Component
	{
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}

	public sealed class Light : Behaviour
	{
		public float intensity { get; set; } = 1;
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
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
		}

		/// <summary>
		/// PlayOneShot has an empty body in this stub, so it plays nothing and leaves isPlaying
		/// unchanged, unlike Unity, which plays the given clip once through this source.
		/// </summary>
		public void PlayOneShot(AudioClip clip)
		{
		}
	}

	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public RenderMode renderMode { get; set; }

		public static void ForceUpdateCanvases()
		{
		}
	}
}
