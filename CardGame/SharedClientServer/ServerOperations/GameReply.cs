using System.Collections.Generic;
using CardGame.ClientBll.Multiplayer;

namespace CardGame.SharedClientServer.ServerOperations
{
	/// <summary>
	/// A reply's body; each reply fills the members it answers. Coins: an invitation reward.
	/// </summary>
	public class GameReply
	{
		public ProfileDto Profile { get; set; }
		public List<ChestItemDto> Chest { get; set; }
		public int Coins { get; set; }
		public LeaderBoard LeaderBoard { get; set; }
		public List<UserOperationDto> Operations { get; set; }
		public BattleSearchState SearchState { get; set; }
		public long BattleId { get; set; }
		public List<BattleChangeDto> Changes { get; set; }
		public BattleRewardDto Reward { get; set; }
	}
}
