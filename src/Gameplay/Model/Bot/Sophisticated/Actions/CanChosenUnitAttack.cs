/*
 * Returns the configured score when the chosen unit could attack the option's position, else 0;
 * ChosenUnit must hold a card before scoring, since ProduceCommands resets it to null.
 */
using Apex;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
    public class CanChosenUnitAttack : OptionScorerBase<FieldPositionWrapper>
    {
        [ApexSerialization]
        public float score;

        public override float Score(
            IAIContext context,
            FieldPositionWrapper option)
        {
            var ctx = (SophisticatedBotLogic) context;
            if (BattleProcessHelper.CanChosenUnitAttack(ctx.Model, ctx.ChosenUnit.unitInfo, option.Position, false))
                return score;
            return 0;
        }
    }
}
