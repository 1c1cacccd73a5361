/*
 * Quest difficulty: MainQuest adds this value minus one to the quest level.
 */
namespace CardGame.ClientBll.SinglePlayer
{
	public enum MainQuestDifficulties
	{
		Easy = 1,
		Normal = 2,
		Hard = 3
	}
}
