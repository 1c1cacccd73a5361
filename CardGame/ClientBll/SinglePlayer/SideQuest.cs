/*
 * Defines the fixed list of side quests. Each quest builds its enemy list once, in its
 * constructor, from one repeated RandomCardInfo.
 */
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;

namespace CardGame.ClientBll.SinglePlayer
{
	/// <summary>
	/// An optional battle, always open: Level + 1 enemies of Race at Level.
	/// </summary>
	public class SideQuest
	{
		/// <summary>
		/// Quests 1 to 3 are at levels 1 to 3, so they have 2, 3 and 4 enemies.
		/// </summary>
		internal static readonly SideQuest[] All = { new SideQuest(1, 1, Races.Orc), new SideQuest(2, 2, Races.Elf), new SideQuest(3, 3, Races.Ogre) };

		private SideQuest(int id, int level, Races race)
		{
			Id = id;
			Level = level;
			// Repeat puts the same RandomCardInfo instance in every slot.
			Enemies = Enumerable.Repeat(new RandomCardInfo { Race = race, MinLevel = level, MaxLevel = level }, level + 1).ToArray();
		}

		public int Id { get; private set; }
		public int Level { get; private set; }
		public string NameKey { get { return "GlobalMap.SideQuest" + Id; } }
		public IEnumerable<RandomCardInfo> Enemies { get; private set; }
	}
}
