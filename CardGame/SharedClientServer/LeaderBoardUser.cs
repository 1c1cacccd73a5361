/*
 * Fixed id and display name of a leaderboard user.
 */
namespace CardGame.SharedClientServer
{
	public class LeaderBoardUser
	{
		public LeaderBoardUser(long id, string name)
		{
			Id = id;
			Name = name;
		}

		public long Id { get; private set; }
		public string Name { get; private set; }
	}
}
