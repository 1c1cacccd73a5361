namespace CardGame.SharedClientServer.ServerOperations
{
	/// <summary>
	/// The game service's requests: the type id of the request message and of its reply. A body is a GameRequest,
	/// a reply a GameReply (void where there is nothing to answer), both UTF-8 JSON (GameMessages).
	/// </summary>
	public enum GameRequests : byte
	{
		Register = 1,
		GetProfile = 2,
		Sell = 3,
		Upgrade = 4,
		LevelUp = 5,
		SpendPoints = 6,
		Merge = 7,
		SetHand = 8,
		SellSpell = 9,
		Purchase = 10,
		PurchaseChest = 11,
		GetLeaderBoard = 12,
		GetLastOperations = 13,
		RedeemInvitationCode = 14,
		ConsumeInvitationReward = 15,
		SearchBattle = 16,
		StopSearchingBattle = 17,
		GetSearchState = 18,
		GetBattleChanges = 19,
		Move = 20,
		EndTurn = 21,
		LeaveBattle = 22,
		GetReward = 23
	}
}
