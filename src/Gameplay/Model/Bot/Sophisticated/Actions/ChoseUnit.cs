/*
 * Scores the unit cards in hand and stores the best in ChosenUnit, logging it. When GetBest
 * returns null, ChosenUnit is cleared.
 */
using Apex.AI;
using Cards.Model;
using UnityEngine;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class ChoseUnit : ActionWithOptions<Card>
	{
		public override void Execute(IAIContext context)
		{
			var model = (SophisticatedBotLogic) context;
			var bestUnit = GetBest(context, model.UnitsInHandCards);

			if (bestUnit != null)
			{
				model.ChosenUnit = bestUnit;
				Debug.Log($"Strongest unit is {bestUnit}");
			}
			else
			{
				model.ChosenUnit = null;
			}
		}
	}
}
