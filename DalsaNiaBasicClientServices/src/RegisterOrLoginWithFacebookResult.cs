/*
 * Outcome of the Facebook sign-in: either a logged-in ClientTG, or only the email when the server
 * returned no user id.
 */
namespace DalsaNia.BasicClientServices
{
	public class RegisterOrLoginWithFacebookResult
	{
		public ClientTG ClientTG { get; private set; }
		public string Email { get; private set; }
		
		public RegisterOrLoginWithFacebookResult(ClientTG clientTG)
		{
			ClientTG = clientTG;
		}

		public RegisterOrLoginWithFacebookResult(string email)
		{
			Email = email;
		}
	}
}
