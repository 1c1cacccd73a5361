/*
 * Describes a unit taken straight from a card template. Abilities and attributes are looked up by
 * TemplateId on each access and scaled by level, merge level and rarity. When no perk is given,
 * PerkAbilityId defaults to -1.
 */
using System.Collections.Generic;
using CardGame.SharedClientServer;

namespace CardGame.BattleEngine
{
	/// <summary>
	/// A unit from its template's values, e.g. an enemy.
	/// </summary>
	public class BattleUnitPrototype : IBattleUnitPrototype
	{
		public BattleUnitPrototype(int templateId, int localLevel, Rarities rarity, int mergeLevel = 0, int perkAbilityId = -1)
		{
			TemplateId = templateId;
			LocalLevel = localLevel;
			Rarity = rarity;
			MergeLevel = mergeLevel;
			PerkAbilityId = perkAbilityId;
		}

		public int TemplateId { get; private set; }
		public Rarities Rarity { get; private set; }
		public int LocalLevel { get; private set; }
		public int MergeLevel { get; private set; }
		public int PerkAbilityId { get; private set; }
		public IEnumerable<int> AbilityIds { get { return CardTemplate.GetById(TemplateId).AbilityIds; } }

		public float GetAttributeValue(CardAttributes attribute)
		{
			return CardTemplate.GetById(TemplateId).GetAttributeValue(attribute, LocalLevel, MergeLevel, Rarity);
		}
	}
}
