/*
 * Holds a user's id, name and technical-user flag; only the internal Create builds one, turning a
 * null name into empty.
 */
namespace DalsaNia.BasicClientServices
{
	public class UserTG
	{
		public long Id { get; private set; }

		public string Name { get; private set; }

		public bool IsTechnicalUser { get; private set; }

		private UserTG()
		{
		}

		internal static UserTG Create(long id, string name, bool isTechnicalUser)
		{
			return new UserTG
			{
				Id = id,
				Name = name ?? string.Empty,
				IsTechnicalUser = isTechnicalUser
			};
		}
	}
}
