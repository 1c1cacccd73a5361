using System.Collections.Generic;

namespace CardGame.BattleEngine.Changes
{
	/// <summary>
	/// A snapshot of the battle: User1 is the top user.
	/// </summary>
	public class BattleFullInfoChange : IBattleChange
	{
		public BattleChangeTypes TypeId { get { return BattleChangeTypes.FullInfo; } }
		public BattleGlobaleEffects GlobalEffect { get; set; }
		public BattleUserDto User1 { get; set; }
		public BattleUserDto User2 { get; set; }
		public List<BattleUnitDto> Units { get; set; } = new List<BattleUnitDto>();
		public int? CurrentActingPosition { get; set; }
		public BattleState State { get; set; }
		public BattleResult Result { get; set; }
	}
}
