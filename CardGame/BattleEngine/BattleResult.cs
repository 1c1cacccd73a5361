/*
 * Battle outcome; it stays None until the battle finishes.
 */
namespace CardGame.BattleEngine
{
	public enum BattleResult
	{
		None,
		TopWon,
		BottomWon,
		Draw
	}
}
