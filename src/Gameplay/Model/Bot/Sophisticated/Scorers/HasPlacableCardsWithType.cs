/*
 * Uses the same pairwise count as HasPlacableCards, limited to hand units whose combat type equals
 * the serialized UnitCombatType. Each card and position pair accepted by CanUnitBePlaced adds
 * score.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class HasPlacableCardsWithType : ContextualScorerBase<SophisticatedBotLogic>
    {
        [ApexSerialization]
        public UnitCombatType UnitCombatType;

        public HasPlacableCardsWithType()
        {
        }

        public override float Score(SophisticatedBotLogic context)
        {
            float num = 0f;
            foreach (var card in context.UnitsInHandCards)
            {
                // Cards of other combat types add nothing, so a hand without this type scores 0.
                if (card.unitInfo.combatType == UnitCombatType)
                {
                    foreach (var position in context.Positions)
                    {
                        if (GameModel.CanUnitBePlaced(context.Model, card.unitInfo.combatType, position.Position, false))
                        {
                            // Example: two matching cards, one placeable at two positions and one
                            // at none, give 2 × score.
                            num += score;
                        }
                    }
                }
            }
            return num;
        }
    }
}
