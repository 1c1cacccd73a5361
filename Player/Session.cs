using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
	/// <summary>
	/// Does the engine's part of a run: builds scenes and prefabs from the tables, runs about 30
	/// frames a second of real time and carries out typed commands, one a line:
	/// click PATH, longpress PATH, doubleclick PATH, type PATH TEXT, key escape, wait SECONDS,
	/// dump [PATH], scene, quit. A PATH names an active object by the end of its full path; one with
	/// spaces is written in double quotes. A click reaches the scripts as a touch does: through the
	/// object's pointer handlers (UI buttons) and through Input and the raycast.
	/// </summary>
	public class Session
	{
		private const float FrameSeconds = 1 / 30f;

		private readonly TextWriter _output;
		private readonly Stopwatch _clock = Stopwatch.StartNew();
		private double _nextFrameAt;
		private bool _quit;

		public Session(TextWriter output)
		{
			_output = output;
		}

		public bool HasQuit
		{
			get { return _quit || EngineHost.QuitRequested; }
		}

		public void Start()
		{
			EngineHost.SceneBuilder = Scenes.Build;
			EngineHost.PrefabBuilder = Scenes.BuildPrefab;
			SceneManager.LoadScene("MainMenu");
			RunFrame();
		}

		/// <summary>
		/// Runs frames and the commands of the lines, one after another, until the game quits or the
		/// lines end.
		/// </summary>
		public void Run(BlockingCollection<string> lines)
		{
			IEnumerator command = null;
			while(!HasQuit)
			{
				string line;
				if(command == null && lines.TryTake(out line))
				{
					command = Execute(line).GetEnumerator();
				}
				if(command != null && !command.MoveNext())
				{
					command = null;
				}
				if(command == null && lines.IsCompleted)
				{
					break;
				}
				RunFrame();
			}
		}

		public void RunFrame()
		{
			var wait = _nextFrameAt - _clock.Elapsed.TotalSeconds;
			if(wait > 0)
			{
				Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			_nextFrameAt = Math.Max(_nextFrameAt, _clock.Elapsed.TotalSeconds - FrameSeconds) + FrameSeconds;
			EngineHost.RunFrame(FrameSeconds);
		}

		/// <summary>
		/// The steps of a command: each item is one frame.
		/// </summary>
		private IEnumerable<object> Execute(string line)
		{
			var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if(parts.Length == 0 || parts[0].StartsWith("#"))
			{
				return new object[0];
			}
			var argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
			switch(parts[0])
			{
				case "click":
					return Press(argument, 0, 1);
				case "longpress":
					return Press(argument, 1.2, 1);
				case "doubleclick":
					return Press(argument, 0, 2);
				case "type":
					return Type(argument);
				case "key":
					return Key(argument);
				case "wait":
					return Wait(double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture));
				case "dump":
					return Dump(argument);
				case "scene":
					_output.WriteLine(SceneManager.GetActiveScene().name);
					return new object[0];
				case "echo":
					_output.WriteLine(argument);
					return new object[0];
				case "quit":
					_quit = true;
					return new object[0];
				default:
					_output.WriteLine("Unknown command: " + parts[0]);
					return new object[0];
			}
		}

		private IEnumerable<object> Press(string path, double holdSeconds, int clicks)
		{
			var go = Find(ref path);
			if(go == null)
			{
				yield break;
			}

			var position = go.transform.position;
			var eventData = new PointerEventData(EventSystem.current);
			// The UI's pointer events come first in a frame, as the engine's event system runs
			// before the scripts' Update.
			for(int i = 0; i < clicks; i++)
			{
				EngineHost.SetPointer(position, true, go);
				Send<IPointerDownHandler>(go, h => h.OnPointerDown(eventData));
				yield return null;
				foreach(var frame in Wait(holdSeconds))
				{
					yield return frame;
				}
				EngineHost.SetPointer(position, false, go);
				Send<IPointerUpHandler>(go, h => h.OnPointerUp(eventData));
				Send<IPointerClickHandler>(go, h => h.OnPointerClick(eventData));
				yield return null;
				yield return null;
			}
			EngineHost.SetPointer(position, false, null);
		}

		private IEnumerable<object> Type(string argument)
		{
			var go = Find(ref argument);
			if(go == null)
			{
				yield break;
			}

			var inputField = go.GetComponent<InputField>();
			inputField.text = argument;
			inputField.onEndEdit.Invoke(argument);
			yield return null;
		}

		private IEnumerable<object> Key(string key)
		{
			KeyCode keyCode;
			if(!Enum.TryParse(key, true, out keyCode))
			{
				_output.WriteLine("Unknown key: " + key);
				yield break;
			}
			EngineHost.PressKey(keyCode);
			yield return null;
			yield return null;
		}

		private IEnumerable<object> Wait(double seconds)
		{
			var until = _clock.Elapsed.TotalSeconds + seconds;
			do
			{
				yield return null;
			}
			while(_clock.Elapsed.TotalSeconds < until);
		}

		private IEnumerable<object> Dump(string path)
		{
			if(path.Length == 0)
			{
				foreach(var root in EngineHost.RootObjects.Where(r => r.activeSelf))
				{
					Dump(root, 0);
				}
				yield break;
			}

			var go = Find(ref path);
			if(go != null)
			{
				Dump(go, 0);
			}
		}

		private void Dump(GameObject go, int depth)
		{
			var line = new StringBuilder(new string(' ', depth * 2)).Append(go.name);
			foreach(var text in go.GetComponents<Text>().Select(t => t.text).Concat(go.GetComponents<TextMesh>().Select(t => t.text)).Where(t => !string.IsNullOrEmpty(t)))
			{
				line.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
			}
			foreach(var inputField in go.GetComponents<InputField>())
			{
				line.Append(" [input \"").Append(inputField.text).Append("\"]");
			}
			foreach(var toggle in go.GetComponents<Toggle>())
			{
				line.Append(toggle.isOn ? " [on]" : " [off]");
			}
			if(go.GetComponents<Selectable>().Any(s => !s.interactable))
			{
				line.Append(" [disabled]");
			}
			foreach(var animator in go.GetComponents<Animator>())
			{
				line.Append(" [").Append(string.Join(", ", EngineHost.GetSetBools(animator))).Append(']');
			}
			_output.WriteLine(line);

			foreach(Transform child in go.transform)
			{
				if(child.gameObject.activeSelf)
				{
					Dump(child.gameObject, depth + 1);
				}
			}
		}

		/// <summary>
		/// The active object whose full path ends with the path at the start of the argument; the
		/// argument keeps what follows the path.
		/// </summary>
		private GameObject Find(ref string argument)
		{
			string path;
			if(argument.StartsWith("\""))
			{
				var end = argument.IndexOf('"', 1);
				path = argument.Substring(1, end - 1);
				argument = argument.Substring(end + 1).Trim();
			}
			else
			{
				var parts = argument.Split(new[] { ' ' }, 2);
				path = parts[0];
				argument = parts.Length > 1 ? parts[1] : string.Empty;
			}

			var suffix = "/" + path.TrimStart('/');
			var found = Active(EngineHost.RootObjects, "").FirstOrDefault(p => p.Key == suffix)
				.Value ?? Active(EngineHost.RootObjects, "").FirstOrDefault(p => p.Key.EndsWith(suffix)).Value;
			if(found == null)
			{
				_output.WriteLine("No active object at " + path);
			}
			return found;
		}

		private static IEnumerable<KeyValuePair<string, GameObject>> Active(IEnumerable<GameObject> objects, string parentPath)
		{
			foreach(var go in objects.Where(g => g.activeSelf))
			{
				var path = parentPath + "/" + go.name;
				yield return new KeyValuePair<string, GameObject>(path, go);
				foreach(var child in Active(go.transform.Cast<Transform>().Select(t => t.gameObject), path))
				{
					yield return child;
				}
			}
		}

		private static void Send<T>(GameObject go, Action<T> send)
		{
			foreach(var handler in go.GetComponents<MonoBehaviour>().OfType<T>().ToList())
			{
				try
				{
					send(handler);
				}
				catch(Exception ex)
				{
					UnityEngine.Debug.LogException(ex);
				}
			}
		}
	}
}
