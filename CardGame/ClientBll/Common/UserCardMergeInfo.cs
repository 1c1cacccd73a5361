/*
 * A merge preview: the values of the resulting card and the price of the merge.
 */
namespace CardGame.ClientBll.Common
{
	public class UserCardMergeInfo
	{
		public UserCardMergeInfo(IUserCardSimple resultCard, int price)
		{
			ResultCard = resultCard;
			Price = price;
		}

		public IUserCardSimple ResultCard { get; private set; }
		public int Price { get; private set; }
	}
}
