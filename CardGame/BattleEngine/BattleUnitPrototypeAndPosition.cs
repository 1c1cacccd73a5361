/*
 * Pairs a prototype with the board slot (1-14) that Battle.AddUser puts it in.
 */
namespace CardGame.BattleEngine
{
	public class BattleUnitPrototypeAndPosition
	{
		public BattleUnitPrototypeAndPosition(IBattleUnitPrototype prototype, int position)
		{
			Prototype = prototype;
			Position = position;
		}

		public IBattleUnitPrototype Prototype { get; private set; }
		public int Position { get; private set; }
	}
}
