/*
 * Adds ForEachEnemyUnit for each line that GetLinesWithoutUnits reports for side false where
 * LineHasUnits finds side-true units.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;
using UnityEngine;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class HeroUnderAttack : ContextualScorerBase<SophisticatedBotLogic>
    {
        [ApexSerialization]
        public float ForEachEnemyUnit = 100f;

        public HeroUnderAttack()
        {
        }

        public override float Score(SophisticatedBotLogic context)
        {
            float num = 0f;
            var enemies = GameModel.GetLinesWithoutUnits(context.Model, false);
            foreach (var line in enemies)
            {
                if (GameModel.LineHasUnits(context.Model, line, true))
                {
                    // Added once per line no matter how many units stand there. Example: two such
                    // lines with the default 100 give 200.
                    num += ForEachEnemyUnit;
                }
            }
            return num;
        }
    }
}
