/*
 * Scores SpellsInHand with this action's option scorers through GetBest and stores the winner as
 * ChosenSpell for the later spell actions.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class ChooseSpell : ActionWithOptions<Card>
	{
		public override void Execute(IAIContext context)
		{
			var model = (SophisticatedBotLogic) context;

			var bestSpell = GetBest(context, model.SpellsInHand);
			model.ChosenSpell = bestSpell;
		}
	}
}
