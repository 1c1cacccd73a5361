/*
 * The texts of one card template from CardTemplatesLang, keyed by the template's Id, with the
 * template kept alongside.
 */
using CardGame.SharedClientServer;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	public class CardTemplateClient : TemplateTexts<CardTemplate>
	{
		internal CardTemplateClient(CardTemplate template, ISqlDB contentDB) : base(template, template.Id, contentDB, "CardTemplatesLang")
		{
		}
	}
}
