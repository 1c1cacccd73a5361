namespace CardGame.BattleEngine
{
	/// <summary>
	/// Board slots: 1-7 top, 8-14 bottom; on each side the first FrontRowSize slots are the front row.
	/// </summary>
	public static class BattlePositionExtensions
	{
		public const int FrontRowSize = 4;

		public static int GetOpposite(this int position)
		{
			return position <= 7 ? position + 7 : position - 7;
		}

		public static bool IsTop(this int position)
		{
			return position <= 7;
		}

		public static bool IsBackRow(this int position)
		{
			return (position - 1) % 7 >= FrontRowSize;
		}
	}
}
