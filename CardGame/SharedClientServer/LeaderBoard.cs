/*
 * Holds the user's rating and position together with the entries. The constructor copies the
 * entries into an array, so later changes to the source sequence do not show.
 */
using System.Collections.Generic;
using System.Linq;

namespace CardGame.SharedClientServer
{
	public class LeaderBoard
	{
		public LeaderBoard(double rating, int position, IEnumerable<LeaderBoardEntry> entries)
		{
			Rating = rating;
			Position = position;
			Entries = entries.ToArray();
		}

		public double Rating { get; private set; }
		/// <summary>Zero-based; negative when the user is not ranked.</summary>
		public int Position { get; private set; }
		public IEnumerable<LeaderBoardEntry> Entries { get; private set; }
	}
}
