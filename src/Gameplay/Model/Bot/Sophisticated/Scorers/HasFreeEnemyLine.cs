using Apex.AI;
using Cards.Model;
using FenleRex;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    /// <summary>
    /// Returns score when GetLinesWithoutUnits(true) finds an enemy line without units, and 0 otherwise.
    /// </summary>
    public class HasFreeEnemyLine : ContextualScorerBase<SophisticatedBotLogic>
    {
        public HasFreeEnemyLine()
        {
        }

        public override float Score(SophisticatedBotLogic context)
        {
            return Array.IsNullOrEmpty(GameModel.GetLinesWithoutUnits(context.Model, true))
                ? 0f
                : score;
        }
    }
}
