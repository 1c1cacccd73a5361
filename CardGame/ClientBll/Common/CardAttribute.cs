/*
 * The localized name and description of one card attribute, read from CardAttributesLang by the
 * enum's numeric value.
 */
using CardGame.BattleEngine;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	public class CardAttribute : LangTexts
	{
		internal CardAttribute(CardAttributes id, ISqlDB contentDB) : base(contentDB, (int)id, "CardAttributesLang")
		{
			Id = id;
		}

		public CardAttributes Id { get; private set; }
	}
}
