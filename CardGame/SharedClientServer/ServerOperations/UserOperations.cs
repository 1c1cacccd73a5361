namespace CardGame.SharedClientServer.ServerOperations
{
	/// <summary>
	/// Parameters: AddCard, UpgradeCard (template id, level), TrainCardAbility (card id, ability id),
	/// TrainUserAbility, AddMissingUserAbility (ability id), AddMissingUserAction (template id), AddCoins, SpendCoins (coins).
	/// </summary>
	public enum UserOperations
	{
		AddCard = 1,
		UpgradeCard = 2,
		TrainCardAbility = 3,
		TrainUserAbility = 4,
		AddMissingUserAbility = 5,
		AddMissingUserAction = 6,
		AddCoins = 7,
		SpendCoins = 8
	}
}
