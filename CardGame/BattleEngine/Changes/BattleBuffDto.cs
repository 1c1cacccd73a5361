namespace CardGame.BattleEngine.Changes
{
	/// <summary>
	/// A buff or debuff: BuffId is the ability whose effect it is, CasterAbilityId the casting ability (0 for perks and
	/// weather). Turns: the holder's turns left (-1 for the whole battle). Attack, RangedAttack and Defence add to the
	/// holder's; Health ticks at each round's start; Miss adds to the chance that hits on the holder miss.
	/// </summary>
	public class BattleBuffDto
	{
		public int BuffId { get; set; }
		public int CasterAbilityId { get; set; }
		public int Turns { get; set; }
		public float Attack { get; set; }
		public float RangedAttack { get; set; }
		public float Defence { get; set; }
		public int Health { get; set; }
		public float Miss { get; set; }
		public bool Stun { get; set; }

		public BattleBuffDto Clone()
		{
			return (BattleBuffDto)MemberwiseClone();
		}
	}
}
