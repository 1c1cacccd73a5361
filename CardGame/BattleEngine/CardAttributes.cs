/*
 * Card attributes; Defense, MaxHealth and LifeLimit are aliases that share another member's value.
 */
namespace CardGame.BattleEngine
{
	public enum CardAttributes
	{
		Attack = 1,
		Defence = 2,
		Defense = Defence,
		Health = 3,
		MaxHealth = Health,
		LifeLimit = Health,
		Strength = 4,
		Intellect = 5,
		Agility = 6,
		Stamina = 7,
		Luck = 8,
		CriticalChances = 9,
		RegenerateMana = 10
	}
}
