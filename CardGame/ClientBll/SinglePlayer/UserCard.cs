/*
 * Holds a single-player card's state in memory and changes it directly. Sell, Upgrade, LevelUp and
 * SpendPoints each check their rule, apply the change and then call the game's Save. AddExperience
 * and ResetPoints change state without saving. Level thresholds come from CardTemplate's hero or
 * non-hero experience formula. Spent hero points are kept per attribute in a private map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;

namespace CardGame.ClientBll.SinglePlayer
{
	/// <summary>
	/// A card of a single-player save; each change is saved at once. A card levels up from experience or for coins up to
	/// its template's MaxLocalLevel, then may evolve, keeping its level and experience. A hero levels up from experience
	/// only and gets PointsPerLevel points for each level.
	/// </summary>
	public class UserCard : UserCardBase, IUserCard
	{
		internal const int PointsPerLevel = 3;
		internal static readonly CardAttributes[] HeroAttributes = { CardAttributes.Strength, CardAttributes.Intellect, CardAttributes.Agility, CardAttributes.Stamina, CardAttributes.Luck };

		private readonly SPGame _game;
		/// <summary>
		/// Points spent per attribute; a missing key counts as zero.
		/// </summary>
		private readonly Dictionary<CardAttributes, int> _spentPoints = new Dictionary<CardAttributes, int>();

		internal UserCard(SPGame game, long id, CardTemplate template, Rarities rarity) : base(game)
		{
			_game = game;
			Id = id;
			Template = template;
			Rarity = rarity;
			LocalLevel = 1;
			PerkAbilityId = -1;
		}

		public long Id { get; private set; }
		public CardTemplate Template { get; private set; }
		public int TemplateId { get { return Template.Id; } }
		public Rarities Rarity { get; private set; }
		public int LocalLevel { get; internal set; }
		public int Experience { get; internal set; }
		public int MergeLevel { get; internal set; }
		public int PerkAbilityId { get; internal set; }
		public int PointsToSpend { get; internal set; }
		public bool IsDeleted { get; internal set; }
		internal int? HandPosition { get; set; }

		public int GetSpentPoints(CardAttributes attribute)
		{
			int points;
			// TryGetValue leaves points at 0 when nothing was spent on the attribute.
			_spentPoints.TryGetValue(attribute, out points);
			return points;
		}

		internal void SetSpentPoints(CardAttributes attribute, int points)
		{
			// Overwrites the stored value, whereas SpendPoints adds to it.
			_spentPoints[attribute] = points;
		}

		public void Sell()
		{
			if(Template.IsHero)
			{
				throw new InvalidOperationException("A hero is not sold.");
			}
			_game.AddCoins(SellPrice);
			IsDeleted = true;
			_game.Save();
		}

		public void Upgrade()
		{
			// Heroes level up only from experience, and other cards stop at the template's
			// MaxLocalLevel.
			if(Template.IsHero || LocalLevel >= Template.MaxLocalLevel)
			{
				throw new InvalidOperationException("The card cannot be upgraded.");
			}
			_game.AddCoins(-UpgradePrice);
			LocalLevel++;
			// Lifts experience to the new level's threshold and keeps any higher value. For
			// example, a global-level-1 Standard card with 10 experience upgraded to level 2 gets
			// 40.
			Experience = Math.Max(Experience, GetExperienceForLevel(LocalLevel));
			_game.Save();
		}

		public void LevelUp(CardTemplate evolution)
		{
			if(!EvolutionPending || evolution.Id != Template.EvolvesTo1.Id && evolution.Id != Template.EvolvesTo2.Id)
			{
				throw new InvalidOperationException("The card cannot evolve so.");
			}
			// Only the template changes; level, experience and spent points stay as they were.
			Template = CardTemplate.GetById(evolution.Id);
			_game.Save();
		}

		public void SpendPoints(IEnumerable<KeyValuePair<CardAttributes, int>> points)
		{
			// A hero may spend points on its main attribute, Strength for warriors and Intellect
			// otherwise, or on any key from Agility to Luck in enum order.
			var main = Template.IsStrengthHero ? CardAttributes.Strength : CardAttributes.Intellect;
			var list = points.ToList();
			// The whole list is checked before anything changes, so a rejected call leaves the
			// points untouched. For example, with 3 points to spend, Strength 2 plus Agility 2
			// sums to 4 and throws.
			if(!Template.IsHero || list.Sum(p => p.Value) > PointsToSpend || list.Any(p => p.Value < 0 || p.Key != main && p.Key < CardAttributes.Agility || p.Key > CardAttributes.Luck))
			{
				throw new InvalidOperationException("The points cannot be spent so.");
			}
			foreach(var pair in list)
			{
				// Adds to the points already spent, so an attribute repeated in the list
				// accumulates.
				_spentPoints[pair.Key] = GetSpentPoints(pair.Key) + pair.Value;
				PointsToSpend -= pair.Value;
			}
			_game.Save();
		}

		internal void AddExperience(int experience)
		{
			Experience += experience;
			// Loops, so one gain can pass several levels. A hero at level 1 with 0 experience that
			// gains 300 passes the thresholds 100 and 300, reaches level 3 and gets 6 points.
			while(LocalLevel < Template.MaxLocalLevel && Experience >= GetExperienceForLevel(LocalLevel + 1))
			{
				LocalLevel++;
				PointsToSpend += Template.IsHero ? PointsPerLevel : 0;
			}
		}

		internal void ResetPoints()
		{
			// Returns every spent point to the pool, so PointsToSpend plus the spent total is
			// unchanged.
			PointsToSpend += _spentPoints.Values.Sum();
			_spentPoints.Clear();
		}

		private int GetExperienceForLevel(int level)
		{
			return Template.IsHero ? CardTemplate.GetHeroExperienceForLevel(level)
				: CardTemplate.GetExperienceForLevel(Template.GlobalLevel, level, Rarity, Template.IsEvolved);
		}
	}
}
