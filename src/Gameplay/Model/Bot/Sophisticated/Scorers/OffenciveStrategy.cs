/*
 * Mirrors DefenciveStrategy with the sides swapped. It takes the weighted overall damage of side
 * false's three units on each line that GetLinesWithoutUnits reports for side true, and divides it
 * by player1Hero's current hp.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class OffenciveStrategy : ContextualScorerBase<SophisticatedBotLogic>
    {
        [ApexSerialization]
        public int scoreForFreeDamageToPlayerHeroRelatedToHisHp;
        public override float Score(SophisticatedBotLogic context)
        {
            var value = 0f;
            var linesWithoutEnemyUnits = GameModel.GetLinesWithoutUnits(context.Model, true);
         
            foreach (var line in linesWithoutEnemyUnits)
            {
                for (var i = 0; i < 3; i++)
                {
                    var fieldPosition = new FieldPosition(line, i);                    
                    var unit = GameModel.GetUnit(context.Model, false, fieldPosition);
                    // Example: weight 5 and units dealing 4, 4 and 0 add 40. With hp 20 the result
                    // is 2.
                    value += scoreForFreeDamageToPlayerHeroRelatedToHisHp * UnitPropertiesHelper.GetOverallUnitDamage(unit, true);                    
                }

            }

            // This is float division, so hp 0 gives infinity, or NaN when value is also 0.
            value /= context.Model.player1Hero.currentHp;

            return value;
        }
    }
}
