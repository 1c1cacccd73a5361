/*
 * A static class that declares no members.
 */
namespace CardGame.BattleGrid
{
	public static class DebugHelper
	{
	}
}
