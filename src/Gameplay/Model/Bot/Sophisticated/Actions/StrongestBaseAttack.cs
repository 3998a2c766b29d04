/*
 * Scores a card linearly by its unit's base attack: with the default weight of 10 per point, a
 * base attack of 3 scores 30.
 */
using Apex;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
    public class StrongestBaseAttack : OptionScorerBase<Card>
    {
        [ApexSerialization]
        public float ScoreForEachPower = 10;

        public override float Score(
            IAIContext context,
            Card option)
        {
            var ctx = (SophisticatedBotLogic) context;
            return option.unitInfo.baseAttack * ScoreForEachPower;
        }
    }
}
