/*
 * Rates spells for the bot in two steps: it classifies a spell's effects by how they pick targets,
 * then counts or inspects those targets and turns each effect into a score. The Is...Spell checks
 * classify a whole spell from per-effect rules. GetTargetsCountForGlobalTargeting and
 * GetTargetsCountByGeometry scan the 4×3 board through BattleProcessHelper and GameModel to count
 * targets and find the lowest HP among them. The first GetOverallEffectValue overload turns those
 * counts into a score for area effects, and the second scores one effect against a single target
 * unit. Summon and transmute effects look up unit data by id in the global balance data.
 */
using Cards.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gameplay.Model.Bot.Sophisticated
{
    public static class SpellPropertiesHelper
    {
        private const int DEFAULT_ATTACK = 5;
        private const int DEFAULT_ATTACKS_PER_UNIT = 2;
        private const float CREATURE_LEVEL_MULTIPLIER = 0.15f;
        private const int DEFAULT_UNIT_POWER = 15;
        /// <summary>
        /// Counts target units number for global spell
        /// </summary>
        public static int GetTargetsCountForGlobalTargeting(
            GameModel model,
            SpellInfo spell,
            int effectNum,
            out int minHp,
            out float averageAttack,
            bool player1Spell = false
        )
        {
            // These defaults are returned whenever nothing is counted. minHp stays int.MaxValue,
            // so the kill bonus in GetOverallEffectValue, which needs minHp at or below the
            // damage, cannot fire.
            minHp = int.MaxValue;
            averageAttack = 0;
            if (!IsSimpleGlobalTargeting(spell, effectNum))
            {
                return 0;
            }
            var effect = spell.effects[effectNum];
            // Random targeting hits a single unit, so the final count collapses to 1 or 0.
            bool randomTargeting = effect.target.targetType == TargetingType.RandomPlaceAllySide
                || effect.target.targetType == TargetingType.RandomAlly
                || effect.target.targetType == TargetingType.RandomEnemy;
            bool player1Targeting = false;
            // AllEnemies and RandomEnemy look at the opposing side; every other target type looks
            // at the caster's own side.
            switch(effect.target.targetType)
            {
                case TargetingType.AllEnemies:
                case TargetingType.RandomEnemy:
                    player1Targeting = !player1Spell;
                    break;
                default:
                    player1Targeting = player1Spell;
                    break;
            }
            int count = 0;
            // Effect types without a case here leave count at 0.
            switch (effect.effectType)
            {
                case AbilityEffectType.AddAbility:
                    // For the enum's default value and for ReduceByAttack, buildings are left out
                    // of both the count and the average attack; other abilities count every unit.
                    if (effect.effectIdValue == (int)default(UnitAbilityType)
                        || effect.effectIdValue == (int)UnitAbilityType.ReduceByAttack)
                    {
                        float avgAtk = 0;
                        BattleProcessHelper.DoForEachUnit(model, player1Targeting,
                            (un, pos) =>
                            {
                                if (un.combatType != UnitCombatType.Building)
                                {
                                    count++;
                                    avgAtk += un.baseAttack;
                                }
                            });
                        // The divide is guarded, so no matching units leaves averageAttack at 0.
                        averageAttack = count > 0 ? avgAtk / count : 0;
                    }
                    else
                    {
                        float avgAtk = 0;
                        BattleProcessHelper.DoForEachUnit(model, player1Targeting,
                            (un, pos) =>
                            {
                                count++;
                                avgAtk += un.baseAttack;
                            });
                        averageAttack = count > 0 ? avgAtk / count : 0;
                    }
                    break;
                case AbilityEffectType.Damage:
                    // Copied to a local because C# lambdas cannot use out parameters, then copied
                    // back after the scan.
                    int minhp = minHp;
                    BattleProcessHelper.DoForEachUnit(model, player1Targeting,
                        (un, pos) =>
                        {
                            if (un.currentHp < minhp)
                            {
                                minhp = un.currentHp;
                            }
                            count++;
                        });
                    minHp = minhp;
                    break;
                case AbilityEffectType.Heal:
                    // Counts units whose baseHp is above 1.5 × currentHp, meaning units below two
                    // thirds of their base HP. Example: a unit with baseHp 10 counts at currentHp
                    // 6 (9 < 10) but not at 7 (10.5).
                    count =
                        BattleProcessHelper.GetUnitsCount(model, player1Targeting,
                            (un) => { return un.baseHp > (un.currentHp * 1.5f); }); // Works only for 50% damage units
                    break;
                case AbilityEffectType.SummonCreature:
                    // An unknown unit id gives 0. Otherwise the count is the number of free cells
                    // that accept the summoned unit's combat type.
                    UnitInfo unitToSummon = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData,
                        effect.effectIdValue);
                    if (unitToSummon == null)
                    {
                        return 0;
                    }
                    count = BattleProcessHelper.GetFreePlacesCount(
                        model,
                        player1Targeting,
                        unitToSummon.combatType);
                    break;
            }
            if (randomTargeting)
            {
                return count > 0 ? 1 : 0;
            }
            return count;
        }
        /// <summary>
        /// Counts the units a Damage effect would hit around the chosen target, using
        /// BattleProcess.FilterTargetByGeometry with the effect's position filter, and reports
        /// their lowest current HP. Only spells with an initial target and a Damage effect qualify;
        /// other cases return 0 with minHp left at int.MaxValue.
        /// </summary>
        public static int GetTargetsCountByGeometry(
            GameModel model,
            SpellInfo spell,
            SingleTarget spellTarget,
            int effectNum,
            out int minHp,
            bool player1Spell = false)
        {
            minHp = int.MaxValue;
            if (spell == null)
            {
                return 0;
            }
            if (spell.initialTargetType == SpellTargetingType.None)
            {
                return 0;
            }
            if (spell.effects == null || spell.effects.Count <= effectNum)
            {
                return 0;
            }
            var effect = spell.effects[effectNum];
            if (effect.effectType != AbilityEffectType.Damage)
            {
                return 0;
            }
            // Uses the same side rule as SpellTargetBelongsToPlayer1: Enemy and AnyPlaceEnemySide
            // point at the opponent. Example: player1Spell false with Enemy targeting gives true,
            // the player 1 side.
            bool correctSide = player1Spell != (spell.initialTargetType == SpellTargetingType.AnyPlaceEnemySide ||
                spell.initialTargetType == SpellTargetingType.Enemy);
            if (effect.target == null)
            {
                return 0;
            }
            // A main-target-only effect counts as exactly one target without reading any HP, so
            // minHp stays int.MaxValue.
            if (effect.target.targetType == TargetingType.MainTargetOnly)
            {
                return 1;
            }
            // Type filters are not modeled, so effects that use them count as having no targets.
            if (effect.target.typeFilter != TargetTypeFilter.None ||
                effect.target.additionalTypeFilter != TargetTypeFilter.None)
            {
                return 0;
            }
            
            int count = 0;
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    FieldPosition pos = new FieldPosition(row, column);
                    var unit = GameModel.GetUnit(model, correctSide, pos);
                    if(unit != null)
                    {
                        // Each occupied cell is wrapped as a target so the shared geometry filter
                        // can compare it against spellTarget.
                        SingleTarget unitTarget = new SingleTarget(correctSide, false, true, pos);
                        bool inGeometry = BattleProcess
                            .FilterTargetByGeometry(unitTarget, effect.target.positionFilter, spellTarget);
                        if (inGeometry)
                        {
                            if(unit.currentHp < minHp)
                            {
                                minHp = unit.currentHp;
                            }
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Check, if spell is something like "Bash Hero"
        /// </summary>
        private static bool IsSimpleWarlordTargeting(SpellInfo spell, int effectNum)
        {
            // Accepts an effect on a spell with no initial target when the effect's target is
            // null, or when it is a warlord target with a Damage or Heal effect. An effect index
            // past the end of the effects list is rejected.
            if (spell == null)
            {
                return false;
            }
            if (spell.initialTargetType != SpellTargetingType.None)
            {
                return false;
            }
            if (spell.effects == null || spell.effects.Count <= effectNum)
            {
                return false;
            }
            var effect = spell.effects[effectNum];
            if (effect.target == null)
            {
                return true;
            }
            if (effect.target.targetType != TargetingType.AllyWarlord
                && effect.target.targetType != TargetingType.EnemyWarlord)
            {
                return false;
            }
            if (effect.effectType != AbilityEffectType.Damage
                && effect.effectType != AbilityEffectType.Heal)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check, if spell is something like "60% HP Heal"
        /// </summary>
        private static bool IsSimpleTargeting(SpellInfo spell, int effectNum, bool allowFreePlaceTargeting)
        {
            // Requires an Ally or Enemy initial target or, when allowFreePlaceTargeting is set,
            // one of the three place-based types. The effect must then have a null target, or hit
            // only the main target with the All position filter and no type filters.
            if (spell == null)
            {
                return false;
            }
            bool freeTargeting = allowFreePlaceTargeting &&
                    (spell.initialTargetType == SpellTargetingType.FreePlaceAllySide ||
                    spell.initialTargetType == SpellTargetingType.AnyPlaceEnemySide ||
                    spell.initialTargetType == SpellTargetingType.AnyPlaceAllySide);
            if (spell.initialTargetType != SpellTargetingType.Ally &&
                spell.initialTargetType != SpellTargetingType.Enemy && !freeTargeting)
            {
                return false;
            }
            if (spell.effects == null || spell.effects.Count <= effectNum)
            {
                return false;
            }
            var effect = spell.effects[effectNum];
            if (effect.target == null)
            {
                return true;
            }
            if (effect.target.targetType != TargetingType.MainTargetOnly)
            {
                return false;
            }
            if (effect.target.positionFilter != TargetPositionFilter.All)
            {
                return false;
            }
            if (effect.target.typeFilter != TargetTypeFilter.None)
            {
                return false;
            }
            if (effect.target.additionalTypeFilter != TargetTypeFilter.None)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check, if spell is something like "Live Working Unit"
        /// </summary>
        private static bool IsSimpleGlobalTargeting(SpellInfo spell, int effectNum)
        {
            // Any target type and any type filter are accepted here. The only requirements are no
            // initial target, a present effect target and the All position filter.
            if (spell == null)
            {
                return false;
            }
            if (spell.initialTargetType != SpellTargetingType.None)
            {
                return false;
            }
            if (spell.effects == null || spell.effects.Count <= effectNum)
            {
                return false;
            }
            var effect = spell.effects[effectNum];
            if (effect.target == null)
            {
                return false;
            }
            if (effect.target.positionFilter != TargetPositionFilter.All)
            {
                return false;
            }
            return true;
        }

        private static bool IsSimpleGeometryTargeting(SpellInfo spell, int effectNum)
        {
            // Needs an all-allies target type, a position filter narrower than All and no type
            // filters; the spell's initial target type is not checked here.
            if (spell == null)
            {
                return false;
            }
            if (spell.effects == null || spell.effects.Count <= effectNum)
            {
                return false;
            }
            var effect = spell.effects[effectNum];
            if (effect.target == null)
            {
                return false;
            }
            if (effect.target.targetType != TargetingType.AllAlliesIncludingMainTarget
                && effect.target.targetType != TargetingType.AllAlliesWithoutMainTarget)
            {
                return false;
            }
            if (effect.target.typeFilter != TargetTypeFilter.None)
            {
                return false;
            }
            if (effect.target.additionalTypeFilter != TargetTypeFilter.None)
            {
                return false;
            }
            if (effect.target.positionFilter == TargetPositionFilter.All) // That means Targeting will be global
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every effect must pass the warlord check, so a spell with an empty effects list passes.
        /// </summary>
        public static bool IsSimpleWarlordTargetingSpell(SpellInfo spell)
        {
            if (spell == null)
            {
                return false;
            }
            if (spell.effects == null)
            {
                return false;
            }
            for (int i = 0; i < spell.effects.Count; i++)
            {
                if (!IsSimpleWarlordTargeting(spell, i))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Every effect must hit only its main target, and place-based initial targets are refused;
        /// an empty effects list passes.
        /// </summary>
        public static bool IsSimpleTargetingSpell(SpellInfo spell)
        {
            if (spell == null)
            {
                return false;
            }
            if (spell.effects == null)
            {
                return false;
            }
            for (int i = 0; i < spell.effects.Count; i++)
            {
                if (!IsSimpleTargeting(spell, i, false))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Every effect must pass IsSimpleGlobalTargeting; an empty effects list passes.
        /// </summary>
        public static bool IsSimpleGlobalTargetingSpell(SpellInfo spell)
        {
            if (spell == null)
            {
                return false;
            }
            if (spell.effects == null)
            {
                return false;
            }
            for (int i = 0; i < spell.effects.Count; i++)
            {
                if (!IsSimpleGlobalTargeting(spell, i))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Each effect must be either a geometry effect or a simple single-target one (place-based
        /// initial targets allowed), and at least one must be geometry, so an empty list returns
        /// false. Example: an all-allies area effect plus a main-target effect passes, while two
        /// main-target effects do not.
        /// </summary>
        public static bool IsSimpleGeometryTargetingSpell(SpellInfo spell)
        {
            if (spell == null)
            {
                return false;
            }
            if (spell.effects == null)
            {
                return false;
            }
            bool atLeastOneGeometry = false;
            for (int i = 0; i < spell.effects.Count; i++)
            {
                if (IsSimpleGeometryTargeting(spell, i))
                {
                    atLeastOneGeometry = true;
                    continue;
                }
                if (!IsSimpleTargeting(spell, i, true))
                {
                    return false;
                }
            }
            return atLeastOneGeometry;
        }
        public static bool SpellTargetBelongsToPlayer1(SpellInfo spell, bool player1Spell = false)
        {
            // Unlike the checks above, this requires a non-null spell, since its initialTargetType
            // is read directly.
            switch (spell.initialTargetType)
            {
                case SpellTargetingType.Enemy:
                case SpellTargetingType.AnyPlaceEnemySide:
                    return !player1Spell;
                default:
                    return player1Spell;
            }
        }
        public static UnitInfo GetSpellTargetUnit(GameModel model,
            SpellInfo spell,
            FieldPosition spellTarget,
            bool player1Spell = false)
        {
            // Reads the unit at spellTarget on the side that SpellTargetBelongsToPlayer1 picks.
            bool player1Target = SpellTargetBelongsToPlayer1(spell, player1Spell);
            return GameModel.GetUnit(model, player1Target, spellTarget);
        }

        /// <summary>
        /// Calculates score for each effect including outer filters
        /// </summary>
        public static float GetOverallEffectValue(
            AbilityEffect effect,
            int targetsCount,
            int scoreForDamageOrHeal,
            int scoreForSimpleAbility,
            float additionalScoreForKill,
            int minHp,
            float averageAttack = 0
        )
        {
            // For AddAbility in area scoring, ReduceByAttack is weighted by the targets' average
            // attack, Blind by 5 and any other ability by 1. Example: 3 targets, Blind,
            // scoreForSimpleAbility 2 and numeric value 1 give 3 × 5 × 2 × 1 = 30.
            switch (effect.effectType)
            {
                case AbilityEffectType.AddAbility:
                    float abilityValue = effect.effectIdValue == (int)UnitAbilityType.ReduceByAttack ? averageAttack :
                        effect.effectIdValue == (int)UnitAbilityType.Blind ? 5 : 1;
                    return targetsCount * abilityValue * scoreForSimpleAbility * effect.effectNumericValue;
                case AbilityEffectType.Heal:
                    // Example: a heal of 15 on 2 targets with score 2 scores 2 × 2 × 10 = 40.
                    return scoreForDamageOrHeal * targetsCount
                        * (effect.effectNumericValue > 10 ? 10 : effect.effectNumericValue); // We would not count Heals more than 10
                case AbilityEffectType.Damage:
                    // Damage adds a flat kill bonus of additionalScoreForKill × 15 × score when
                    // the weakest target would die. Example: score 2, 2 targets, damage 4, minHp 3
                    // and kill factor 0.5 give 16 + 15 = 31.
                    return scoreForDamageOrHeal * targetsCount * effect.effectNumericValue
                        + (minHp <= effect.effectNumericValue ? (additionalScoreForKill * 15 * scoreForDamageOrHeal) : 0);
                case AbilityEffectType.SummonCreature:
                    var unitSummoned = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue);
                    if (unitSummoned == null)
                    {
                        return 0;
                    }
                    float unitPowerMultiplier = 1 + effect.effectNumericValue * CREATURE_LEVEL_MULTIPLIER;
                    // A summon is valued at the summoned unit's base HP plus base attack,
                    // multiplied by the number of free cells counted.
                    return scoreForDamageOrHeal
                        * (unitSummoned.baseHp + unitSummoned.baseAttack)
                        * targetsCount;
                case AbilityEffectType.SummonRune:
                case AbilityEffectType.SummonPentagrammRune:
                    // Rune effects score linearly in their numeric value and target count; effect
                    // types without a case score 0.
                    return scoreForSimpleAbility * effect.effectNumericValue * targetsCount;
            }
            return 0;
        }

        /// <summary>
        /// Unit ids for which removing abilities is worth anything; against any other target,
        /// RemoveAbilities scores 0.
        /// </summary>
        private static readonly List<int> _unitsToSilence = new List<int>()
        {
            (int)EUnitId.BaseMinotaurKing,
            (int)EUnitId.BaseWarpriest,
            (int)EUnitId.BaseFurgat,
            (int)EUnitId.BaseDeacon,
            (int)EUnitId.BaseAndrey,
        };


        public static float GetOverallEffectValue(
            AbilityEffect effect,
            UnitInfo spellTarget,
            int scoreForDamageOrHeal,
            int scoreForSimpleAbility,
            float additionalScoreForKill,
            float relatedScoreForSilence)
        {
            // A missing target unit scores 0. Most cases weigh the target by its current HP plus
            // base attack.
            if(spellTarget == null)
            {
                return 0;
            }
            float unitHealthWithAttack = spellTarget.currentHp + + spellTarget.baseAttack;
            switch (effect.effectType)
            {
                case AbilityEffectType.AddAbility:
                    // Uses the same weights as the area overload, except that ReduceByAttack uses
                    // this target's own attack. Applying ReduceByAttack or Blind to a unit that
                    // already has it scores 0. Example: attack 4, ReduceByAttack,
                    // scoreForSimpleAbility 2 and numeric value 1 give 8.
                    int abilityValue = effect.effectIdValue == (int)UnitAbilityType.ReduceByAttack ? spellTarget.baseAttack :
                        effect.effectIdValue == (int)UnitAbilityType.Blind ? 5 : 1;
                    if (effect.effectIdValue == (int)UnitAbilityType.ReduceByAttack ||
                        effect.effectIdValue == (int)UnitAbilityType.Blind)
                    {
                        if (UnitInfo.GetAbility(spellTarget, (UnitAbilityType)effect.effectIdValue) != null)
                        {
                            abilityValue = 0;
                        }
                    }
                    return abilityValue * scoreForSimpleAbility * effect.effectNumericValue;
                case AbilityEffectType.Damage:
                    // The kill bonus needs lethal damage and no Divine Shield on the target.
                    // Example: HP 3, attack 2, damage 3, score 2 and kill factor 1 give 6 + 1 × 5
                    // × 2 = 16.
                    return scoreForDamageOrHeal * effect.effectNumericValue
                        + (spellTarget.currentHp <= effect.effectNumericValue
                        && UnitInfo.GetAbility(spellTarget, UnitAbilityType.DivineShield) == null
                        ? (additionalScoreForKill * unitHealthWithAttack * scoreForDamageOrHeal) : 0);
                case AbilityEffectType.Heal:
                    // Only missing HP counts. Example: base 10, current 4 and heal 3 give 3, while
                    // a unit at full health scores 0.
                    int heal = spellTarget.baseHp - spellTarget.currentHp > effect.effectNumericValue ? effect.effectNumericValue :
                        spellTarget.baseHp - spellTarget.currentHp;
                    return scoreForDamageOrHeal * heal;
                case AbilityEffectType.Kill:
                    // Kill always scores current HP plus the kill bonus, with no shield check.
                    return scoreForDamageOrHeal * spellTarget.currentHp
                        + additionalScoreForKill * unitHealthWithAttack * scoreForDamageOrHeal;
                case AbilityEffectType.RemoveAbilities:
                    if (!_unitsToSilence.Contains(spellTarget.id))
                    {
                        return 0;
                    }
                    return relatedScoreForSilence * unitHealthWithAttack * scoreForDamageOrHeal;
                case AbilityEffectType.Transmute:
                    // An unknown result unit counts as removing the target outright. Otherwise the
                    // score is the HP plus attack lost, which is negative when the new unit is
                    // stronger.
                    UnitInfo transmuteTarget = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue);
                    if (transmuteTarget == null)
                    {
                        return unitHealthWithAttack * scoreForDamageOrHeal;
                    }
                    float newUnitHealthWithAttack = transmuteTarget.baseHp + transmuteTarget.baseAttack;
                    return (unitHealthWithAttack - newUnitHealthWithAttack) * scoreForDamageOrHeal;
            }
            return 0;
        }
    }
}
