// Plain stand-in of the Unity Ads SDK (UnityEngine.Advertisements) for the Player: an ad is always ready and reports
// Finished. As the ad network's server callback does, a finished view with a gamerSid is reported to the game's
// server at CARDGAME_SERVICES_URL (service Ads.RewardView), which credits the user it names.
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Finished = 2
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
		public string gamerSid { get; set; }
	}

	public static class Advertisement
	{
		public static bool IsReady()
		{
			return true;
		}

		/// <summary>
		/// Reports the view to the server, then Finished on the next frame.
		/// </summary>
		public static void Show(string placementId, ShowOptions showOptions)
		{
			var url = Environment.GetEnvironmentVariable("CARDGAME_SERVICES_URL");
			if (url != null && showOptions.gamerSid != null)
			{
				using (var client = new HttpClient())
				{
					var body = JsonSerializer.Serialize(new { GamerSid = showOptions.gamerSid });
					client.Send(new HttpRequestMessage(HttpMethod.Post, url + "Ads.RewardView") { Content = new StringContent(body, Encoding.UTF8) });
				}
			}
			if (showOptions.resultCallback != null)
				EngineHost.NextFrame(() => showOptions.resultCallback(ShowResult.Finished));
		}
	}
}
