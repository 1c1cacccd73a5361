using System.Collections.Concurrent;
using CardGame.SharedClientServer;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	public class AbilityCollection
	{
		private readonly ISqlDB _contentDB;
		private readonly ConcurrentDictionary<int, Ability> _abilities = new ConcurrentDictionary<int, Ability>();

		public AbilityCollection(ISqlDB contentDB)
		{
			_contentDB = contentDB;
		}

		/// <summary>
		/// Null for an id that is not in the catalogue.
		/// </summary>
		public Ability GetById(int id)
		{
			return _abilities.GetOrAdd(id, i =>
			{
				var template = AbilityTemplate.GetById(i);
				return template == null ? null : new Ability(template, _contentDB);
			});
		}
	}
}
