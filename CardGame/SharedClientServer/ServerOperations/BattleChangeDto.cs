/*
 * Carries a battle change as its type id plus a JSON element serialized from its runtime type, and
 * reads it back through a map from type id to class. Only the four mapped types can be read back;
 * any other Type makes ToChange throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using CardGame.BattleEngine.Changes;

namespace CardGame.SharedClientServer.ServerOperations
{
	/// <summary>
	/// A battle change with its type, for the change classes to travel as JSON.
	/// </summary>
	public class BattleChangeDto
	{
		private static readonly Dictionary<BattleChangeTypes, Type> _types = new Dictionary<BattleChangeTypes, Type>
		{
			{ BattleChangeTypes.FullInfo, typeof(BattleFullInfoChange) },
			{ BattleChangeTypes.NextTurn, typeof(NextTurnChange) },
			{ BattleChangeTypes.UnitChange, typeof(UnitChangedChange) },
			{ BattleChangeTypes.AbilityOrInfoAction, typeof(AbilityOrBuffActionChange) }
		};

		public BattleChangeTypes Type { get; set; }
		public JsonElement Change { get; set; }

		public static BattleChangeDto From(IBattleChange change)
		{
			// Serializing with the runtime type keeps the derived class's members, not only those
			// of IBattleChange.
			return new BattleChangeDto { Type = change.TypeId, Change = JsonSerializer.SerializeToElement(change, change.GetType()) };
		}

		public IBattleChange ToChange()
		{
			return (IBattleChange)Change.Deserialize(_types[Type]);
		}
	}
}
