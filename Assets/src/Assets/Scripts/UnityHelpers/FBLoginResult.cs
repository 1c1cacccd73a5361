/*
 * Plain data for one login attempt as FBHelper.Login fills it.
 */
namespace Assets.Scripts.UnityHelpers
{
    public class FBLoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string AccessToken { get; set; }
    }
}
