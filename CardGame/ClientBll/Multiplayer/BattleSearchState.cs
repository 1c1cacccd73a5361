/*
 * Matchmaking progress: not searching, searching, or a battle found and waiting to be joined.
 */
namespace CardGame.ClientBll.Multiplayer
{
	public enum BattleSearchState
	{
		None,
		Searching,
		Found
	}
}
