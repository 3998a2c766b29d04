/*
 * Rates one field position as the target of botLogic.ChosenSpell, so ChosenSpell must be set
 * before this scorer runs. Without it, its info or its effects, the score is 0. Single-target and
 * geometry spells use the same per-position sums as ScoreSpell's matching branches, and other
 * spell kinds score 0 here. The weights are separate serialized fields, so positions rank the same
 * way as in ScoreSpell only when both are configured with the same values.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class ScoreSpellTarget:OptionScorerBase<FieldPositionWrapper>
    {
        [ApexSerialization]
        public int ScoreForDamageOrHeal;

        [ApexSerialization]
        public float AdditionalScoreForKill;

        [ApexSerialization]
        public int ScoreForSimpleAbility;

        [ApexSerialization]
        public float RelatedScoreForSilence;

        public override float Score(IAIContext context, FieldPositionWrapper option)
        {
            SophisticatedBotLogic botLogic = (SophisticatedBotLogic) context;

            if (botLogic.ChosenSpell == null)
                return 0;

            if (botLogic.ChosenSpell.spellInfo == null)
                return 0;

            var spellInfo = botLogic.ChosenSpell.spellInfo;
            if (spellInfo.effects == null)
                return 0;

            var value = 0f;
            if (SpellPropertiesHelper.IsSimpleTargetingSpell(spellInfo))
            {                
                for (var i = 0; i < spellInfo.effects.Count; i++)
                {
                    // The target lookup does not depend on i, so all effects are valued against
                    // the unit at this position.
                    var target = SpellPropertiesHelper.GetSpellTargetUnit(botLogic.Model, spellInfo, option.Position, false);

                    value += SpellPropertiesHelper.GetOverallEffectValue(spellInfo.effects[i], target, ScoreForDamageOrHeal, ScoreForSimpleAbility, AdditionalScoreForKill, RelatedScoreForSilence);

                }
            }
            else if (SpellPropertiesHelper.IsSimpleGeometryTargetingSpell(spellInfo))
            {
                
                // Side of the geometry effect, passed into SingleTarget together with the option's
                // position.
                var firstPlayerEffect = SpellPropertiesHelper.SpellTargetBelongsToPlayer1(spellInfo, false);

                for (var i = 0; i < spellInfo.effects.Count; i++)
                {
                    int count;
                    // The out count from the geometry query is passed to the value helper along
                    // with targetsCount.
                    var targetsCount = SpellPropertiesHelper.GetTargetsCountByGeometry(botLogic.Model, spellInfo, new SingleTarget(firstPlayerEffect, false, false, option.Position), i, out count);

                    value += SpellPropertiesHelper.GetOverallEffectValue(spellInfo.effects[i], targetsCount,
                        ScoreForDamageOrHeal, ScoreForSimpleAbility,
                        AdditionalScoreForKill, count);

                }
            }

            // Unlike ScoreSpell, no maximum is taken here. Each call values only its own position.
            return value;
        }
    }
}
