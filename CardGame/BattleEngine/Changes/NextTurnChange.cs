namespace CardGame.BattleEngine.Changes
{
	/// <summary>
	/// The unit that acts now; GlobalTurn opens round Turn.Turn.
	/// </summary>
	public class NextTurnChange : IBattleChange
	{
		public BattleChangeTypes TypeId { get { return BattleChangeTypes.NextTurn; } }
		public bool GlobalTurn { get; set; }
		public BattleTurnDto Turn { get; set; }
		public int? CurrentActingPosition { get; set; }
	}
}
