/*
 * Stores the best-scored entry of Positions as ChosenSpellTargetPosition, without the spell-type
 * checks that ChooseTargetForSpell applies.
 */
using Apex.AI;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class ChoseSpellTargetPosition : ActionWithOptions<FieldPositionWrapper>
	{
		#region Overrides of ActionBase

		public override void Execute(IAIContext context)
		{
			var model = (SophisticatedBotLogic) context;
			
			model.ChosenSpellTargetPosition = GetBest(context, model.Positions);
		}
		#endregion
	}
}
