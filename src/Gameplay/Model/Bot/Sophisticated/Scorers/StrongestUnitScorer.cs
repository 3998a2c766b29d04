/*
 * Scores a card by its unit's overall damage and hp, each multiplied by its weight; non-unit cards
 * and cards without unit info score 0. With the default weights, damage 3 and hp 4 give 30 + 40 =
 * 70.
 */
using Apex;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class StrongestUnitScorer : OptionScorerBase<Card>
    {
        [ApexSerialization]
        public float ScoreForPower = 10;
        
        [ApexSerialization]
        public float ScoreForHealth = 10;

        public override float Score(
            IAIContext context,
            Card option)
        {
            if (option.cardType != CardType.Unit || option.unitInfo == null)
                return 0;
            return ScoreForPower * UnitPropertiesHelper.GetOverallUnitDamage(option.unitInfo, false) +
                   ScoreForHealth * UnitPropertiesHelper.GetOverallUnitHp(option.unitInfo);
        }
    }
}
