/*
 * One per-point gain of a hero: the attribute it affects and how much each spent point adds.
 */
using CardGame.BattleEngine;

namespace CardGame.ClientBll.Common
{
	public class HeroAttributeGain
	{
		public HeroAttributeGain(CardAttributes cardAttribute, float value)
		{
			CardAttribute = cardAttribute;
			Value = value;
		}

		public CardAttributes CardAttribute { get; private set; }
		public float Value { get; private set; }
	}
}
