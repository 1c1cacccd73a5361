// Plain stand-in of Unity (UnityEngine) for the Player: the host side the Player drives (frames, input, scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<Component> _awakeQueue = new List<Component>();
		static readonly List<Action> _nextFrame = new List<Action>();
		static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
		static int _deferDepth;
		static AsyncOperation _loadingOperation;
		static string _loadingScene;
		static AsyncOperation _activatingOperation;

		internal static string pendingScene;
		internal static string activeScene = "";
		internal static float time, deltaTime, unscaledTime, unscaledDeltaTime, timeScale = 1;
		internal static int frameCount;
		internal static Vector3 pointer;
		internal static bool pressed;
		internal static int downFrame = -1, upFrame = -1;
		internal static GameObject pointerTarget;
		internal static readonly Dictionary<KeyCode, int> keyFrames = new Dictionary<KeyCode, int>();
		internal static int screenWidth = 1280, screenHeight = 720;

		/// <summary>
		/// Builds the named scene's objects; called once the old scene's objects are gone.
		/// </summary>
		public static Action<string> SceneBuilder { get; set; }

		/// <summary>
		/// Fills a prefab placeholder that Resources.Load made (path, prefab), e.g. with its scripts.
		/// </summary>
		public static Action<string, GameObject> PrefabBuilder { get; set; }

		public static bool QuitRequested { get; internal set; }

		public static IEnumerable<GameObject> RootObjects
		{
			get { return roots.Where(g => !g.destroyed).ToArray(); }
		}

		/// <summary>
		/// One frame: time, next-frame callbacks, Start, Update, coroutines, destroys, a scene load.
		/// </summary>
		public static void RunFrame(float deltaTime)
		{
			frameCount++;
			unscaledDeltaTime = deltaTime;
			unscaledTime += deltaTime;
			EngineHost.deltaTime = deltaTime * timeScale;
			time += EngineHost.deltaTime;

			Action[] actions;
			lock (_nextFrame)
			{
				actions = _nextFrame.ToArray();
				_nextFrame.Clear();
			}
			foreach (var action in actions)
				action();

			var started = true;
			while (started)
			{
				started = false;
				foreach (var mb in behaviours.ToArray())
				{
					if (mb.onEnabled && !mb.started && !mb.destroyed)
					{
						mb.started = true;
						started = true;
						Send(mb, "Start");
					}
				}
			}
			foreach (var mb in behaviours.ToArray())
			{
				if (mb.started && mb.onEnabled && !mb.destroyed)
					Send(mb, "Update");
			}
			Coroutine.RunAll();
			EndOfFrame();
		}

		/// <summary>
		/// The mouse position and left button for the next frame, and the object raycasts hit there.
		/// </summary>
		public static void SetPointer(Vector3 screenPosition, bool pressed, GameObject target)
		{
			pointer = screenPosition;
			if (pressed != EngineHost.pressed)
			{
				if (pressed)
					downFrame = frameCount + 1;
				else
					upFrame = frameCount + 1;
			}
			EngineHost.pressed = pressed;
			pointerTarget = target;
		}

		public static void PressKey(KeyCode key)
		{
			keyFrames[key] = frameCount + 1;
		}

		/// <summary>
		/// The names of the animator's bools that are set, for the Player's dump.
		/// </summary>
		public static IEnumerable<string> GetSetBools(Animator animator)
		{
			return animator._bools.Where(b => b.Value).Select(b => b.Key).ToArray();
		}

		/// <summary>
		/// Marks an object whose children the scripts make (a list of clones): Find of a missing
		/// child there gives null, as in Unity, instead of making it.
		/// </summary>
		public static void Seal(GameObject go)
		{
			go.sealedChildren = true;
		}

		internal static void NextFrame(Action action)
		{
			lock (_nextFrame)
				_nextFrame.Add(action);
		}

		internal static GameObject PointerHit()
		{
			var target = pointerTarget;
			return target != null && target.activeInHierarchy ? target : null;
		}

		internal static IEnumerable<GameObject> AllObjects(bool includeInactive)
		{
			foreach (var root in roots.ToArray())
			{
				foreach (var go in Tree(root, includeInactive))
					yield return go;
			}
		}

		internal static IEnumerable<GameObject> Tree(GameObject go, bool includeInactive)
		{
			if (go.destroyed || !includeInactive && !go.activeSelf)
				yield break;
			yield return go;
			foreach (var child in go.transform.children.ToArray())
			{
				foreach (var item in Tree(child.gameObject, includeInactive))
					yield return item;
			}
		}

		#region life cycle

		internal static void Defer()
		{
			_deferDepth++;
		}

		internal static void Resume()
		{
			if (--_deferDepth > 0)
				return;
			while (_awakeQueue.Count > 0)
			{
				var queued = _awakeQueue.ToArray();
				_awakeQueue.Clear();
				foreach (var c in queued)
					Activate(c);
			}
		}

		internal static void Register(Component c)
		{
			if (c is MonoBehaviour mb)
				behaviours.Add(mb);
			Activate(c);
		}

		internal static void Activate(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null || mb.destroyed || mb.gameObject.asset || !mb.gameObject.activeInHierarchy)
				return;
			if (_deferDepth > 0)
			{
				if (!_awakeQueue.Contains(c))
					_awakeQueue.Add(c);
				return;
			}
			if (!mb.awoken)
			{
				mb.awoken = true;
				Send(mb, "Awake");
			}
			if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.onEnabled = true;
				Send(mb, "OnEnable");
			}
		}

		internal static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
		{
			if (stopCoroutines)
				mb.StopAllCoroutines();
			if (mb.onEnabled)
			{
				mb.onEnabled = false;
				Send(mb, "OnDisable");
			}
		}

		internal static void ActiveChanged(GameObject go, bool on)
		{
			if (go.asset)
				return;
			foreach (var c in go.components.ToArray())
			{
				if (on)
					Activate(c);
				else if (c is MonoBehaviour mb)
					Deactivate(mb, true);
			}
			foreach (var child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
					ActiveChanged(child.gameObject, on);
			}
		}

		internal static void Send(MonoBehaviour mb, string message)
		{
			var key = (mb.GetType(), message);
			MethodInfo method;
			if (!_messages.TryGetValue(key, out method))
			{
				for (var t = mb.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				_messages[key] = method;
			}
			if (method == null)
				return;
			try
			{
				if (method.Invoke(mb, null) is IEnumerator routine)
					mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		#endregion

		#region end of frame

		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed)
				return;
			if (o is GameObject go)
			{
				var parent = go.transform.parent;
				Kill(go);
				if (!ReferenceEquals(parent, null))
					parent.children.Remove(go.transform);
				else
					roots.Remove(go);
			}
			else if (o is Component c)
			{
				// Destroying a Transform is silently ignored in this stub, unlike Unity, which
				// logs an error saying that destroying the transform component is not allowed.
				if (c is Transform)
					return;
				Kill(c);
				c.gameObject.components.Remove(c);
			}
			else
				o.destroyed = true;
		}

		static void Kill(GameObject go)
		{
			foreach (var c in go.components.ToArray())
				Kill(c);
			go.destroyed = true;
			foreach (var child in go.transform.children.ToArray())
				Kill(child.gameObject);
		}

		static void Kill(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				Deactivate(mb, true);
				if (mb.awoken)
					Send(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		internal static void LoadScene(string name, AsyncOperation operation)
		{
			if (operation == null)
				pendingScene = name;
			else
			{
				_loadingScene = name;
				_loadingOperation = operation;
			}
		}

		static void EndOfFrame()
		{
			while (pendingDestroy.Count > 0)
			{
				var list = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (var o in list)
					DestroyNow(o);
			}
			if (_loadingOperation != null && pendingScene == null)
			{
				// Scene loading takes no real work in this stub: progress jumps to 0.9 after one
				// frame, and the scene switches at the end of the next frame once activation is
				// allowed, unlike Unity, which raises progress over as many frames as the load
				// needs.
				if (_loadingOperation.progress < 0.9f)
					_loadingOperation.progress = 0.9f;
				else if (_loadingOperation.allowSceneActivation)
				{
					pendingScene = _loadingScene;
					_activatingOperation = _loadingOperation;
					_loadingOperation = null;
				}
			}
			if (pendingScene == null)
				return;
			var name = pendingScene;
			pendingScene = null;
			foreach (var root in roots.ToArray())
			{
				if (!root.keep)
					DestroyNow(root);
			}
			activeScene = name;
			Defer();
			try
			{
				if (SceneBuilder != null)
					SceneBuilder(name);
			}
			finally
			{
				Resume();
			}
			if (_activatingOperation != null)
			{
				_activatingOperation.progress = 1;
				_activatingOperation.isDone = true;
				_activatingOperation = null;
			}
			SceneManager.RaiseSceneLoaded();
		}

		#endregion
	}
}
