using CardGame.SharedClientServer;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// An ability's texts from AbilitiesLang. Description may hold {0} (Damage); BattleDescription takes the
	/// arguments the battle tooltip gives for this id.
	/// </summary>
	public class Ability : TemplateTexts<AbilityTemplate>
	{
		internal Ability(AbilityTemplate template, ISqlDB contentDB) : base(template, template.Id, contentDB, "AbilitiesLang")
		{
		}

		public int Id { get { return Template.Id; } }
		public int SellPrice { get { return Template.SellPrice; } }
		public string BattleDescription { get { return GetText("BattleDescription"); } }
		public string Damage { get { return GetText("Damage"); } }
		public string Duration { get { return GetText("Duration"); } }
		public string ClassText { get { return GetText("ClassText"); } }
	}
}
