/*
 * Rates one card option for casting. A null option means casting nothing and gets ScoreForNoSpell;
 * non-spells and spells without info or effects get 0. Spell kinds are tried in a fixed order
 * (warlord targeting, global, single target, geometry), and only the first matching branch runs,
 * so a spell matching none scores 0. The two targeting branches try every bot position and keep
 * the best value. ScoreSpellTarget applies the same per-position formulas to botLogic.ChosenSpell.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;
using UnityEngine;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class ScoreSpell : OptionScorerBase<Card>
    {
        /// <summary>
        /// Returned for the null option, so it competes directly with every spell's score.
        /// </summary>
        [ApexSerialization]
        public int ScoreForNoSpell;


        /// <summary>
        /// Multiplies each effect's numeric value in the warlord branch and is passed to the value
        /// helpers in the other branches.
        /// </summary>
        [ApexSerialization]
        public int ScoreForDamageOrHeal;

        /// <summary>
        /// Passed to GetOverallEffectValue in the global, single-target and geometry branches.
        /// </summary>
        [ApexSerialization]
        public float AdditionalScoreForKill;

        /// <summary>
        /// Passed to GetOverallEffectValue in the same three branches as AdditionalScoreForKill.
        /// </summary>
        [ApexSerialization]
        public int ScoreForSimpleAbility;

        /// <summary>
        /// Used only by the single-target branch.
        /// </summary>
        [ApexSerialization]
        public float RelatedScoreForSilence;



        public override float Score(IAIContext context, Card option)
        {
            SophisticatedBotLogic botLogic = (SophisticatedBotLogic)context;
            if (option == null)
                return ScoreForNoSpell;
            if (option.cardType != CardType.Spell)
                return 0;

            if (option.spellInfo == null)
                return 0;

            var spellInfo = option.spellInfo;
            if (spellInfo.effects == null)
                return 0;

            var overallValue = 0f;

            if(SpellPropertiesHelper.IsSimpleWarlordTargetingSpell(spellInfo))
            {
                // Example: effects of 3 and 2 with weight 10 give 50. No target or position lookup
                // is done here.
                foreach (var effect in spellInfo.effects)
                    overallValue += effect.effectNumericValue * ScoreForDamageOrHeal;
            }
            else if (SpellPropertiesHelper.IsSimpleGlobalTargetingSpell(spellInfo))
            {
               
                for (var i = 0; i < spellInfo.effects.Count; i++)
                {
                    int unitsCount;

                    float percentOfTotalHpDamageInfo;
                    // Each effect index is counted separately. unitsCount and
                    // percentOfTotalHpDamageInfo come back as out values and are passed on to the
                    // value helper.
                    var count = SpellPropertiesHelper.GetTargetsCountForGlobalTargeting(botLogic.Model, spellInfo, i, out unitsCount, out percentOfTotalHpDamageInfo);
                    overallValue += SpellPropertiesHelper.GetOverallEffectValue(spellInfo.effects[i], count, ScoreForDamageOrHeal, ScoreForSimpleAbility, AdditionalScoreForKill, unitsCount, percentOfTotalHpDamageInfo); 
                }

            }
            else if(SpellPropertiesHelper.IsSimpleTargetingSpell(spellInfo))
            {
                FieldPositionWrapper bestPosition = null;
                var maximalValue = 0f;

                // Each position gets the summed value of all effects against the unit that
                // GetSpellTargetUnit returns there.
                foreach (var position in botLogic.Positions)
                {
                    var value = 0f;
                    for (var i = 0; i < spellInfo.effects.Count; i++)
                    {
                        // The target depends only on the position and not on i, so every effect is
                        // scored against the same unit.
                        var target = SpellPropertiesHelper.GetSpellTargetUnit(botLogic.Model, spellInfo, position.Position, false);
                   
                            value += SpellPropertiesHelper.GetOverallEffectValue(spellInfo.effects[i], target, ScoreForDamageOrHeal, ScoreForSimpleAbility, AdditionalScoreForKill, RelatedScoreForSilence);

                    }
                    // The comparison is strict and starts from 0. Ties keep the earlier position,
                    // and if no position scores above 0 the result stays 0.
                    if(maximalValue < value)
                    {
                        maximalValue = value;
                        bestPosition = position;
                    }
                }

                overallValue = maximalValue;
            }
            else if(SpellPropertiesHelper.IsSimpleGeometryTargetingSpell(spellInfo))
            {
                FieldPositionWrapper bestPosition = null;
                var maximalValue = 0f;
                // The side the geometry applies to is worked out once, before the position loop.
                var firstPlayerEffect = SpellPropertiesHelper.SpellTargetBelongsToPlayer1(spellInfo, false);

                foreach (var position in botLogic.Positions)
                {
                    var value = 0f;
                    for (var i = 0; i < spellInfo.effects.Count; i++)
                    {
                        int count;
                        // targetsCount and the out count for the geometry at this position feed
                        // this effect's value.
                        var targetsCount = SpellPropertiesHelper.GetTargetsCountByGeometry(botLogic.Model, spellInfo, new SingleTarget(firstPlayerEffect, false, false,  position.Position), i, out count);

                        value += SpellPropertiesHelper.GetOverallEffectValue(spellInfo.effects[i], targetsCount,
                            ScoreForDamageOrHeal, ScoreForSimpleAbility,
                            AdditionalScoreForKill, count); 

                    }
                    // Same rule as the single-target branch: strict comparison from 0, so ties
                    // keep the first position and non-positive values leave 0.
                    if (maximalValue < value)
                    {
                        maximalValue = value;
                        bestPosition = position;
                    }
                }

                overallValue = maximalValue;
            }
            
            // Logged for every spell that passes the null checks, including spells that match no
            // branch.
            Debug.Log($"Score of spell: {spellInfo.spellName} score: {overallValue}");
            return overallValue;
        }
    }
}
