using System.Collections.Generic;
using System.Linq;

namespace CardGame.SharedClientServer.ChestItems
{
	/// <summary>
	/// Count spells: a random pack (IsRandom) or Count copies of one spell.
	/// </summary>
	public class SpellsChestItem : ChestItem
	{
		public SpellsChestItem(bool isRandom, IEnumerable<int> abilityIds)
		{
			IsRandom = isRandom;
			AbilityIds = abilityIds.ToArray();
		}

		public override ChestItemTypes Type { get { return ChestItemTypes.Spells; } }
		public bool IsRandom { get; private set; }
		public IEnumerable<int> AbilityIds { get; private set; }
		public int FirstAbilityId { get { return AbilityIds.First(); } }
		public int Count { get { return AbilityIds.Count(); } }
	}
}
