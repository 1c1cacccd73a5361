/*
 * The round number, starting at 1 for the first round.
 */
namespace CardGame.BattleEngine.Changes
{
	public class BattleTurnDto
	{
		public int Turn { get; set; }
	}
}
