/*
 * Wraps the Facebook SDK's FB class for initialization, a read-permission login that asks for the
 * public profile and e-mail, and feed sharing. Login turns the SDK result into an FBLoginResult,
 * so callers only see the error text, the cancel flag and the token string.
 */
using System;
using Facebook.Unity;

namespace Assets.Scripts.UnityHelpers
{
    /// <summary>
    /// Facebook sign-in and sharing through the Facebook SDK.
    /// </summary>
    public static class FBHelper
    {
        public static bool IsSupported
        {
            get { return true; }
        }

        public static bool IsInitialized
        {
            get { return FB.IsInitialized; }
        }

        public static void Init()
        {
            FB.Init();
        }

        public static void Login(Action<FBLoginResult> callback)
        {
            // When the SDK result has no AccessToken, the token string is set to null rather than
            // failing.
            FB.LogInWithReadPermissions(new[] { "public_profile", "email" }, result => callback(new FBLoginResult
            {
                Error = result.Error,
                Cancelled = result.Cancelled,
                AccessToken = result.AccessToken == null ? null : result.AccessToken.TokenString
            }));
        }

        public static void FeedShare(Uri link, string description)
        {
            FB.FeedShare(link: link, linkDescription: description);
        }
    }
}
