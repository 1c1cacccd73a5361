using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// The texts of the catalogue, the same for both games.
	/// </summary>
	public abstract class ClientGameBase
	{
		protected ClientGameBase(ISqlDB contentDB)
		{
			Abilities = new AbilityCollection(contentDB);
			CardTemplates = new CardTemplateClientCollection(contentDB);
			CardAttributes = new CardAttributeCollection(contentDB);
		}

		public AbilityCollection Abilities { get; private set; }
		public CardTemplateClientCollection CardTemplates { get; private set; }
		public CardAttributeCollection CardAttributes { get; private set; }
	}
}
