/*
 * Carries one owned card as plain settable properties. HandPosition is nullable, and SpentPoints
 * maps card attributes to point counts.
 */
using System.Collections.Generic;
using CardGame.BattleEngine;

namespace CardGame.SharedClientServer.ServerOperations
{
	public class UserCardDto
	{
		public long Id { get; set; }
		public int TemplateId { get; set; }
		public Rarities Rarity { get; set; }
		public int LocalLevel { get; set; }
		public int Experience { get; set; }
		public int MergeLevel { get; set; }
		public int PerkAbilityId { get; set; }
		public int PointsToSpend { get; set; }
		public Dictionary<CardAttributes, int> SpentPoints { get; set; }
		public int? HandPosition { get; set; }
	}
}
