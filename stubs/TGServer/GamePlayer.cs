// Plain stand-in of the game server: a player's multiplayer profile, in memory. Its cards, coins and spells are an
// SPGame without a ChangeableDB, so the single-player card, shop and reward rules apply; the account log is written
// from what each change did.
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.ClientBll.SinglePlayer;
using CardGame.SharedClientServer;
using CardGame.SharedClientServer.ServerOperations;

namespace TGServer
{
	public class GamePlayer
	{
		public const int RestedBattles = 5;
		private const int LogSize = 50;

		public long UserId;
		public SPGame Game;
		public int Won, Draw, Lost;
		public int Rating = 1000;
		public int Rested;
		public DateTime RestedPeriod;
		public DateTime? SearchingSince;
		public GameBattle Battle;
		public BattleReward Reward;
		public readonly List<UserOperationDto> Operations = new List<UserOperationDto>();

		public ProfileDto GetProfile(DateTime nextRewardAt)
		{
			var hand = Game.GetInHandCards().ToDictionary(c => c.UserCard.Id, c => c.Position);
			return new ProfileDto
			{
				Name = Game.Name,
				Coins = Game.Coins,
				BattlesWon = Won,
				BattlesDraw = Draw,
				BattlesLost = Lost,
				RemainingRestedBattles = Rested,
				NextRewardAt = nextRewardAt,
				Spells = Game.ConsumableAbilityIds.ToDictionary(id => id, Game.GetConsumableAbilityCount),
				Cards = Game.UserCards.GetAll().Select(c => new UserCardDto
				{
					Id = c.Id,
					TemplateId = c.TemplateId,
					Rarity = c.Rarity,
					LocalLevel = c.LocalLevel,
					Experience = c.Experience,
					MergeLevel = c.MergeLevel,
					PerkAbilityId = c.PerkAbilityId,
					PointsToSpend = c.PointsToSpend,
					SpentPoints = new[] { CardAttributes.Strength, CardAttributes.Intellect, CardAttributes.Agility, CardAttributes.Stamina, CardAttributes.Luck }
						.ToDictionary(a => a, c.GetSpentPoints),
					HandPosition = hand.ContainsKey(c.Id) ? hand[c.Id] : (int?)null
				}).ToList()
			};
		}

		/// <summary>
		/// Runs change and logs the cards it added or raised, the spells it added and the coins it added or spent.
		/// </summary>
		public void Change(Action change)
		{
			var coins = Game.Coins;
			var cards = Game.UserCards.GetAll().ToDictionary(c => c.Id, c => c.LocalLevel);
			var spells = Game.ConsumableAbilityIds.ToDictionary(id => id, Game.GetConsumableAbilityCount);
			change();

			foreach(var card in Game.UserCards.GetAll())
			{
				int level;
				if(!cards.TryGetValue(card.Id, out level))
				{
					Log(UserOperations.AddCard, card.TemplateId);
				}
				else if(card.LocalLevel > level)
				{
					Log(UserOperations.UpgradeCard, card.TemplateId, card.LocalLevel);
				}
			}
			foreach(var id in Game.ConsumableAbilityIds.Where(id => Game.GetConsumableAbilityCount(id) > (spells.ContainsKey(id) ? spells[id] : 0)))
			{
				Log(UserOperations.AddMissingUserAbility, id);
			}
			if(Game.Coins != coins)
			{
				Log(Game.Coins > coins ? UserOperations.AddCoins : UserOperations.SpendCoins, Math.Abs(Game.Coins - coins));
			}
		}

		/// <summary>
		/// Counts a finished battle: 20 rating points won or lost, and one rested battle less.
		/// </summary>
		public void AddResult(bool won, bool draw)
		{
			if(won)
			{
				Won++;
				Rating += 20;
			}
			else if(draw)
			{
				Draw++;
			}
			else
			{
				Lost++;
				Rating = Math.Max(0, Rating - 20);
			}
			Rested = Math.Max(0, Rested - 1);
		}

		private void Log(UserOperations operation, params long[] parameters)
		{
			Operations.Add(new UserOperationDto { Operation = operation, CreatedAt = DateTime.UtcNow, Parameters = parameters });
			if(Operations.Count > LogSize)
			{
				Operations.RemoveAt(0);
			}
		}
	}
}
