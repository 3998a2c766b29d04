/*
 * Scores a position by its row alone and ignores its column. Each of the 3 cells adds
 * ForEachEnemyUnit when it holds a unit fetched with true and subtracts ForEachFriendUnit when it
 * holds one fetched with false. With the defaults, 2 enemies and 1 friend give 20 - 10 = 10, and
 * the result ranges from -30 to 30.
 */
using Apex;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class EnemyHasUnitInLine : OptionScorerBase<FieldPositionWrapper>
    {
        [ApexSerialization]
        public float ForEachEnemyUnit = 10f;
        
        [ApexSerialization]
        public float ForEachFriendUnit = 10f;

        public override float Score(
            IAIContext context,
            FieldPositionWrapper option)
        {
            var ctx = (SophisticatedBotLogic) context;
            var result = 0f;
            var row = option.Position.row;
            for (int i = 0; i < 3; i++)
            {
                var enemyScore = GameModel.GetUnit(ctx.Model, true, new FieldPosition(row, i)) == null ? 0 : ForEachEnemyUnit;
                var friendScore = GameModel.GetUnit(ctx.Model, false, new FieldPosition(row, i)) == null ? 0 : ForEachFriendUnit;
                result = result + enemyScore - friendScore;
            }
            return result;
        }
    }
}
