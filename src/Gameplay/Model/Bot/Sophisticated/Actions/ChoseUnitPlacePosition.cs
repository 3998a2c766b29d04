/*
 * Stores the best-scored entry of Positions as ChosenPosition, which PlaceUnitAction reads later.
 */
using Apex.AI;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class ChoseUnitPlacePosition : ActionWithOptions<FieldPositionWrapper>
	{
		public override void Execute(IAIContext context)
		{
			var model = (SophisticatedBotLogic) context;
			
			model.ChosenPosition = GetBest(context, model.Positions);
		}
	}
}
