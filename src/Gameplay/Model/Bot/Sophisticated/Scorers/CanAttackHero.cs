/*
 * The placement check runs first and returns early, so the enemy-line query only runs once some
 * hand unit has a legal position. Both an empty hand and a null or empty line array give 0.
 */
using Apex.AI;
using Cards.Model;
using FenleRex;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    /// <summary>
    /// Returns score only if some hand unit can be placed somewhere and GetLinesWithoutUnits(true)
    /// finds an enemy line without units.
    /// </summary>
    public class CanAttackHero : ContextualScorerBase<SophisticatedBotLogic>
    {
        public CanAttackHero()
        {
        }

        public override float Score(SophisticatedBotLogic context)
        {
            if (CanPlaceAnyCard(context) == false)
                return 0;

            return Array.IsNullOrEmpty(GameModel.GetLinesWithoutUnits(context.Model, true))
                ? 0f
                : score;
        }

        /// <summary>
        /// Tries every hand card against every bot position and stops at the first pair that
        /// CanUnitBePlaced accepts. An empty hand or an empty position list gives false.
        /// </summary>
        bool CanPlaceAnyCard(SophisticatedBotLogic context)
        {
            foreach(var card in context.UnitsInHandCards)
            {
                foreach (var position in context.Positions)
                {
                    if (GameModel.CanUnitBePlaced(context.Model, card.unitInfo.combatType, position.Position, false))
                        return true;
                }
            }

            return false;
        }
    }
}
