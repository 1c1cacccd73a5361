// Plain stand-in of Unity (UnityEngine) for the Player: time, screen and input as the host feeds them.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get { return EngineHost.deltaTime; } }
		public static float time { get { return EngineHost.time; } }
		public static int frameCount { get { return EngineHost.frameCount; } }
	}

	public static class Screen
	{
		public static int width { get { return EngineHost.screenWidth; } }
		public static int height { get { return EngineHost.screenHeight; } }
	}

	public enum TouchPhase
	{
		Began,
		Ended = 3,
		Canceled
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		Escape = 27
	}

	public static class Input
	{
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static Vector3 mousePosition { get { return EngineHost.pointer; } }
		public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }

		public static bool GetMouseButton(int button)
		{
			// Only the left button is tracked in this stub, so buttons 1 and 2 always read false,
			// unlike Unity, which reports each mouse button.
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
	}
}
