/*
 * Which bonus a battle reward carries; None means no bonus.
 */
namespace CardGame.SharedClientServer
{
	public enum BattleRewardBonusType
	{
		None = 0,
		Experience = 1,
		Gold = 2,
		SilverCard = 3,
		GoldCard = 4
	}
}
