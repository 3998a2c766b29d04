/*
 * Turns a unit's stats and abilities into rough numbers for the bot: an attack estimate, an
 * effective-HP estimate, a value for its triggered abilities and a score for a kill. Each method
 * looks abilities up with UnitInfo.GetAbility and treats a missing ability as adding nothing.
 */
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated
{
    public static class UnitPropertiesHelper
    {
        private const int DEFAULT_ATTACK = 5;
        private const int DEFAULT_ATTACKS_PER_UNIT = 2;
        /// <summary>
        /// Weights applied to the splash and piercing ability values in the full damage estimate.
        /// </summary>
        private const int SPLASH_DAMAGE_MULTIPLIER = 2;
        private const int PIERCING_DAMAGE_MULTIPLIER = 1;
        private const float DEFAULT_SPECIAL_TRIGGERS_FOR_TURN = 1;
        private const float DEFAULT_TRIGGER_VALUE = 0.3f;
        /// <summary>
        /// Per-ability weights in GetOverallUnitAbilitiesValue, where kill and summon effects count
        /// more than other triggers.
        /// </summary>
        private const float DEFAULT_SUMMON_OR_KILL_TRIGGER_VALUE = 0.7f;
        /// <summary>
        /// Attack plus AttackBonus, times the number of strikes, where AdditionalStrike n gives n +
        /// 1 strikes. The full estimate also adds 2× Thorns, 2× splash and 1× piercing. Example:
        /// attack 3, bonus 1 and strike 1 give 8; adding Thorns 2 and splash 1 gives 8 + 4 + 2 =
        /// 14.
        /// </summary>
        public static int GetOverallUnitDamage(UnitInfo unit, bool justAttackDamage)
        {
            if (unit == null)
            {
                return 0;
            }
            UnitAbility attackBonusAbility = UnitInfo.GetAbility(unit, UnitAbilityType.AttackBonus);
            int attackBonus = attackBonusAbility == null ? 0 : attackBonusAbility.numericValue;
            UnitAbility hpBonusAbility = UnitInfo.GetAbility(unit, UnitAbilityType.HpBonus);
            int hpBonus = hpBonusAbility == null ? 0 : hpBonusAbility.numericValue;
            UnitAbility blockAbility = UnitInfo.GetAbility(unit, UnitAbilityType.Block);
            int block = blockAbility == null ? 0 : (blockAbility.numericValue * 2);
            UnitAbility additionalStrikeAbility = UnitInfo.GetAbility(unit, UnitAbilityType.AdditionalStrike);
            int striker = additionalStrikeAbility == null ? 1 : (additionalStrikeAbility.numericValue + 1);
            UnitAbility devineShieldAbility = UnitInfo.GetAbility(unit, UnitAbilityType.DivineShield);
            int shieldValue = devineShieldAbility == null ? 0 : 5;
            UnitAbility thornsAbility = UnitInfo.GetAbility(unit, UnitAbilityType.Thorns);
            int thornsvalue = thornsAbility == null ? 0 : (thornsAbility.numericValue * 2);
            UnitAbility splashDamageAbility = UnitInfo.GetAbility(unit, UnitAbilityType.SplashDamage);
            int splashDamage = splashDamageAbility == null ? 0 : (splashDamageAbility.numericValue * SPLASH_DAMAGE_MULTIPLIER);
            UnitAbility piercingDamageAbility = UnitInfo.GetAbility(unit, UnitAbilityType.PiercingDamage);
            int piercingDamage = piercingDamageAbility == null ? 0 : (piercingDamageAbility.numericValue * PIERCING_DAMAGE_MULTIPLIER);
            return justAttackDamage ? (unit.baseAttack + attackBonus) * striker
                : (unit.baseAttack + attackBonus) * striker + thornsvalue + splashDamage + piercingDamage;
        }
        /// <summary>
        /// Effective HP is base HP plus HpBonus, twice Block, 5 for Divine Shield and twice
        /// Vampirism. Example: base 6, HpBonus 2, Block 1 and a shield give 6 + 2 + 2 + 5 = 15.
        /// </summary>
        public static int GetOverallUnitHp(UnitInfo unit)
        {
            if (unit == null)
            {
                return 0;
            }
            UnitAbility attackBonusAbility = UnitInfo.GetAbility(unit, UnitAbilityType.AttackBonus);
            int attackBonus = attackBonusAbility == null ? 0 : attackBonusAbility.numericValue;
            UnitAbility hpBonusAbility = UnitInfo.GetAbility(unit, UnitAbilityType.HpBonus);
            int hpBonus = hpBonusAbility == null ? 0 : hpBonusAbility.numericValue;
            UnitAbility blockAbility = UnitInfo.GetAbility(unit, UnitAbilityType.Block);
            int block = blockAbility == null ? 0 : (blockAbility.numericValue * 2);
            UnitAbility additionalStrikeAbility = UnitInfo.GetAbility(unit, UnitAbilityType.AdditionalStrike);
            int striker = additionalStrikeAbility == null ? 1 : (additionalStrikeAbility.numericValue + 1);
            UnitAbility devineShieldAbility = UnitInfo.GetAbility(unit, UnitAbilityType.DivineShield);
            int shieldValue = devineShieldAbility == null ? 0 : 5;
            UnitAbility thornsAbility = UnitInfo.GetAbility(unit, UnitAbilityType.Thorns);
            int thornsvalue = thornsAbility == null ? 0 : (thornsAbility.numericValue * 2);
            UnitAbility vampirismAbility = UnitInfo.GetAbility(unit, UnitAbilityType.Vampirism);
            int vampire = vampirismAbility == null ? 0 : (vampirismAbility.numericValue * 2);
            return unit.baseHp + hpBonus + block + shieldValue + vampire;
        }

        /// <summary>
        /// Adds 0.7 for each Trigger or PermanentBonus ability whose effect kills or summons, and
        /// 0.3 for each other such ability that has an effect, then scales the sum by base HP plus
        /// attack. Example: one summon trigger and one other trigger on a unit with 5 HP and 3
        /// attack give 1.0 × 8 = 8.
        /// </summary>
        public static float GetOverallUnitAbilitiesValue(UnitInfo unit)
        {
            if (unit == null)
            {
                return 0;
            }
            float overallvalue = 0;
            foreach(var ability in unit.abilities)
            {
                if(ability.abilityType == UnitAbilityType.Trigger
                    || ability.abilityType == UnitAbilityType.PermanentBonus)
                {
                    if(ability.effect != null)
                    {
                        if(ability.effect.effectType == AbilityEffectType.Kill
                            || ability.effect.effectType == AbilityEffectType.SummonCreature)
                        {
                            overallvalue += DEFAULT_SUMMON_OR_KILL_TRIGGER_VALUE;
                        }
                        else
                        {
                            overallvalue += DEFAULT_TRIGGER_VALUE;
                        }
                    }
                }
            }
            overallvalue *= unit.baseHp + unit.baseAttack;
            return overallvalue;
        }

        /// <summary>
        /// A kill scores scoreForDamage × 5 × 2; for example, 3 gives 30.
        /// </summary>
        public static int GetScoreForKill(int scoreForDamage)
        {
            return scoreForDamage * DEFAULT_ATTACK * DEFAULT_ATTACKS_PER_UNIT;
        }
        /// <summary>
        /// Returns 2, the attacks-per-unit constant, as a float.
        /// </summary>
        public static float GetDefaultSpecialTriggersPerUnit()
        {
            return DEFAULT_ATTACKS_PER_UNIT;
        }
        /// <summary>
        /// Returns 2, the same constant, as an int.
        /// </summary>
        public static int GetDefaultAttacksPerUnit()
        {
            return DEFAULT_ATTACKS_PER_UNIT;
        }
    }
}
