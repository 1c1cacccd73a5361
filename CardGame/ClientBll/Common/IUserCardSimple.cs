using CardGame.BattleEngine;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// A user card's values without identity, e.g. a merge preview.
	/// </summary>
	public interface IUserCardSimple
	{
		int TemplateId { get; }
		int LocalLevel { get; }
		Rarities Rarity { get; }
		int MergeLevel { get; }
		/// <summary>-1 when the card has no perk.</summary>
		int PerkAbilityId { get; }
		int PointsToSpend { get; }
		bool EvolutionPending { get; }

		/// <summary>
		/// Points a hero has put on Strength, Intellect, Agility, Stamina or Luck; 0 otherwise.
		/// </summary>
		int GetSpentPoints(CardAttributes attribute);
	}
}
