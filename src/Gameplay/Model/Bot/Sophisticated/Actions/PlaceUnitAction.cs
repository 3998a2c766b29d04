/*
 * Turns ChosenUnit and ChosenPosition into a unit PlayerCommand. The card's slot in player2Hero's
 * hand is found by matching id. PlayerCommand.CheckCommand then validates the command against the
 * current spell and unit counts, and a failed check adds null to Commands instead.
 */
using Apex.AI;
using Cards.Model;
using UnityEngine;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class PlaceUnitAction : ActionBase
	{
		#region Overrides of ActionBase

		public override void Execute(IAIContext context)
		{
			var model = (SophisticatedBotLogic) context;

			if (model.ChosenUnit == null)
			{
				Debug.LogError("No unit chosen for bot command!");
				return;
			}
			
			// The slot stays 0 if no card in hand has the chosen id.
			var cardNumberInHand = 0;
			for (var i = 0; i < model.Model.player2Hero.hand.UnitCards.Length; i++)
			{
				
				if (model.Model.player2Hero.hand.UnitCards[i].id == model.ChosenUnit.id)
				{
					Debug.Log("Chosen unit found");
					cardNumberInHand = i;
					break;
				}
			}

			
			
			// ChosenPosition must already be set, since its Position is read here directly.
			var playCommand = new PlayerCommand(false, CardType.Unit, model.ChosenPosition.Position, cardNumberInHand, false);
			if (!PlayerCommand.CheckCommand(playCommand, model.SpellsInHand.Count, model.UnitsInHandCards.Count))
			{
				playCommand = null;
			}

			model.Commands.Add(playCommand);
			if (playCommand != null)
			{
				Debug.Log($"Placed to: {playCommand.target} cardNumber: {playCommand.cardNumInHand} cardName: {model.Model.player2Hero.hand.UnitCards[playCommand.cardNumInHand].name}");
			}
			Debug.Log($"Placed to: {model.ChosenPosition.Position} cardNumber: {cardNumberInHand} cardName: {model.ChosenUnit.name}");
		}
		#endregion
	}
}
