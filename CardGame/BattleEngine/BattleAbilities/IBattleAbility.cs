/*
 * An ability's id, and whether each cast uses up its stock for the owner.
 */
namespace CardGame.BattleEngine.BattleAbilities
{
	public interface IBattleAbility
	{
		int Id { get; }
		bool IsConsumable { get; }
	}
}
