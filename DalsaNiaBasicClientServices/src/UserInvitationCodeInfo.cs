namespace DalsaNia.BasicClientServices
{
	/// <summary>
	/// Result of an invitation-code lookup, created only within this assembly.
	/// </summary>
	public class UserInvitationCodeInfo
	{
		//
		// Constructor
		//

		internal UserInvitationCodeInfo(string code, long? invitedBy)
		{
			Code = code;
			InvitedBy = invitedBy;
		}

		//
		// Public properties
		//

		/// <summary>
		/// Gets the code of this invitation info.
		/// </summary>
		public string Code { get; private set; }

		/// <summary>
		/// Gets an Id of the user who invited this user, or null.
		/// </summary>
		public long? InvitedBy { get; internal set; }
	}
}
