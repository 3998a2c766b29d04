/*
 * Gives a position ScoreForCard when at least one unit card in player2Hero's hand can be placed
 * there, and 0 otherwise. It returns at the first card that fits, so one fitting card scores the
 * same as several, and an empty hand scores 0.
 */
using Apex;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class HasCardCanBePlaced : OptionScorerBase<FieldPositionWrapper>
    {
        [ApexSerialization]
        public float ScoreForCard = 100;

        public override float Score(
            IAIContext context,
            FieldPositionWrapper option)
        {
            var ctx = (SophisticatedBotLogic) context;
            foreach (var card in ctx.Model.player2Hero.hand.UnitCards)
            {
                if (GameModel.CanUnitBePlaced(ctx.Model, card.unitInfo.combatType, option.Position, false))
                    return ScoreForCard;
            }

            return 0;
        }
    }
}
