// Plain stand-in of Unity (UnityEngine) for the Player: game objects, their components and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		static readonly Dictionary<Type, Type> _defaults = new Dictionary<Type, Type>
		{
			{ typeof(Renderer), typeof(MeshRenderer) },
			{ typeof(Collider), typeof(BoxCollider) },
			{ typeof(Graphic), typeof(Image) },
		};

		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool asset;
		internal bool keep;
		internal bool sealedChildren;
		readonly Transform _transform;

		public GameObject()
			: this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			// Every object gets a RectTransform in this stub, unlike Unity, where only UI objects
			// carry one and other objects have a plain Transform.
			_transform = new RectTransform();
			_transform.gameObject = this;
			components.Add(_transform);
			EngineHost.roots.Add(this);
		}

		public GameObject(string name, params Type[] components)
			: this(name)
		{
			foreach (var type in components)
			{
				if (!typeof(Transform).IsAssignableFrom(type))
					AddComponent(type);
			}
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public bool activeInHierarchy
		{
			get { return active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			var was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy)
				EngineHost.ActiveChanged(this, value);
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		#region components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
				return _transform;
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			EngineHost.Register(c);
			return c;
		}

		/// <summary>
		/// An engine component the scene object would carry is added when missing; a script gives null.
		/// </summary>
		internal Component Auto(Type type)
		{
			Type add;
			if (!_defaults.TryGetValue(type, out add))
				add = type;
			if (add.Assembly != typeof(GameObject).Assembly || add.IsAbstract || !typeof(Component).IsAssignableFrom(add)
				|| add == typeof(Component) || add == typeof(Behaviour) || add == typeof(MonoBehaviour))
				return null;
			return AddComponent(add);
		}

		Component Get(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			// A missing engine component is made on demand in this stub, unlike Unity, whose
			// GetComponent gives null when the object has no such component.
			return Get(type) ?? Auto(type);
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
			if (found == null && !GetComponentsInChildren<T>(true).Any())
				found = (T)(object)Auto(typeof(T));
			return found;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return new T[0];
			return EngineHost.Tree(this, includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
		}

		#endregion

		#region Find

		/// <summary>
		/// Finds an active object by name or path; a path the scene would hold and that does not
		/// exist yet is created (an existing but inactive object gives null, as in Unity).
		/// </summary>
		public static GameObject Find(string name)
		{
			var rooted = name.StartsWith("/");
			var parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				return null;
			var rest = string.Join("/", parts.Skip(1));
			var found = Match(parts[0], rooted, rest, false);
			if (found != null)
				return found;
			if (Match(parts[0], rooted, rest, true) != null)
				return null;
			var first = Match(parts[0], rooted, "", false);
			if (first == null)
			{
				if (Match(parts[0], rooted, "", true) != null)
					return null;
				first = new GameObject(parts[0]);
			}
			return rest.Length == 0 ? first : first.transform.Find(rest).gameObject;
		}

		static GameObject Match(string first, bool rooted, string rest, bool includeInactive)
		{
			var candidates = rooted
				? EngineHost.roots.Where(r => !r.destroyed && !r.asset && (includeInactive || r.active))
				: EngineHost.AllObjects(includeInactive);
			foreach (var go in candidates.Where(g => g.name == first))
			{
				var t = rest.Length == 0 ? go.transform : go.transform.FindExisting(rest);
				if (t != null && (includeInactive || t.gameObject.activeInHierarchy))
					return t.gameObject;
			}
			return null;
		}


		#endregion
	}
}
