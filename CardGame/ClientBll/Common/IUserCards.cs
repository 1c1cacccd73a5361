using System.Collections.Generic;

namespace CardGame.ClientBll.Common
{
	public interface IUserCards
	{
		IUserCard Hero { get; }

		IEnumerable<IUserCard> GetAll();
		/// <summary>
		/// The result and price of Merge; throws when a cannot merge with b.
		/// </summary>
		UserCardMergeInfo GetMergeInfo(IUserCard a, IUserCard b);
		/// <summary>
		/// Returns the survivor, a or b itself (the higher LocalLevel, a on a tie); the other one IsDeleted.
		/// </summary>
		IUserCard Merge(IUserCard a, IUserCard b);
	}
}
