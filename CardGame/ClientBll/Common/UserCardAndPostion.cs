/*
 * Pairs an owned card with a formation slot, as read from and written to the hand.
 */
namespace CardGame.ClientBll.Common
{
	public class UserCardAndPostion
	{
		public UserCardAndPostion(IUserCard userCard, int position)
		{
			UserCard = userCard;
			Position = position;
		}

		public IUserCard UserCard { get; private set; }
		public int Position { get; private set; }
	}
}
