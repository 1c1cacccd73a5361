/*
 * Flattens a BattleReward into plain settable fields and rebuilds it, carrying the bonus card and
 * ability by id.
 */
namespace CardGame.SharedClientServer.ServerOperations
{
	/// <summary>
	/// A BattleReward, its bonus card and spell by id (0 for none).
	/// </summary>
	public class BattleRewardDto
	{
		public int Experience { get; set; }
		public int Coins { get; set; }
		public BattleRewardBonusType BonusType { get; set; }
		public int BonusExperience { get; set; }
		public int BonusCoins { get; set; }
		public int BonusCardId { get; set; }
		public int BonusAbilityId { get; set; }
		public int RestedExperianceBonus { get; set; }

		public static BattleRewardDto From(BattleReward reward)
		{
			return new BattleRewardDto
			{
				Experience = reward.Experience,
				Coins = reward.Coins,
				BonusType = reward.BonusType,
				BonusExperience = reward.BonusExperience,
				BonusCoins = reward.BonusCoins,
				BonusCardId = reward.BonusCard == null ? 0 : reward.BonusCard.Id,
				BonusAbilityId = reward.BonusAbility == null ? 0 : reward.BonusAbility.Id,
				RestedExperianceBonus = reward.RestedExperianceBonus
			};
		}

		public BattleReward ToReward()
		{
			// Neither catalogue has id 0, so GetById turns 0 back into a null bonus card or
			// ability.
			return new BattleReward(Experience, Coins, BonusType, BonusExperience, BonusCoins, CardTemplate.GetById(BonusCardId),
				AbilityTemplate.GetById(BonusAbilityId), RestedExperianceBonus);
		}
	}
}
