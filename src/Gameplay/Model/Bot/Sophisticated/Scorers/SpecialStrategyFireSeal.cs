/*
 * Scores a combo in player2Hero's deck. It counts trigger abilities whose effect has the
 * "FireSeal" tag and trigger abilities that fire when an effect with that tag is activated. It
 * returns the product of the two counts times scoreForTwoComboParts.
 */
using System.Linq;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class SpecialStrategyFireSeal : ContextualScorerBase<SophisticatedBotLogic>
    {
        [ApexSerialization]
        private int scoreForTwoComboParts;

        public SpecialStrategyFireSeal()
        {
        }

        public override float Score(SophisticatedBotLogic context)
        {
            int numberOfActivate = 0;
            int numberOfTriggering = 0;

            for (var i = 0; i < context.Model.player2Hero.deck.UnitCards.Length; i++)
            {
                var unit = context.Model.player2Hero.deck.UnitCards[i].unitInfo;
                // Cards without unit info are skipped.
                if (unit == null) continue;

                // Counts abilities, not units, so one unit with two tagged triggers adds 2.
                foreach (var ability in unit.abilities.Where(ability => ability.abilityType == UnitAbilityType.Trigger && ability.effect != null && ability.effect.effectTag == "FireSeal"))
                {
                    numberOfActivate++;
                }

                // A single ability can match both filters and count on both sides.
                foreach (var ability in unit.abilities.Where(ability => ability.abilityType == UnitAbilityType.Trigger && ability.effect != null && ability.triggering != null && ability.triggering.triggerType == TriggerType.AbilityActivated && ability.triggering.activatedEffectTag == "FireSeal"))
                {
                    numberOfTriggering++;
                }
            }

            // Example: three tagged triggers, two reacting ones and weight 4 give 24. Zero on
            // either side gives 0.
            return scoreForTwoComboParts * numberOfActivate * numberOfTriggering;
        }
    }
}
