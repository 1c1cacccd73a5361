using System.Collections.Generic;
using CardGame.BattleEngine;

namespace CardGame.SharedClientServer.ServerOperations
{
	/// <summary>
	/// A request's body; each request fills the members it needs. Text is a purchase type id or an invitation code,
	/// Count a spell count or a chest's choice, From the number of battle changes the client has, IsTest a test account's
	/// registration.
	/// </summary>
	public class GameRequest
	{
		public long CardId { get; set; }
		public long OtherCardId { get; set; }
		public int TemplateId { get; set; }
		public int AbilityId { get; set; }
		public int Count { get; set; }
		public string Text { get; set; }
		public Dictionary<CardAttributes, int> Points { get; set; }
		public Dictionary<long, int> Hand { get; set; }
		public long BattleId { get; set; }
		public int From { get; set; }
		public int? Position { get; set; }
		public bool IsTest { get; set; }
	}
}
