/*
 * Computes a card's attribute from its template at the card's level, merge level and rarity. A
 * hero also adds the points it spent on the base attributes. For a derived attribute, a hero adds
 * its class's gain per point of each base attribute. The _gains table drives both
 * GetAttributeValue, which looks rows up by target, and GetGainsPerPoint, which looks them up by
 * source. Editing one row therefore changes the computed value and the per-point figures together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.SharedClientServer;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// A card's attribute: the template's value at the card's level, merge level and rarity. A hero adds its
	/// spent points to Strength..Luck, and each point of those gives the derived attributes its class's gains.
	/// </summary>
	public static class AttributeValueCalculator
	{
		/// <summary>
		/// Each row means that, for a hero of Class, every point of From adds Value to To. Several
		/// rows can feed one target: a Warrior's CriticalChances draws on Strength, Agility and
		/// Luck.
		/// </summary>
		private static readonly (CardClasses Class, CardAttributes From, CardAttributes To, float Value)[] _gains =
		{
			(CardClasses.Warrior, CardAttributes.Strength, CardAttributes.Attack, 2),
			(CardClasses.Warrior, CardAttributes.Strength, CardAttributes.CriticalChances, 0.005f),
			(CardClasses.Warrior, CardAttributes.Agility, CardAttributes.Defence, 1),
			(CardClasses.Warrior, CardAttributes.Agility, CardAttributes.CriticalChances, 0.01f),
			(CardClasses.Warrior, CardAttributes.Stamina, CardAttributes.Health, 10),
			(CardClasses.Warrior, CardAttributes.Luck, CardAttributes.CriticalChances, 0.01f),
			(CardClasses.Mage, CardAttributes.Intellect, CardAttributes.Attack, 2),
			(CardClasses.Mage, CardAttributes.Intellect, CardAttributes.RegenerateMana, 0.01f),
			(CardClasses.Mage, CardAttributes.Agility, CardAttributes.Defence, 1),
			(CardClasses.Mage, CardAttributes.Stamina, CardAttributes.Health, 8),
			(CardClasses.Mage, CardAttributes.Luck, CardAttributes.CriticalChances, 0.01f),
			(CardClasses.Healer, CardAttributes.Intellect, CardAttributes.Attack, 1),
			(CardClasses.Healer, CardAttributes.Intellect, CardAttributes.RegenerateMana, 0.02f),
			(CardClasses.Healer, CardAttributes.Agility, CardAttributes.Defence, 1),
			(CardClasses.Healer, CardAttributes.Stamina, CardAttributes.Health, 12),
			(CardClasses.Healer, CardAttributes.Luck, CardAttributes.CriticalChances, 0.01f)
		};

		public static float GetAttributeValue(CardAttributes attribute, CardClasses cardClass, IUserCardSimple userCard)
		{
			var template = CardTemplate.GetById(userCard.TemplateId);
			var value = template.GetAttributeValue(attribute, userCard.LocalLevel, userCard.MergeLevel, userCard.Rarity);
			if(!template.IsHero)
			{
				return value;
			}

			// This relies on enum order: attributes numbered from Strength to Luck are the
			// spendable bases, which take spent points directly and no gains.
			if(attribute >= CardAttributes.Strength && attribute <= CardAttributes.Luck)
			{
				return value + userCard.GetSpentPoints(attribute);
			}

			foreach(var gain in _gains.Where(g => g.Class == cardClass && g.To == attribute))
			{
				// The source is the template's base value at level 1, merge level 0 and Invalid
				// rarity, plus the spent points. For example, a Mage with base Stamina 5 and 3
				// spent points gains 8 × (5 + 3) = 64 Health.
				value += gain.Value * (template.GetAttributeValue(gain.From, 1, 0, Rarities.Invalid) + userCard.GetSpentPoints(gain.From));
			}
			// Attributes numbered above Luck keep three decimals. Those below Strength, the only
			// others that reach this line, round to a whole number.
			return (float)Math.Round(value, attribute > CardAttributes.Luck ? 3 : 0);
		}

		public static IEnumerable<HeroAttributeGain> GetGainsPerPoint(CardClasses cardClass, CardAttributes attribute)
		{
			// The inverse lookup on the same table, copied with ToArray. It is empty when the
			// class gives that attribute no gains.
			return _gains.Where(g => g.Class == cardClass && g.From == attribute).Select(g => new HeroAttributeGain(g.To, g.Value)).ToArray();
		}
	}
}
