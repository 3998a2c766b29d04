/*
 * Returns the configured score when the chosen unit's combat type can be placed at the option's
 * position, else 0; like the attack check, it needs ChosenUnit set to a card first.
 */
using Apex;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
    public class CanChosenUnitBePlace : OptionScorerBase<FieldPositionWrapper>
    {
        [ApexSerialization]
        public float score;

        public override float Score(IAIContext context, FieldPositionWrapper option)
        {
            var ctx = (SophisticatedBotLogic) context;
            if (GameModel.CanUnitBePlaced(ctx.Model, ctx.ChosenUnit.unitInfo.combatType, option.Position, false))
                return score;
            return 0;
        }
    }
}
