// Plain stand-in of the Unity Ads SDK (UnityEngine.Advertisements) for the Player: an ad is always ready and reports Finished.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
		public string gamerSid { get; set; }
	}

	public static class Advertisement
	{
		public static bool isSupported { get { return true; } }
		public static bool isInitialized { get { return true; } }

		public static void Initialize(string gameId, bool testMode)
		{
		}

		public static bool IsReady()
		{
			return true;
		}

		public static bool IsReady(string placementId)
		{
			return true;
		}

		public static void Show()
		{
			Show(null, null);
		}

		public static void Show(string placementId)
		{
			Show(placementId, null);
		}

		/// <summary>
		/// Reports Finished on the next frame.
		/// </summary>
		public static void Show(string placementId, ShowOptions showOptions)
		{
			if (showOptions != null && showOptions.resultCallback != null)
				EngineHost.NextFrame(() => showOptions.resultCallback(ShowResult.Finished));
		}
	}
}
