/*
 * Fetches one user through GetUsersByIds; returns null when no match comes back.
 */
using System.Linq;

namespace DalsaNia.BasicClientServices
{
	public static class ClientTGExtensions
	{
		public static UserTG GetUserById(this ClientTG client, long userId)
		{
			return client.GetUsersByIds(new [] { userId }).FirstOrDefault();
		}
	}
}
