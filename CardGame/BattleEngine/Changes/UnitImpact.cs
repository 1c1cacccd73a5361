namespace CardGame.BattleEngine.Changes
{
	/// <summary>
	/// A unit's net health change from one action: negative is damage.
	/// </summary>
	public class UnitImpact
	{
		public int Position { get; set; }
		public int Total { get; set; }
	}
}
