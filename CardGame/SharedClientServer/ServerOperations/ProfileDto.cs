using System;
using System.Collections.Generic;

namespace CardGame.SharedClientServer.ServerOperations
{
	/// <summary>
	/// A multiplayer profile; Spells: the count of each spell owned.
	/// </summary>
	public class ProfileDto
	{
		public string Name { get; set; }
		public int Coins { get; set; }
		public int BattlesWon { get; set; }
		public int BattlesDraw { get; set; }
		public int BattlesLost { get; set; }
		public int RemainingRestedBattles { get; set; }
		public DateTime NextRewardAt { get; set; }
		public List<UserCardDto> Cards { get; set; }
		public Dictionary<int, int> Spells { get; set; }
	}
}
