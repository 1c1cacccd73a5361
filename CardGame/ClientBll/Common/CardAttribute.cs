using CardGame.BattleEngine;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	public class CardAttribute
	{
		private readonly ObjectTextCache _texts;

		internal CardAttribute(CardAttributes id, ISqlDB contentDB)
		{
			Id = id;
			_texts = ObjectTextCache.Create(contentDB, (int)id, "CardAttributesLang");
		}

		public CardAttributes Id { get; private set; }
		public string Name { get { return GetText("Name"); } }
		public string Description { get { return GetText("Description"); } }

		private string GetText(string column)
		{
			lock(_texts)
			{
				return _texts.Get(column);
			}
		}
	}
}
