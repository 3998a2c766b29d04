/*
 * Adds score for each pair of a hand unit and a bot position that CanUnitBePlaced accepts for the
 * card's combat type. Unlike the check in CanAttackHero, it counts every pair instead of stopping
 * at the first.
 */
using Apex.AI;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class HasPlacableCards : ContextualScorerBase<SophisticatedBotLogic>
    {

        public HasPlacableCards()
        {
        }

        public override float Score(SophisticatedBotLogic context)
        {
            float num = 0f;
            foreach (var card in context.UnitsInHandCards)
            {
                foreach (var position in context.Positions)
                {
                    if (GameModel.CanUnitBePlaced(context.Model, card.unitInfo.combatType, position.Position, false))
                    {
                        // Example: one card placeable at four positions contributes 4 × score.
                        num += score;
                    }
                }
            }
            return num;
        }
    }
}
