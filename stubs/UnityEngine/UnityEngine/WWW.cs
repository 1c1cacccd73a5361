// Plain stand-in of Unity (UnityEngine) for the Player: WWW as a real HTTP request on a background task.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient _client = new HttpClient();
		volatile bool _done;
		byte[] _bytes;
		string _error;

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
				request.Content = new ByteArrayContent(postData);
			if (headers != null)
			{
				foreach (var header in headers)
				{
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
					{
						request.Content.Headers.Remove(header.Key);
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
			}
			Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (var response = await _client.SendAsync(request))
				{
					_bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
						_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				_bytes = new byte[0];
				_error = e.GetBaseException().Message;
			}
			finally
			{
				request.Dispose();
				_done = true;
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return _done; } }
		public byte[] bytes { get { return _done ? _bytes : null; } }
		public string error { get { return _done ? _error : null; } }
		public override bool keepWaiting { get { return !_done; } }

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		/// <summary>
		/// Does nothing here: the request keeps running, whereas Unity's Dispose aborts it.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
