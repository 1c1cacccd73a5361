/*
 * Pairs a user id with its private bytes so they can serve as an IMQChannelToken.
 */
using DalsaNia.CommonTypes.MessageNetworking;

namespace DalsaNia.BasicClientServices
{
	public class UserToken : IMQChannelToken
	{
		public long Id { get; private set; }

		public byte[] PrivateBytes { get; private set; }

		public UserToken(long id, byte[] privateBytes)
		{
			Id = id;
			PrivateBytes = privateBytes;
		}
	}
}
