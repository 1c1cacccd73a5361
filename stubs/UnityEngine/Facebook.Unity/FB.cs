// Plain stand-in of the Facebook SDK (Facebook.Unity) for the Player: no Facebook is reached. A sign-in
// always succeeds with the token "fb-<user name of this machine>"; a share prints its link.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result);

	public class AccessToken
	{
		public string TokenString { get; internal set; }
	}

	public interface ILoginResult
	{
		string Error { get; }
		bool Cancelled { get; }
		AccessToken AccessToken { get; }
	}

	public interface IShareResult
	{
	}

	public static class FB
	{
		private class Result : ILoginResult, IShareResult
		{
			public string Error { get; set; }
			public bool Cancelled { get; set; }
			public AccessToken AccessToken { get; set; }
		}

		public static bool IsInitialized { get; private set; }

		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			var token = new AccessToken { TokenString = "fb-" + Environment.UserName };
			if (callback != null)
				callback(new Result { AccessToken = token });
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			Console.WriteLine("FeedShare {0} {1}", link, linkDescription);
			if (callback != null)
				callback(new Result());
		}
	}
}
