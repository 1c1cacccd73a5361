using System.Collections.Concurrent;
using CardGame.BattleEngine;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	public class CardAttributeCollection
	{
		private readonly ISqlDB _contentDB;
		private readonly ConcurrentDictionary<CardAttributes, CardAttribute> _attributes = new ConcurrentDictionary<CardAttributes, CardAttribute>();

		public CardAttributeCollection(ISqlDB contentDB)
		{
			_contentDB = contentDB;
		}

		public CardAttribute GetById(CardAttributes id)
		{
			return _attributes.GetOrAdd(id, i => new CardAttribute(i, _contentDB));
		}
	}
}
