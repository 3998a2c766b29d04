/*
 * Sums the weighted overall damage of the three side-true units on each line that
 * GetLinesWithoutUnits reports for side false, then divides by player2Hero's current hp.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class DefenciveStrategy : ContextualScorerBase<SophisticatedBotLogic>
    {
        [ApexSerialization]
        public int scoreForFreeDamageToBotHeroRelatedToHisHp;
        public override float Score(SophisticatedBotLogic context)
        {
            var value = 0f;
            var linesWithoutUnits = GameModel.GetLinesWithoutUnits(context.Model, false);
         
            foreach (var line in linesWithoutUnits)
            {
                for (var i = 0; i < 3; i++)
                {
                    var fieldPosition = new FieldPosition(line, i);                    
                    var unit = GameModel.GetUnit(context.Model, true, fieldPosition);
                    // Example: weight 10 and units dealing 3, 0 and 2 on one such line add 50.
                    // With hp 25 the result is 2.
                    value += scoreForFreeDamageToBotHeroRelatedToHisHp * UnitPropertiesHelper.GetOverallUnitDamage(unit, true);                    
                }

            }

            // This is float division, so hp 0 gives infinity, or NaN when value is also 0.
            value /= context.Model.player2Hero.currentHp;

            return value;
        }
    }
}
