using System.Collections.Generic;

namespace CardGame.BattleEngine
{
	/// <summary>
	/// A battle's player: the hero of its units gets the spells (consumable abilities) of the hero's class it owns.
	/// </summary>
	public interface IBattleUser
	{
		long Id { get; }
		string Name { get; }
		IEnumerable<int> ConsumableAbilityIds { get; }
		int GetConsumableAbilityCount(int abilityId);
	}
}
