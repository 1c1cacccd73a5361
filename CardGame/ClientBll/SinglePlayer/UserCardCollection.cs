/*
 * Exposes a save's cards that are not deleted and merges two of them. CreateMergeInfo validates
 * the pair, picks the survivor and computes the result and price, and MPGame also calls it. Merge
 * charges that price, copies the result onto the survivor, deletes the other card and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardGame.ClientBll.Common;
using CardGame.SharedClientServer;

namespace CardGame.ClientBll.SinglePlayer
{
	/// <summary>
	/// A save's cards. A merge costs the survivor's merge price, raises its merge level and gives it a perk if it has none.
	/// </summary>
	public class UserCardCollection : IUserCards
	{
		private readonly SPGame _game;

		internal UserCardCollection(SPGame game)
		{
			_game = game;
		}

		public IUserCard Hero { get { return _game.Cards.First(c => c.Template.IsHero); } }

		public IEnumerable<IUserCard> GetAll()
		{
			return _game.Cards.ToArray();
		}

		public UserCardMergeInfo GetMergeInfo(IUserCard a, IUserCard b)
		{
			return CreateMergeInfo(a, b);
		}

		/// <summary>
		/// The merge rule of both games.
		/// </summary>
		internal static UserCardMergeInfo CreateMergeInfo(IUserCard a, IUserCard b)
		{
			if(!a.CanMerge(b))
			{
				throw new InvalidOperationException("The cards do not merge.");
			}
			// The card with the higher LocalLevel survives, and a wins a tie.
			var survivor = a.LocalLevel < b.LocalLevel ? b : a;
			var perks = AbilityTemplate.GetAll().Where(t => t.IsPerk).Select(t => t.Id).ToArray();
			// A card without a perk (-1) gets one by its Id modulo the perk count: with 5 perks,
			// Id 12 takes perks[2]. The price is taken at the merge level before the raise.
			var result = new UserCardSimple(survivor)
			{
				MergeLevel = survivor.MergeLevel + 1,
				PerkAbilityId = survivor.PerkAbilityId != -1 ? survivor.PerkAbilityId : perks[survivor.Id % perks.Length]
			};
			return new UserCardMergeInfo(result, survivor.Template.GetMergePrice(survivor.MergeLevel));
		}

		public IUserCard Merge(IUserCard a, IUserCard b)
		{
			var info = GetMergeInfo(a, b);
			var survivor = (UserCard)(a.LocalLevel < b.LocalLevel ? b : a);
			// Charged first, so a shortfall throws before either card changes.
			_game.AddCoins(-info.Price);
			survivor.MergeLevel = info.ResultCard.MergeLevel;
			survivor.PerkAbilityId = info.ResultCard.PerkAbilityId;
			((UserCard)(survivor == a ? b : a)).IsDeleted = true;
			_game.Save();
			return survivor;
		}
	}
}
