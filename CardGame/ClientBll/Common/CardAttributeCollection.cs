/*
 * Caches one CardAttribute per enum value on first request; unlike the template collections, it
 * never yields null.
 */
using CardGame.BattleEngine;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	public class CardAttributeCollection : LangTextsCollection<CardAttributes, CardAttribute>
	{
		public CardAttributeCollection(ISqlDB contentDB) : base(id => new CardAttribute(id, contentDB))
		{
		}
	}
}
