using System;
using System.Collections.Generic;
using System.Linq;

namespace CardGame.ClientBll.SinglePlayer
{
	/// <summary>
	/// A story battle of a save. At level L and difficulty d it has L + d - 1 enemies (at most 7) of levels L to L + d - 1;
	/// its completion is kept per difficulty. NameKey is the GUI text key of its name.
	/// </summary>
	public class MainQuest
	{
		private readonly SPGame _game;

		internal MainQuest(SPGame game, int id)
		{
			_game = game;
			Id = id;
		}

		public int Id { get; private set; }
		public int Level { get { return Id; } }
		public string NameKey { get { return "GlobalMap.MainQuest" + Id; } }
		public IEnumerable<MainQuestDifficulties> CompletedDifficulties { get { return _game.GetCompletedDifficulties(Id); } }

		internal int GetLevel(MainQuestDifficulties difficulty)
		{
			return Level + (int)difficulty - 1;
		}

		public IEnumerable<RandomCardInfo> GetEnemies(MainQuestDifficulties difficulty)
		{
			var level = GetLevel(difficulty);
			return Enumerable.Repeat(new RandomCardInfo { MinLevel = Level, MaxLevel = level }, Math.Min(7, level)).ToArray();
		}

		public void MarkCompleted(MainQuestDifficulties difficulty)
		{
			_game.MarkCompleted(Id, difficulty);
		}
	}
}
