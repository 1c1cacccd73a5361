using System;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.SharedClientServer;
using DalsaNia.CommonTypes;

namespace CardGame.ClientBll.SinglePlayer
{
	/// <summary>
	/// An enemy a quest lists: its template, or any card of Race (any race when null) that is not a hero;
	/// a level from MinLevel to MaxLevel within the template's; a rarity.
	/// </summary>
	public class RandomCardInfo
	{
		public int TemplateId { get; set; }
		public Races? Race { get; set; }
		public int MinLevel { get; set; } = 1;
		public int MaxLevel { get; set; } = 1;
		public Rarities Rarity { get; set; } = Rarities.Standard;

		public IBattleUnitPrototype GenerateBattleUnitPrototype()
		{
			var template = RandomPicker<CardTemplate>.PickAny(CardTemplate.GetAll()
				.Where(t => TemplateId > 0 ? t.Id == TemplateId : !t.IsHero && (Race == null || t.Race == Race)));
			var level = Math.Min(template.MaxLocalLevel, RandomHelper.Next(MinLevel, Math.Max(MinLevel, MaxLevel) + 1));
			return new BattleUnitPrototype(template.Id, level, Rarity);
		}
	}
}
