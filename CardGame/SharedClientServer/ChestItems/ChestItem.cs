/*
 * Base of chest items; each subclass returns a fixed Type.
 */
namespace CardGame.SharedClientServer.ChestItems
{
	public abstract class ChestItem
	{
		public abstract ChestItemTypes Type { get; }
	}
}
