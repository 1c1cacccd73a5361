using System.Collections.Generic;
using CardGame.BattleEngine;
using CardGame.SharedClientServer;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// What an IUserCard of either game takes from its template, its level and its game, and the merge rule of both games.
	/// </summary>
	public abstract class UserCardBase
	{
		internal const int MaxMergeLevel = 4;

		private readonly IClientGame _game;

		protected UserCardBase(IClientGame game)
		{
			_game = game;
		}

		private IUserCard Card { get { return (IUserCard)this; } }
		public string Name { get { return Card.Template.IsHero ? _game.Name : _game.CardTemplates.GetById(Card.TemplateId).Name; } }
		public bool EvolutionPending { get { return !Card.Template.IsHero && Card.LocalLevel >= Card.Template.MaxLocalLevel && Card.Template.EvolvesTo1 != null; } }
		public int SellPrice { get { return Card.Template.GetSellPrice(Card.LocalLevel, Card.MergeLevel, Card.Rarity); } }
		public int UpgradePrice { get { return Card.Template.GetUpgradePrice(Card.LocalLevel, Card.Rarity); } }
		public IEnumerable<int> AbilityIds { get { return Card.Template.AbilityIds; } }

		public float GetAttributeValue(CardAttributes attribute)
		{
			return AttributeValueCalculator.GetAttributeValue(attribute, Card.Template.CardClass, Card);
		}

		/// <summary>
		/// Two different cards of one template that is not a hero's, both below MaxMergeLevel.
		/// </summary>
		public bool CanMerge(IUserCard other)
		{
			var card = Card;
			return other != null && other != card && other.TemplateId == card.TemplateId && !card.Template.IsHero
				&& card.MergeLevel < MaxMergeLevel && other.MergeLevel < MaxMergeLevel && !card.IsDeleted && !other.IsDeleted;
		}
	}
}
