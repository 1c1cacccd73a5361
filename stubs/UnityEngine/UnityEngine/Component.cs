// Plain stand-in of Unity (UnityEngine) for the Player: components, behaviours and MonoBehaviour.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		internal override string GetName()
		{
			return gameObject == null ? base.GetName() : gameObject.name;
		}

		internal override void SetName(string value)
		{
			if (gameObject == null)
				base.SetName(value);
			else
				gameObject.name = value;
		}

		public bool CompareTag(string tag)
		{
			return gameObject.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return gameObject.GetComponents<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return gameObject.GetComponentsInChildren<T>();
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledField = true;

		public bool enabled
		{
			get
			{
				return enabledField;
			}
			set
			{
				if (enabledField == value)
					return;
				enabledField = value;
				if (this is MonoBehaviour mb)
				{
					if (value)
						EngineHost.Activate(mb);
					else
						EngineHost.Deactivate(mb, false);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabledField && gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool onEnabled;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (destroyed || gameObject.asset || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (method == null)
				throw new MissingMethodException(GetType().Name, methodName);
			var coroutine = StartCoroutine((IEnumerator)method.Invoke(this, null));
			if (coroutine != null)
				coroutine.methodName = methodName;
			return coroutine;
		}

		public void StopAllCoroutines()
		{
			foreach (var c in EngineHost.coroutines.ToArray())
			{
				if (ReferenceEquals(c.owner, this))
					c.Stop();
			}
		}
	}
}
