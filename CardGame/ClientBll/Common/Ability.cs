using CardGame.SharedClientServer;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// An ability's texts from AbilitiesLang. Description may hold {0} (Damage); BattleDescription takes the
	/// arguments the battle tooltip gives for this id.
	/// </summary>
	public class Ability
	{
		private readonly ObjectTextCache _texts;

		internal Ability(AbilityTemplate template, ISqlDB contentDB)
		{
			Template = template;
			_texts = ObjectTextCache.Create(contentDB, template.Id, "AbilitiesLang");
		}

		public AbilityTemplate Template { get; private set; }
		public int Id { get { return Template.Id; } }
		public int SellPrice { get { return Template.SellPrice; } }
		public string Name { get { return GetText("Name"); } }
		public string Description { get { return GetText("Description"); } }
		public string BattleDescription { get { return GetText("BattleDescription"); } }
		public string Damage { get { return GetText("Damage"); } }
		public string Duration { get { return GetText("Duration"); } }
		public string ClassText { get { return GetText("ClassText"); } }

		private string GetText(string column)
		{
			lock(_texts)
			{
				return _texts.Get(column);
			}
		}
	}
}
