using System.Collections.Generic;
using System.Linq;

namespace CardGame.BattleEngine.Changes
{
	/// <summary>
	/// A cast from CasterPosition, or with IsBuff a buff's tick on its holders (CastedAbilityId is then the buff id).
	/// ChangedUnits are the units hit after the action; missed units are only in MissedPositions.
	/// </summary>
	public class AbilityOrBuffActionChange : IBattleChange
	{
		public BattleChangeTypes TypeId { get { return BattleChangeTypes.AbilityOrInfoAction; } }
		public bool IsBuff { get; set; }
		public int CasterPosition { get; set; }
		public int CastedAbilityId { get; set; }
		public List<BattleUnitDto> ChangedUnits { get; set; } = new List<BattleUnitDto>();
		public List<int> MissedPositions { get; set; } = new List<int>();
		public List<UnitImpact> Impacts { get; set; } = new List<UnitImpact>();
		public IEnumerable<int> ImpactPositions { get { return Impacts.Select(i => i.Position); } }

		public UnitImpact GetImpact(int position)
		{
			return Impacts.First(i => i.Position == position);
		}
	}
}
