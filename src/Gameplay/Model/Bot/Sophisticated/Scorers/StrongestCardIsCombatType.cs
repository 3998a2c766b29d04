/*
 * Returns the strength of the strongest hand unit of the serialized combat type. Strength is
 * overall damage times ScoreForPower plus overall hp times ScoreForHealth.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class StrongestCardIsCombatType : ContextualScorerBase<SophisticatedBotLogic>
    {
        #region Fields
        const int DEFAULT_ATTACK = 5;
        const int DEFAULT_ATTACKS_PER_UNIT = 2;
        #endregion

        [ApexSerialization]
        public UnitCombatType UnitCombatType;

        [ApexSerialization]
        public float ScoreForPower = 10f;

        [ApexSerialization]
        public float ScoreForHealth = 10f;
        public StrongestCardIsCombatType()
        {
        }

        public override float Score(SophisticatedBotLogic context)
        {
            var maxCardStrength = 0f;

            foreach(var card in context.UnitsInHandCards)
            {
                if (card.unitInfo.combatType == UnitCombatType)
                {
                    var overallUnitDamage = UnitPropertiesHelper.GetOverallUnitDamage(card.unitInfo, false);
                    // Example: damage 3 and hp 4 with both weights at 10 give 70. Damage is read
                    // with false here, while the other scorers pass true.
                    var cardStrength = overallUnitDamage * ScoreForPower + UnitPropertiesHelper.GetOverallUnitHp(card.unitInfo) * ScoreForHealth;
                    // The maximum starts at 0, so an empty hand, no unit of this type, or only
                    // non-positive strengths give 0.
                    if (maxCardStrength < cardStrength)
                        maxCardStrength = cardStrength;

                }
            }

            return maxCardStrength;
        }
    }
}
