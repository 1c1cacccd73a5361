/*
 * One queued battle event; TypeId tells which change class it is.
 */
namespace CardGame.BattleEngine.Changes
{
	public interface IBattleChange
	{
		BattleChangeTypes TypeId { get; }
	}
}
