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
				var camera = cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
				if (camera != null)
					return camera;
				var go = new GameObject("Main Camera");
				go.tag = "MainCamera";
				go.transform.position = new Vector3(0, 1, -10);
				return go.AddComponent<Camera>();
			}
		}

		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5;
		public float fieldOfView { get; set; } = 60;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000;
		public Color backgroundColor { get; set; }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return pixelWidth / (float)pixelHeight; } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var local = new Vector3((position.x / pixelWidth - 0.5f) * 2 * orthographicSize * aspect, (position.y / pixelHeight - 0.5f) * 2 * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / (2 * orthographicSize * aspect) + 0.5f) * pixelWidth, (local.y / (2 * orthographicSize) + 0.5f) * pixelHeight, local.z);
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

		public Vector3 GetPoint(float distance)
		{
			return origin + direction * distance;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }

		public static implicit operator bool(RaycastHit2D hit)
		{
			return hit.collider != null;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			var target = EngineHost.PointerHit();
			hitInfo = target == null ? default(RaycastHit) : new RaycastHit { collider = target.GetComponent<Collider>(), point = target.transform.position, distance = Vector3.Distance(ray.origin, target.transform.position) };
			return target != null;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(ray, out hitInfo);
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			RaycastHit hit;
			return Raycast(ray, out hit) ? new[] { hit } : new RaycastHit[0];
		}
	}

	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			var target = EngineHost.PointerHit();
			return target == null ? default(RaycastHit2D) : new RaycastHit2D { collider = target.GetComponent<Collider2D>(), point = origin };
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
		{
			return Raycast(origin, direction);
		}

		public static RaycastHit2D GetRayIntersection(Ray ray)
		{
			return Raycast(ray.origin, ray.direction);
		}

		public static Collider2D OverlapPoint(Vector2 point)
		{
			return Raycast(point, Vector2.zero).collider;
		}
	}
}
