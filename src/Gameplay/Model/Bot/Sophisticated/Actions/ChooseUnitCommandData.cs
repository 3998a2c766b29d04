/*
 * Scores the card-and-position pairs in UnitCommandDataList and copies the best pair into
 * ChosenUnit and ChosenPosition. When GetBest returns null, only ChosenUnit is cleared, so
 * ChosenPosition keeps its old value.
 */
using Apex.AI;
using Apex.Serialization;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class ChooseUnitCommandData : ActionWithOptions<UnitCommandData>
	{

		public override void Execute(IAIContext context)
		{
			var model = (SophisticatedBotLogic) context;
			
			var chosenUnitCardData = GetBest(context, model.UnitCommandDataList);
			
			if (chosenUnitCardData != null)
			{
				model.ChosenUnit = chosenUnitCardData.card;
				model.ChosenPosition = chosenUnitCardData.position;
			}
			else
			{
				model.ChosenUnit = null;
			}
		}
	}
}
