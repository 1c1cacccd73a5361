using CardGame.SharedClientServer;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// GetById is null for an id that is not in the catalogue.
	/// </summary>
	public class AbilityCollection : LangTextsCollection<int, Ability>
	{
		public AbilityCollection(ISqlDB contentDB) : base(id => Create(AbilityTemplate.GetById(id), template => new Ability(template, contentDB)))
		{
		}
	}
}
