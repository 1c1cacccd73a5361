// Plain stand-in of Unity (UnityEngine) for the Player: the application, its paths and the log.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
		WSAPlayerX86 = 18,
		WSAPlayerX64 = 19,
		WSAPlayerARM = 20
	}

	public enum SystemLanguage
	{
		English = 10,
		Russian = 30
	}

	public enum LogType
	{
		Error,
		Exception = 4
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		/// <summary>
		/// Both platform and systemLanguage are fixed here, Android and English, whatever machine
		/// runs the stub.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		/// <summary>
		/// The folder named by CARDGAME_DATA_PATH, else PlayerData under the current directory.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				var path = Environment.GetEnvironmentVariable("CARDGAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
				path = Path.GetFullPath(path);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL " + url);
		}

		public static void Quit()
		{
			// Only the host's flag is set; Unity's Quit ends the player, though the Editor ignores
			// it.
			EngineHost.QuitRequested = true;
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			Console.Error.WriteLine(type + ": " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
			var handler = logMessageReceived;
			if (handler != null)
				handler(condition, stackTrace, type);
		}
	}

	public static class Debug
	{
		public static void LogError(object message)
		{
			Application.Log(message + "", "", LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Application.Log(exception.GetType().FullName + ": " + exception.Message, exception.StackTrace, LogType.Exception);
		}
	}
}
