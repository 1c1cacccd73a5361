using CardGame.BattleEngine;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// The values of a card that is not a hero, e.g. a merge result.
	/// </summary>
	public class UserCardSimple : IUserCardSimple
	{
		public UserCardSimple(IUserCardSimple card)
		{
			TemplateId = card.TemplateId;
			LocalLevel = card.LocalLevel;
			Rarity = card.Rarity;
			MergeLevel = card.MergeLevel;
			PerkAbilityId = card.PerkAbilityId;
			EvolutionPending = card.EvolutionPending;
		}

		public int TemplateId { get; set; }
		public int LocalLevel { get; set; }
		public Rarities Rarity { get; set; }
		public int MergeLevel { get; set; }
		public int PerkAbilityId { get; set; }
		public int PointsToSpend { get { return 0; } }
		public bool EvolutionPending { get; set; }

		public int GetSpentPoints(CardAttributes attribute)
		{
			return 0;
		}
	}
}
