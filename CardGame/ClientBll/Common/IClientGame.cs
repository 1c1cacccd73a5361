using System.Collections.Generic;
using CardGame.BattleEngine;
using CardGame.SharedClientServer;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// A player's profile, single-player or multiplayer; the same object is the battle user. The hand is the battle
	/// formation, slots 8-14. Changes may throw, e.g. when coins are short.
	/// </summary>
	public interface IClientGame : IBattleUser
	{
		int Coins { get; }
		IUserCards UserCards { get; }
		bool HasCardsToLevelUp { get; }
		AbilityCollection Abilities { get; }
		CardTemplateClientCollection CardTemplates { get; }
		CardAttributeCollection CardAttributes { get; }

		IEnumerable<UserCardAndPostion> GetInHandCards();
		void SetInHandCards(IEnumerable<UserCardAndPostion> cards);
		void SellConsumableAbility(int abilityId, int count);
		void Purchase(PurchaseType purchaseType);
		/// <summary>
		/// Pays for a chest and credits its item at choice (0-4); the chest shows all five.
		/// </summary>
		Chest PurchaseChest(PurchaseType purchaseType, int choice);
	}
}
