using System.Collections.Generic;

namespace CardGame.BattleEngine
{
	/// <summary>
	/// What a unit is built from; GetAttributeValue gives the final Attack, Defence and Health.
	/// </summary>
	public interface IBattleUnitPrototype
	{
		int TemplateId { get; }
		Rarities Rarity { get; }
		int LocalLevel { get; }
		int MergeLevel { get; }
		/// <summary>-1 when the card has no perk.</summary>
		int PerkAbilityId { get; }
		IEnumerable<int> AbilityIds { get; }
		float GetAttributeValue(CardAttributes attribute);
	}
}
