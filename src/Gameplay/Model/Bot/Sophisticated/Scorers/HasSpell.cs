using System.Linq;
using Apex.AI;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    /// <summary>
    /// A basic scorer that can see if any spell is in hand
    /// </summary>
    public class HasSpell : ContextualScorerBase
    {
        public HasSpell() : base()
        {
        }

        public override float Score(IAIContext c)
        {
            var ctxt = (SophisticatedBotLogic)c;

            // The context must be a SophisticatedBotLogic, or the cast throws. The result is the
            // configured score if any spell is in hand, otherwise 0.
            return ctxt.SpellsInHand.Any() ? score : 0;
        }

    }
}
