/*
 * Wraps a server-sent UserCardDto as a card of the multiplayer profile. Every property reads
 * straight from Dto on each access, so replacing Dto refreshes the whole card at once. Each action
 * only sends a GameRequest that names the card by Id through the game's Change call, and no local
 * state changes.
 */
using System.Collections.Generic;
using System.Linq;
using CardGame.BattleEngine;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;
using CardGame.SharedClientServer.ServerOperations;

namespace CardGame.ClientBll.Multiplayer
{
	/// <summary>
	/// A card of the multiplayer profile: its values come from the server, and each change is a request that the server
	/// applies by the card rules.
	/// </summary>
	internal class MPUserCard : UserCardBase, IUserCard
	{
		private readonly MPGame _game;

		internal MPUserCard(MPGame game, UserCardDto dto) : base(game)
		{
			_game = game;
			Dto = dto;
		}

		/// <summary>
		/// Settable, and no getter below caches a value, so a newer DTO takes effect on the next
		/// read.
		/// </summary>
		internal UserCardDto Dto { get; set; }
		internal int? HandPosition { get { return Dto.HandPosition; } }
		public long Id { get { return Dto.Id; } }
		/// <summary>
		/// Looks the template up again on every read, and gives null for an id the catalogue does
		/// not hold.
		/// </summary>
		public CardTemplate Template { get { return CardTemplate.GetById(Dto.TemplateId); } }
		public int TemplateId { get { return Dto.TemplateId; } }
		public Rarities Rarity { get { return Dto.Rarity; } }
		public int LocalLevel { get { return Dto.LocalLevel; } }
		public int Experience { get { return Dto.Experience; } }
		public int MergeLevel { get { return Dto.MergeLevel; } }
		public int PerkAbilityId { get { return Dto.PerkAbilityId; } }
		public int PointsToSpend { get { return Dto.PointsToSpend; } }
		public bool IsDeleted { get; internal set; }

		public int GetSpentPoints(CardAttributes attribute)
		{
			int points;
			// A null SpentPoints map and an attribute with no entry both give 0.
			return Dto.SpentPoints != null && Dto.SpentPoints.TryGetValue(attribute, out points) ? points : 0;
		}

		public void Sell()
		{
			_game.Change(GameRequests.Sell, new GameRequest { CardId = Id });
		}

		public void Upgrade()
		{
			_game.Change(GameRequests.Upgrade, new GameRequest { CardId = Id });
		}

		public void LevelUp(CardTemplate evolution)
		{
			// Sends only the evolution's id, so a null evolution throws here before any request
			// goes out.
			_game.Change(GameRequests.LevelUp, new GameRequest { CardId = Id, TemplateId = evolution.Id });
		}

		public void SpendPoints(IEnumerable<KeyValuePair<CardAttributes, int>> points)
		{
			// ToDictionary throws on a repeated attribute key before anything is sent.
			_game.Change(GameRequests.SpendPoints, new GameRequest { CardId = Id, Points = points.ToDictionary(p => p.Key, p => p.Value) });
		}
	}
}
