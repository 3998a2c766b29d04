/*
 * Gives a card the score, 20 by default, when its combat type equals either configured type, and 0
 * otherwise; setting both types to the same value makes it match a single type.
 */
using Apex;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
    public class FilterCardType : OptionScorerBase<Card>
    {
        [ApexSerialization]
        public UnitCombatType unitCombatType;
        
        [ApexSerialization]
        public UnitCombatType unitAdditionalCombatType;
        
        [ApexSerialization]
        public float score = 20;

        public override float Score(IAIContext context, Card option)
        {
            if (option.unitInfo.combatType == unitCombatType || option.unitInfo.combatType == unitAdditionalCombatType)
                return score;
            return 0;
        }
    }
}
