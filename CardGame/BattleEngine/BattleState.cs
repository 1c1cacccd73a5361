namespace CardGame.BattleEngine
{
	/// <summary>
	/// Stopped: a multiplayer battle whose server is gone.
	/// </summary>
	public enum BattleState
	{
		NotStarted,
		InProgress,
		Finished,
		Stopped
	}
}
