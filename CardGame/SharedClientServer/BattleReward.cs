using System.Linq;
using CardGame.BattleEngine;
using DalsaNia.CommonTypes;

namespace CardGame.SharedClientServer
{
	public class BattleReward
	{
		public BattleReward(int experience, int coins, BattleRewardBonusType bonusType, int bonusExperience, int bonusCoins,
			CardTemplate bonusCard, AbilityTemplate bonusAbility, int restedExperianceBonus)
		{
			Experience = experience;
			Coins = coins;
			BonusType = bonusType;
			BonusExperience = bonusExperience;
			BonusCoins = bonusCoins;
			BonusCard = bonusCard;
			BonusAbility = bonusAbility;
			RestedExperianceBonus = restedExperianceBonus;
		}

		public int Experience { get; private set; }
		public int Coins { get; private set; }
		public BattleRewardBonusType BonusType { get; private set; }
		public int BonusExperience { get; private set; }
		public int BonusCoins { get; private set; }
		public CardTemplate BonusCard { get; private set; }
		public AbilityTemplate BonusAbility { get; private set; }
		public int RestedExperianceBonus { get; private set; }

		/// <summary>
		/// The reward of a battle at the given level: a loss gives a little and no bonus; a win may add a bonus:
		/// extra experience or coins, a spell of the hero's class (silver) or a base card of the hero's race (gold).
		/// A rested battle (multiplayer) adds the base experience again, and takes the Experience bonus, which shows it.
		/// </summary>
		public static BattleReward Create(bool isWinner, int level, Races race, CardClasses heroClass, bool rested = false)
		{
			if(!isWinner)
			{
				return new BattleReward(5 + level, 5 * level, rested ? BattleRewardBonusType.Experience : BattleRewardBonusType.None, 0, 0, null, null, rested ? 5 + level : 0);
			}

			int experience = 20 + 5 * level;
			int coins = 20 + 10 * level;
			var bonusType = rested ? BattleRewardBonusType.Experience : ProbabilityHelper.Pick(new[]
			{
				new ProbabilityHelperItem<BattleRewardBonusType>(BattleRewardBonusType.None, 40),
				new ProbabilityHelperItem<BattleRewardBonusType>(BattleRewardBonusType.Experience, 20),
				new ProbabilityHelperItem<BattleRewardBonusType>(BattleRewardBonusType.Gold, 20),
				new ProbabilityHelperItem<BattleRewardBonusType>(BattleRewardBonusType.SilverCard, 15),
				new ProbabilityHelperItem<BattleRewardBonusType>(BattleRewardBonusType.GoldCard, 5)
			}, BattleRewardBonusType.None, true);

			return new BattleReward(experience, coins, bonusType,
				bonusType == BattleRewardBonusType.Experience ? experience / 2 : 0,
				bonusType == BattleRewardBonusType.Gold ? coins / 2 : 0,
				bonusType == BattleRewardBonusType.GoldCard ? CardTemplate.GetAll().First(t => t.Race == race && !t.IsHero && !t.IsEvolved) : null,
				bonusType == BattleRewardBonusType.SilverCard ? AbilityTemplate.GetById(AbilityTemplate.GetRandomSpellIds(heroClass, 1).First()) : null,
				rested ? experience : 0);
		}
	}
}
