/*
 * Pairs a leaderboard user with their rating; both stay fixed after construction.
 */
namespace CardGame.SharedClientServer
{
	public class LeaderBoardEntry
	{
		public LeaderBoardEntry(LeaderBoardUser user, double rating)
		{
			User = user;
			Rating = rating;
		}

		public LeaderBoardUser User { get; private set; }
		public double Rating { get; private set; }
	}
}
