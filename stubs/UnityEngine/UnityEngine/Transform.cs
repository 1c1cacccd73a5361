// Plain stand-in of Unity (UnityEngine) for the Player: the object tree and plain position math.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform _parent;

		internal Transform()
		{
		}

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		public int childCount { get { return children.Count; } }
		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			return position + rotation * Vector3.Scale(lossyScale, point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			var s = lossyScale;
			var p = Quaternion.Inverse(rotation) * (point - position);
			return new Vector3(s.x == 0 ? 0 : p.x / s.x, s.y == 0 ? 0 : p.y / s.y, s.z == 0 ? 0 : p.z / s.z);
		}

		public void Rotate(Vector3 eulers)
		{
			localRotation = localRotation * Quaternion.Euler(eulers);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, _parent))
				return;
			var go = gameObject;
			var was = go.activeInHierarchy;
			Vector3 p = position, s = lossyScale;
			var r = rotation;
			if (_parent == null)
				EngineHost.roots.Remove(go);
			else
				_parent.children.Remove(this);
			_parent = parent;
			if (parent == null)
			{
				if (!go.asset)
					EngineHost.roots.Add(go);
			}
			else
			{
				parent.children.Add(this);
				SetAsset(go, parent.gameObject.asset);
			}
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
				var ps = _parent == null ? Vector3.one : _parent.lossyScale;
				localScale = new Vector3(ps.x == 0 ? s.x : s.x / ps.x, ps.y == 0 ? s.y : s.y / ps.y, ps.z == 0 ? s.z : s.z / ps.z);
			}
			if (was != go.activeInHierarchy)
				EngineHost.ActiveChanged(go, !was);
		}

		static void SetAsset(GameObject go, bool asset)
		{
			go.asset = asset;
			foreach (var child in go.transform.children)
				SetAsset(child.gameObject, asset);
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		/// <summary>
		/// Finds a child by path; the parts of the path the scene would hold and that are missing
		/// are created (not under a sealed object).
		/// </summary>
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0)
					continue;
				var next = t.Child(part);
				// Unity's Transform.Find gives null for a missing child rather than creating one.
				if (next == null)
				{
					if (t.gameObject.sealedChildren)
						return null;
					next = new GameObject(part).transform;
					next.SetParent(t, false);
				}
				t = next;
			}
			return t;
		}

		internal Transform FindExisting(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length > 0 && (t = t.Child(part)) == null)
					return null;
			}
			return t;
		}

		Transform Child(string name)
		{
			return children.Find(c => !c.destroyed && c.gameObject.name == name);
		}

		internal virtual void CopyLocal(Transform source)
		{
			localPosition = source.localPosition;
			localRotation = source.localRotation;
			localScale = source.localScale;
		}
	}

	public sealed class RectTransform : Transform
	{
		internal RectTransform()
		{
		}

		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

		public Rect rect
		{
			// Width and height come from sizeDelta alone; Unity's rect also adds the parent's size
			// times the anchor spread when anchorMin and anchorMax differ.
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}

		internal override void CopyLocal(Transform source)
		{
			base.CopyLocal(source);
			var s = source as RectTransform;
			sizeDelta = s.sizeDelta;
			pivot = s.pivot;
			anchorMin = s.anchorMin;
			anchorMax = s.anchorMax;
		}
	}
}
