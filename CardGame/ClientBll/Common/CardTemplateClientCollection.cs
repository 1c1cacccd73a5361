using CardGame.SharedClientServer;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// GetById is null for an id that is not in the catalogue.
	/// </summary>
	public class CardTemplateClientCollection : LangTextsCollection<int, CardTemplateClient>
	{
		public CardTemplateClientCollection(ISqlDB contentDB) : base(id => Create(CardTemplate.GetById(id), template => new CardTemplateClient(template, contentDB)))
		{
		}
	}
}
