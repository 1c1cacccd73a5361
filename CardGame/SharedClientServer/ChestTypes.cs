/*
 * Chest kinds; only Standard exists, and the chest purchase uses it.
 */
namespace CardGame.SharedClientServer
{
	public enum ChestTypes
	{
		Standard = 1
	}
}
