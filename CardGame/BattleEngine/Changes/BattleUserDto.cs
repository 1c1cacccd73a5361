/*
 * The id and display name of a battle user, sent in snapshots.
 */
namespace CardGame.BattleEngine.Changes
{
	public class BattleUserDto
	{
		public long UserId { get; set; }
		public string Name { get; set; }
	}
}
