using System.Collections.Concurrent;
using CardGame.SharedClientServer;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	public class CardTemplateClientCollection
	{
		private readonly ISqlDB _contentDB;
		private readonly ConcurrentDictionary<int, CardTemplateClient> _templates = new ConcurrentDictionary<int, CardTemplateClient>();

		public CardTemplateClientCollection(ISqlDB contentDB)
		{
			_contentDB = contentDB;
		}

		/// <summary>
		/// Null for an id that is not in the catalogue.
		/// </summary>
		public CardTemplateClient GetById(int id)
		{
			return _templates.GetOrAdd(id, i =>
			{
				var template = CardTemplate.GetById(i);
				return template == null ? null : new CardTemplateClient(template, _contentDB);
			});
		}
	}
}
