/*
 * Scores a combo in player2Hero's deck. It counts unit cards that can supply the Block ability and
 * cards whose id equals comboPart2Id, then returns their product times scoreForTwoComboParts, so
 * both parts must be present for a non-zero score.
 */
using System.Linq;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class SpecialStrategyBlock : ContextualScorerBase<SophisticatedBotLogic>
    {
        [ApexSerialization]
        private int comboPart2Id = 8;

        [ApexSerialization]
        private int scoreForTwoComboParts;

        public SpecialStrategyBlock()
        {
        }

        public override float Score(SophisticatedBotLogic context)
        {
            var numberOfBlock = 0;
            var numberOfActivate = 0;
            for (var i = 0; i < context.Model.player2Hero.deck.UnitCards.Length; i++)
            {
                var unit = context.Model.player2Hero.deck.UnitCards[i].unitInfo;
                // Cards without unit info are skipped and count toward neither part.
                if (unit == null) continue;

                var block = UnitInfo.GetAbility(unit, UnitAbilityType.Block);
                if (block != null)
                {
                    numberOfBlock++;
                }

                // A unit that has its own Block ability and also such a trigger is counted twice.
                if (unit.abilities.Any(ability => ability.abilityType == UnitAbilityType.Trigger && ability.effect != null && ability.effect.effectType == AbilityEffectType.AddAbility && ability.effect.effectIdValue == 2))
                {
                    numberOfBlock++;
                }

                if (unit.id == comboPart2Id)
                {
                    numberOfActivate++;
                }
            }

            // Example: two block sources, one matching id and weight 5 give 10. No block source or
            // no matching id gives 0.
            return scoreForTwoComboParts * numberOfBlock * numberOfActivate;
        }
    }
}
