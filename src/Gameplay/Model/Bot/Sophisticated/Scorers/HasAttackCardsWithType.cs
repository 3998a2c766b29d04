/*
 * Adds score once for each pair of a hand unit of the configured combat type and a bot position
 * where CanUnitAttack accepts that type. The result grows with the number of matching cards and
 * usable positions instead of being a yes/no value.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class HasAttackCardsWithType : ContextualScorerBase<SophisticatedBotLogic>
    {
        [ApexSerialization]
        public UnitCombatType UnitCombatType;

        public HasAttackCardsWithType()
        {
        }

        public override float Score(SophisticatedBotLogic context)
        {
            float num = 0f;
            foreach (var card in context.UnitsInHandCards)
            {
                if (card.unitInfo.combatType == UnitCombatType)
                {
                    foreach (var position in context.Positions)
                    {
                        if (GameModel.CanUnitAttack(context.Model, card.unitInfo.combatType, position.Position, false))
                        {
                            // Example: two matching cards with three accepted positions each give
                            // 6 × score. A hand with no matching card gives 0.
                            num += score;
                        }
                    }
                }
            }
            return num;
        }
    }
}
