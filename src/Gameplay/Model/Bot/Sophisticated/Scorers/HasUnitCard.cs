/*
 * Returns score when the bot holds at least one unit card in hand, and 0 otherwise.
 */
using System.Linq;
using Apex.AI;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class HasUnitCard : ContextualScorerBase
    {
        public HasUnitCard()
        {
        }

        public override float Score(IAIContext c)
        {
            // The base class is not generic, so the context is cast here. Any other context type
            // throws InvalidCastException.
            var context = (SophisticatedBotLogic)c;
            return context.UnitsInHandCards.Any()
                ? score
                : 0f;
        }
    }
}
