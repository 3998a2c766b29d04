/*
 * Tries unit cards in random order and, for each card, positions in random order. It adds a
 * command for the first pair that GameModel.CanUnitBePlaced accepts, or adds null when no pair
 * fits. Both caches are fields that are cleared and refilled on every Execute.
 */
using System.Collections.Generic;
using System.Linq;
using Apex.AI;
using Cards.Model;
using UnityEngine;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class PlayRandomUnitCardToRandomPositionAction : ActionBase<SophisticatedBotLogic>
	{
		private readonly List<Card> _cardsCache = new List<Card>();

		private readonly List<FieldPositionWrapper> _positionsCache = new List<FieldPositionWrapper>();

		#region Overrides of ActionBase<SophisticatedBotLogic>

		public override void Execute(SophisticatedBotLogic context)
		{
			 
			var unitCards = context.Model.player2Hero.hand.UnitCards;
			_cardsCache.Clear();
			_cardsCache.AddRange(unitCards);
			while (_cardsCache.Any())
			{
				// Removing each drawn entry makes this a draw without repeats, so each card is
				// tried once and each position once per card.
				var cardIndex = Random.Range(0, _cardsCache.Count);
				var card = _cardsCache[cardIndex];
				_cardsCache.RemoveAt(cardIndex);
				
				_positionsCache.Clear();
				_positionsCache.AddRange(context.Positions);
				while (_positionsCache.Any())
				{
					var positionIndex = Random.Range(0, _positionsCache.Count);
					var position = _positionsCache[positionIndex];
					_positionsCache.RemoveAt(positionIndex);

					if (GameModel.CanUnitBePlaced(context.Model, card.unitInfo.combatType, position.Position, false))
					{
						// IndexOf recovers the card's slot in the hand array, because the cache's
						// order no longer matches the hand.
						var cardNumberInHand = System.Array.IndexOf(unitCards, card);
					
						var command = new PlayerCommand(false, CardType.Unit, position.Position, cardNumberInHand, false);
						context.Commands.Add(command);
					
						return;
					}
				
				}
			}
			
			context.Commands.Add(null); //no cards to place
		}
		#endregion
	}
}
