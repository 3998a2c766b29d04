/*
 * Holds a spell card's data in two forms: SpellInfoScriptable, an editor asset, and SpellInfo, the
 * serializable runtime form that FromScriptable builds from it. DeepCopy and
 * DeepCopyFromBasicBalance build a new SpellInfo with each effect passed through
 * AbilityEffect.Copy, and the latter also clears effect parts set to None. LoadBalanceDataForSpell
 * overwrites each effect's value and duration from balance data, then calls UpgradeSpell, which
 * adds the per-level upgrade steps on top. ValueEqual and StringDiff compare spells by id,
 * targeting type and random flag only.
 */
using Lean.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cards.Model
{
    /// <summary>
    /// Editor-created asset mirroring SpellInfo's fields; FromScriptable turns it into a SpellInfo.
    /// </summary>
    [CreateAssetMenu(fileName = "SpellInfo", menuName = "CardsGameModel/SpellInfo")]
    public class SpellInfoScriptable : ScriptableObject
    {
        public bool isCard;
        public int id = -1;
        public string spellName;
        public SpellTargetingType initialTargetType;
        public Race race;
        public bool hasGlobalAnimation;
        public bool hasOwnAnimation;
        public int level;
        public bool randomEffect;
        public CardRarity rarity;
        public List<AbilityEffect> effects;
    }

    [Serializable]
    public class SpellInfo
    {
        public int id;
        public string spellName;
        public SpellTargetingType initialTargetType;
        public bool hasGlobalAnimation;
        public bool hasOwnAnimation;
        public int level;
        public bool randomEffect;
        public List<AbilityEffect> effects;

        public bool isCard;
        public Race race;
        public CardRarity rarity;

        /// <summary>
        /// A null effects list becomes an empty one, which lets the copy methods pass null and then
        /// Add their effects.
        /// </summary>
        public SpellInfo(int id, string name, SpellTargetingType initialTargetType, int level, bool randomEffect, List<AbilityEffect> effects, bool hasGlobalAnimation, bool hasOwnAnimation, bool isCard, Race race, CardRarity rarity)
        {
            this.id = id;
            this.spellName = name;
            this.level = level;
            this.randomEffect = randomEffect;
            this.effects = effects;
            if (this.effects == null)
                this.effects = new List<AbilityEffect>();

            this.initialTargetType = initialTargetType;

            this.hasGlobalAnimation = hasGlobalAnimation;
            this.hasOwnAnimation = hasOwnAnimation;

            this.isCard = isCard;
            this.race = race;
            this.rarity = rarity;
        }

        /// <summary>
        /// Returns null for null input; the effects list is new and each entry goes through
        /// AbilityEffect.Copy.
        /// </summary>
        public static SpellInfo DeepCopy(SpellInfo other)
        {
            if(other == null)
                return null;

            SpellInfo res = new SpellInfo(other.id, other.spellName, other.initialTargetType, other.level, other.randomEffect, null,
                other.hasGlobalAnimation, other.hasOwnAnimation, other.isCard, other.race, other.rarity);

            if(other.effects != null)
                for(int i=0; i<other.effects.Count; i++)
                    res.effects.Add(AbilityEffect.Copy(other.effects[i]));

            return res;
        }

        /// <summary>
        /// Copies like DeepCopy but treats None values as absent. A value-multiplication targeting
        /// with mainTarget None becomes null, and so does a condition of type None. A condition
        /// other than GeneralCondition loses its operand targets, and an effect of type None is
        /// stored as a null entry. Null entries are still added, so each effect keeps its index,
        /// which UpgradeSpell depends on for Ability1-3 and Duration1-3.
        /// </summary>
        public static SpellInfo DeepCopyFromBasicBalance(SpellInfo spellUnfoFromBasicBalance)
        {
            if (spellUnfoFromBasicBalance == null)
                return null;

            SpellInfo res = new SpellInfo(spellUnfoFromBasicBalance.id, spellUnfoFromBasicBalance.spellName, spellUnfoFromBasicBalance.initialTargetType, spellUnfoFromBasicBalance.level, spellUnfoFromBasicBalance.randomEffect, null,
                spellUnfoFromBasicBalance.hasGlobalAnimation, spellUnfoFromBasicBalance.hasOwnAnimation, spellUnfoFromBasicBalance.isCard, spellUnfoFromBasicBalance.race, spellUnfoFromBasicBalance.rarity);

            if (spellUnfoFromBasicBalance.effects != null)
            {
                for (int i = 0; i < spellUnfoFromBasicBalance.effects.Count; i++)
                {
                    AbilityEffect newEffect = AbilityEffect.Copy(spellUnfoFromBasicBalance.effects[i]);
                    if (newEffect != null)
                    {
                        if(newEffect.effectValueMultiplicationTargeting != null && newEffect.effectValueMultiplicationTargeting.mainTarget == MainTarget.None)
                            newEffect.effectValueMultiplicationTargeting = null;

                        if (newEffect.effectCondition != null)
                        {
                            if (newEffect.effectCondition.conditionType != EffectConditionType.GeneralCondition)
                            {
                                newEffect.effectCondition.operand1Targets = null;
                                newEffect.effectCondition.operand2Targets = null;
                            }

                            if (newEffect.effectCondition.conditionType == EffectConditionType.None)
                                newEffect.effectCondition = null;
                        }

                        if(newEffect.effectType == AbilityEffectType.None)
                            newEffect = null;
                    }
                    res.effects.Add(newEffect);
                }
            }

            return res;
        }

        /// <summary>
        /// The new SpellInfo holds the asset's own effects list rather than a copy, so later edits
        /// through LoadBalanceDataForSpell or UpgradeSpell also change the asset's effects. A null
        /// asset gives null.
        /// </summary>
        public static SpellInfo FromScriptable(SpellInfoScriptable other)
        {
            if(other == null)
                return null;

            SpellInfo res = new SpellInfo(other.id, other.spellName, other.initialTargetType, other.level, other.randomEffect, other.effects,
                other.hasGlobalAnimation, other.hasOwnAnimation, other.isCard, other.race, other.rarity);
                
            return res;
        }

        /// <summary>
        /// For each non-null effect, the first balance entry whose Name equals effectName sets
        /// effectNumericValue and effectDuration, and effects with no match keep their values.
        /// UpgradeSpell runs afterwards, so upgrades add to the freshly loaded base values.
        /// </summary>
        public static void LoadBalanceDataForSpell(SpellInfo spell, SpellData balanceData)
        {
            if (spell.effects == null)
                spell.effects = new List<AbilityEffect>();

            for (int i = 0; i < spell.effects.Count; i++)
            {
                if (spell.effects[i] == null)
                    continue;

                for (int j = 0; j < balanceData.Effects.Length; j++)
                {
                    // Null entries in spell.effects are skipped above.
                    if (balanceData.Effects[j].Name == spell.effects[i].effectName)
                    {
                        spell.effects[i].effectNumericValue = balanceData.Effects[j].Value;
                        spell.effects[i].effectDuration = balanceData.Effects[j].effectDuration;
                        break;
                    }
                }
            }

            UpgradeSpell(spell);
        }

        /// <summary>
        /// Only id, initialTargetType and randomEffect are compared; level, effects and the other
        /// fields are not, and no reason is recorded.
        /// </summary>
        public static bool ValueEqual(SpellInfo spell1, SpellInfo spell2)
        {
            if (spell1 == null && spell2 == null)
                return true;
            if (spell1 == null || spell2 == null)
                return false;

            if (spell2.id != spell1.id)
                return false;

            if (spell2.initialTargetType != spell1.initialTargetType)
                return false;

            if (spell2.randomEffect != spell1.randomEffect)
                return false;

            return true;
        }

        /// <summary>
        /// The id is always included, even when equal, so two non-null spells never give an empty
        /// string. Ids 7 and 7, randomEffect True vs False and separator '/' give
        /// 'id':'7','randomEffect':'True/False'.
        /// </summary>
        public static string StringDiff(SpellInfo spell1, SpellInfo spell2, string separator)
        {
            if (spell1 == null && spell2 == null)
                return string.Empty;
            if (spell1 == null)
                return "'diff':'null" + separator + "notnull'";
            if (spell2 == null)
                return "'diff':'notnull" + separator + "null'";

            List<string> strList = new List<string>();

            if (spell2.id != spell1.id)
                strList.Add("'id':'" + spell1.id.ToString() + separator + spell2.id.ToString() + "'");
            else
                strList.Add("'id':'" + spell1.id.ToString() + "'");

            if (spell2.initialTargetType != spell1.initialTargetType)
                strList.Add("'initialTargetType':'" + spell1.initialTargetType.ToString() + separator + spell2.initialTargetType.ToString() + "'");

            if (spell2.randomEffect != spell1.randomEffect)
                strList.Add("'randomEffect':'" + spell1.randomEffect.ToString() + separator + spell2.randomEffect.ToString() + "'");

            return string.Join(",", strList.ToArray());
        }

        /// <summary>
        /// Applies one upgrade step per level above 1, using step indexes 0 to level-2: a level 3
        /// spell gets steps 0 and 1, and level 1 or below gets none. The upgrade type comes from
        /// the balance spell at index id, so id must be a valid index there. Each step adds its
        /// value to the numeric value or duration of effect 0, 1 or 2, skipping a missing or null
        /// effect. The same instance is changed and returned.
        /// </summary>
        public static SpellInfo UpgradeSpell(SpellInfo spellInfo)
        {
            for (int i = 1; i < spellInfo.level; i++)
            {
                UpgradeData upgradeData = BalanceInfo.upgradeBalanceData.GetUpgrade(BalanceInfo.spellBalanceData.Spells[spellInfo.id].upgradeType, i - 1);
                switch (upgradeData.cardUpgradeType)
                {
                    case CardUpgradeType.Ability1:
                        if(spellInfo.effects.Count >= 1 && spellInfo.effects[0] != null)
                            spellInfo.effects[0].effectNumericValue += upgradeData.value;
                        break;
                    case CardUpgradeType.Ability2:
                        if (spellInfo.effects.Count >= 2 && spellInfo.effects[1] != null)
                            spellInfo.effects[1].effectNumericValue += upgradeData.value;
                        break;
                    case CardUpgradeType.Ability3:
                        if (spellInfo.effects.Count >= 3 && spellInfo.effects[2] != null)
                            spellInfo.effects[2].effectNumericValue += upgradeData.value;
                        break;
                    case CardUpgradeType.Duration1:
                        if (spellInfo.effects.Count >= 1 && spellInfo.effects[0] != null)
                            spellInfo.effects[0].effectDuration += upgradeData.value;
                        break;
                    case CardUpgradeType.Duration2:
                        if (spellInfo.effects.Count >= 2 && spellInfo.effects[1] != null)
                            spellInfo.effects[1].effectDuration += upgradeData.value;
                        break;
                    case CardUpgradeType.Duration3:
                        if (spellInfo.effects.Count >= 3 && spellInfo.effects[2] != null)
                            spellInfo.effects[2].effectDuration += upgradeData.value;
                        break;
                    default:
                        break;
                }
            }

            return spellInfo;
        }
    }
}
