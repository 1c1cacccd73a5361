using System.Collections.Generic;
using CardGame.BattleEngine;
using CardGame.SharedClientServer;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// An owned card. Experience is cumulative. The changes may throw: a hero is neither sold nor upgraded, an upgrade
	/// needs coins, LevelUp takes Template.EvolvesTo1 or EvolvesTo2 while EvolutionPending, SpendPoints is a hero's.
	/// </summary>
	public interface IUserCard : IUserCardSimple, IBattleUnitPrototype
	{
		long Id { get; }
		CardTemplate Template { get; }
		string Name { get; }
		new int TemplateId { get; }
		new Rarities Rarity { get; }
		new int LocalLevel { get; }
		new int MergeLevel { get; }
		new int PerkAbilityId { get; }
		int Experience { get; }
		int SellPrice { get; }
		int UpgradePrice { get; }
		bool IsDeleted { get; }

		void Sell();
		void Upgrade();
		void LevelUp(CardTemplate evolution);
		void SpendPoints(IEnumerable<KeyValuePair<CardAttributes, int>> points);
		bool CanMerge(IUserCard other);
	}
}
