// Plain stand-in of Unity (UnityEngine) for the Player: time, screen and input as the host feeds them.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch _clock = Stopwatch.StartNew();

		public static float deltaTime { get { return EngineHost.deltaTime; } }
		public static float time { get { return EngineHost.time; } }
		public static float unscaledDeltaTime { get { return EngineHost.unscaledDeltaTime; } }
		public static float unscaledTime { get { return EngineHost.unscaledTime; } }
		public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }
		public static int frameCount { get { return EngineHost.frameCount; } }

		public static float timeScale
		{
			get { return EngineHost.timeScale; }
			set { EngineHost.timeScale = value; }
		}
	}

	public static class Screen
	{
		public static int width { get { return EngineHost.screenWidth; } }
		public static int height { get { return EngineHost.screenHeight; } }
		public static float dpi { get { return 96; } }
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public static class Input
	{
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static bool mousePresent { get { return true; } }
		public static bool touchSupported { get { return false; } }
		public static Vector3 mousePosition { get { return EngineHost.pointer; } }
		public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }

		public static Touch GetTouch(int index)
		{
			throw new System.ArgumentException("Index out of bounds.");
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && EngineHost.pressed;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && EngineHost.downFrame == EngineHost.frameCount;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && EngineHost.upFrame == EngineHost.frameCount;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			int frame;
			return EngineHost.keyFrames.TryGetValue(key, out frame) && frame == EngineHost.frameCount;
		}

		public static bool GetKey(KeyCode key)
		{
			return GetKeyDown(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return GetKeyDown(key);
		}

		public static float GetAxis(string axisName)
		{
			return 0;
		}
	}
}
