// Plain stand-in of Unity (UnityEngine) for the Player: the base object, Instantiate, Destroy and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		static int _lastId;
		readonly int _id = ++_lastId;
		string _name = "";
		internal bool destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return _name;
		}

		internal virtual void SetName(string value)
		{
			_name = value ?? "";
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			if (IsNull(x) || IsNull(y))
				return IsNull(x) && IsNull(y);
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && destroyed;
		}

		public override int GetHashCode()
		{
			return _id;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		internal virtual Object CloneAsset()
		{
			// MemberwiseClone makes a shallow copy, so reference fields stay shared with the
			// original, unlike Unity, which duplicates the asset's serialized data.
			var copy = (Object)MemberwiseClone();
			copy.destroyed = false;
			copy.name = name + "(Clone)";
			return copy;
		}

		#region Instantiate

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, null, (position, rotation));
		}

		static Object Clone(Object original, Transform parent, (Vector3, Quaternion)? place)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
				return original.CloneAsset();
			var map = new Dictionary<Object, Object>();
			EngineHost.Defer();
			try
			{
				var copy = CloneTree(source, map);
				copy.name = source.name + "(Clone)";
				foreach (var pair in map)
				{
					if (pair.Key is Component c && !(c is Transform))
						CopyFields(c, (Component)pair.Value, map);
				}
				if (parent != null)
					copy.transform.SetParent(parent, false);
				else
				{
					copy.transform.position = source.transform.position;
					copy.transform.rotation = source.transform.rotation;
				}
				if (place.HasValue)
				{
					copy.transform.position = place.Value.Item1;
					copy.transform.rotation = place.Value.Item2;
				}
				return map[original];
			}
			finally
			{
				EngineHost.Resume();
			}
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name);
			go.active = source.active;
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.CopyLocal(source.transform);
			foreach (var c in source.components)
			{
				if (!(c is Transform))
					map[c] = go.AddComponent(c.GetType());
			}
			foreach (var child in source.transform.children)
				CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
			return go;
		}

		static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
		{
			var engine = typeof(Object).Assembly;
			for (var t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					if (t.Assembly != engine && !Serialized(f))
						continue;
					f.SetValue(target, Remap(f.GetValue(source), map));
				}
			}
			if (source is Behaviour b)
				((Behaviour)target).enabledField = b.enabledField;
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
				return false;
			var t = f.FieldType;
			if (t.IsArray)
				t = t.GetElementType();
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				t = t.GetGenericArguments()[0];
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
				|| t.IsValueType && t.Assembly == typeof(Object).Assembly
				|| t.IsSerializable && !t.IsInterface && !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object mapped;
			if (value is Object o)
				return map.TryGetValue(o, out mapped) ? mapped : o;
			if (value is UnityEventBase e)
				return e.Copy();
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				for (var i = 0; i < copy.Length; i++)
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list)
					copy.Add(Remap(item, map));
				return copy;
			}
			if (value is IDictionary dictionary && value.GetType().IsGenericType)
			{
				var copy = (IDictionary)Activator.CreateInstance(value.GetType());
				foreach (DictionaryEntry entry in dictionary)
					copy[entry.Key] = Remap(entry.Value, map);
				return copy;
			}
			return value;
		}

		#endregion

		public static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null) && !EngineHost.pendingDestroy.Contains(obj))
				EngineHost.pendingDestroy.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in EngineHost.AllObjects(false))
			{
				if (type.IsInstanceOfType(go))
					found.Add(go);
				found.AddRange(go.components.Where(c => type.IsInstanceOfType(c) && !c.destroyed));
			}
			return found.ToArray();
		}
	}
}
