using CardGame.SharedClientServer;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	public class CardTemplateClient
	{
		private readonly ObjectTextCache _texts;

		internal CardTemplateClient(CardTemplate template, ISqlDB contentDB)
		{
			Template = template;
			_texts = ObjectTextCache.Create(contentDB, template.Id, "CardTemplatesLang");
		}

		public CardTemplate Template { get; private set; }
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
