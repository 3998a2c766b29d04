/*
 * Scores hand cards against the current ChosenPosition, the reverse of the chosen-unit checks: the
 * configured score if the card's combat type can be placed there, else 0.
 */
using Apex;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
    public class CanUnitBeSetToChosenPosition : OptionScorerBase<Card>
    {
        [ApexSerialization]
        public float score;

        public override float Score(IAIContext context, Card option)
        {
            var ctx = (SophisticatedBotLogic) context;
            if (GameModel.CanUnitBePlaced(ctx.Model, option.unitInfo.combatType, ctx.ChosenPosition.Position, false))
                return score;
            return 0;
        }
    }
}
