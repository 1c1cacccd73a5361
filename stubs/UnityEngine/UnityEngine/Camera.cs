// Plain stand-in of Unity (UnityEngine) for the Player: camera math and raycasts that hit the object the host points at.
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				var cameras = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
				// Unity gives null without an enabled MainCamera-tagged camera; here any enabled
				// camera serves, else one is made.
				var camera = cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
				if (camera != null)
					return camera;
				var go = new GameObject("Main Camera");
				go.tag = "MainCamera";
				go.transform.position = new Vector3(0, 1, -10);
				return go.AddComponent<Camera>();
			}
		}

		public float orthographicSize { get; set; } = 5;
		public float nearClipPlane { get; set; } = 0.3f;
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return pixelWidth / (float)pixelHeight; } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var local = new Vector3((position.x / pixelWidth - 0.5f) * 2 * orthographicSize * aspect, (position.y / pixelHeight - 0.5f) * 2 * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
		}
	}

	public struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}

		public Vector3 origin { get; set; }
		public Vector3 direction { get; set; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			// The ray's path is ignored; the hit is the host's pointed object, not Unity's
			// collider test.
			var target = EngineHost.PointerHit();
			hitInfo = target == null ? default(RaycastHit) : new RaycastHit { collider = target.GetComponent<Collider>(), point = target.transform.position, distance = Vector3.Distance(ray.origin, target.transform.position) };
			return target != null;
		}
	}
}
