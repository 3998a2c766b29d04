/*
 * Scores an empty grid position by the situation in its row. The score adds a small column bonus,
 * the weighted hp and damage of units on both sides across the row's 3 columns, and extra damage
 * terms when one side of the row is empty. Every weight and both combat-type filters are set per
 * scorer through Apex serialization, so the same class can reward or penalise a row depending on
 * its configuration.
 */
using Apex;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class LineSituationScorer : OptionScorerBase<FieldPositionWrapper>
    {
        [ApexSerialization]
        public float ScoreForEnemyUnitHp;

        [ApexSerialization]        
        public float ScoreForEnemyUnitAttack;

        [ApexSerialization]
        public float ScoreForEnemyUnitAttackIfEmptyLine;

        [ApexSerialization]
        public bool FilterEnemiesByCombatType;
        
        [ApexSerialization]
        public UnitCombatType EnemiesRestrictedCombatType;

        [ApexSerialization]
        public float ScoreForFriendlyUnitHp;

        [ApexSerialization]
        public float ScoreForFriendlyUnitAttack;

        [ApexSerialization]
        public float ScoreForFriendlyUnitAttackIfEmptyLine;

        [ApexSerialization]
        public bool FilterFriendsByCombatType;
        
        [ApexSerialization]
        public UnitCombatType FriendsRestrictedCombatType;

        public override float Score(
            IAIContext context,
            FieldPositionWrapper option)
        {
            var ctx = (SophisticatedBotLogic) context;
            // A cell that already holds a unit fetched with false scores 0, so the option's own
            // column never adds to friendsCount.
            if (GameModel.GetUnit(ctx.Model, false, option.Position) != null)
                return 0;
            var score = 0f;
            var row = option.Position.row;
            // Gives +1 to columns 0 and 1.
            if (option.Position.column != 2)
                score++;
            
            var enemyCount = 0;
            var friendsCount = 0;
            for (int i = 0; i < 3; i++)
            {
                var enemyUnit = GameModel.GetUnit(ctx.Model, true, new FieldPosition(row, i));
                var friendlyUnit = GameModel.GetUnit(ctx.Model, false, new FieldPosition(row, i));
                if (enemyUnit != null) enemyCount++;
                if (friendlyUnit != null) friendsCount++;
                // A unit counts unless its side's filter is on and its combat type equals the
                // restricted type; empty cells always pass. Example: with
                // FilterEnemiesByCombatType on and Ranged restricted, a Ranged enemy's terms are
                // dropped and a Melee enemy's are kept.
                int filterEnemiesByTypePassed = enemyUnit == null || !FilterEnemiesByCombatType || enemyUnit.combatType != EnemiesRestrictedCombatType ? 1 : 0;
                int filterFriendsByTypePassed = friendlyUnit == null || !FilterFriendsByCombatType || friendlyUnit.combatType != FriendsRestrictedCombatType ? 1 : 0;
                score += filterFriendsByTypePassed * ScoreForFriendlyUnitHp * UnitPropertiesHelper.GetOverallUnitHp(friendlyUnit) +
                         filterFriendsByTypePassed * ScoreForFriendlyUnitAttack * UnitPropertiesHelper.GetOverallUnitDamage(friendlyUnit, false) +
                         filterEnemiesByTypePassed * ScoreForEnemyUnitHp * UnitPropertiesHelper.GetOverallUnitHp(enemyUnit) +
                         filterEnemiesByTypePassed * ScoreForEnemyUnitAttack * UnitPropertiesHelper.GetOverallUnitDamage(enemyUnit, false);
            }
            
            for (var i = 0; i < 3; i++)
            {
                var enemyUnit = GameModel.GetUnit(ctx.Model, true, new FieldPosition(row, i));
                var friendlyUnit = GameModel.GetUnit(ctx.Model, false, new FieldPosition(row, i));
                // When the row has no enemies, friendly damage gets the extra weight, and the same
                // holds the other way round; on a completely empty row both terms apply.
                if (enemyCount == 0)
                    score += ScoreForFriendlyUnitAttackIfEmptyLine * UnitPropertiesHelper.GetOverallUnitDamage(friendlyUnit, true);
                if (friendsCount == 0)
                    score += ScoreForEnemyUnitAttackIfEmptyLine * UnitPropertiesHelper.GetOverallUnitDamage(enemyUnit, true);
            }

            return score;
        }
    }
}
