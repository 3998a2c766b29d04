/*
 * Builds the rich-text description shown in one skill slot, from either a unit ability or a spell,
 * and sizes the slot's background to fit it. Templates are looked up with Lean Localization and
 * filled with numbers from the ability or spell and from the balance data. Ability templates that
 * start with an underscore are read as an ordered list of segments, and the private
 * Get*Description helpers render each segment. Both SetAbility overloads end the same way:
 * activate the slot, set the icon and text, force a TextMeshPro mesh update, resize the background
 * and hide the level text.
 */
using UnityEngine;
using UnityEngine.UI;
using Lean.Localization;
using TMPro;
using Cards.Model;
using System.Collections.Generic;

/// <summary>
/// Each SetAbility call replaces the slot's text and background height rather than adding to them,
/// so a slot can be reused for another ability or spell.
/// </summary>
public class SkillSlotController : MonoBehaviour
{   
    /// <summary>
    /// Only the height of this background is recomputed from the rendered text; its width is kept
    /// as it is.
    /// </summary>
    [SerializeField]
    private RectTransform _bgImage;

    [SerializeField]
    private Image _iconImage;
    [SerializeField]
    private TMP_Text _nameText;
    /// <summary>
    /// Both SetAbility overloads hide this once a description is shown, and nothing in this class
    /// turns it back on.
    /// </summary>
    [SerializeField]
    private TMP_Text _levelText;

    /// <summary>
    /// The ability name is the localization key. The template it returns chooses between segment
    /// assembly and plain formatting.
    /// </summary>
    public void SetAbility(UnitAbility ability)
    {
        string text = string.Empty;

        string description = LeanLocalization.GetTranslationText(ability.abilityName);
        // A null translation skips everything, so the slot's active state and earlier text stay
        // untouched.
        if (description != null)
        {
            // Only abilities with a nonzero number are shown. Non-trigger abilities test their own
            // numericValue, and trigger abilities test their effect's effectNumericValue. A zero
            // value leaves the slot as it was.
            if ((ability.abilityType != UnitAbilityType.Trigger && ability.numericValue != 0) ||
                (ability.abilityType == UnitAbilityType.Trigger && ability.effect.effectNumericValue != 0))
            {
                // A leading underscore marks a segment template such as "_trigger_effect_target".
                // Anything else is a composite format string filled in one call.
                if (description.StartsWith("_"))
                    text += GetDescriptionByOrder(description, ability);
                else
                    text += GetCustomDescription(description, ability);

                gameObject.SetActive(true);
                _iconImage.sprite = SpritesConfig.Instance.GetAbilityIcon(0);
                _nameText.text = text;
                // This makes TextMeshPro rebuild the text mesh now, so renderedHeight belongs to
                // the new text and not the previous one. The background then becomes that height
                // plus a fixed 37.
                _nameText.ForceMeshUpdate();
                _bgImage.sizeDelta = new Vector2(_bgImage.sizeDelta.x, _nameText.renderedHeight + 37);
                _levelText.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// The localized spellName + "_DescFull" either holds the marker "_effects", which builds one
    /// line per effect from short descriptions, or a full format string with positional
    /// placeholders.
    /// </summary>
    public void SetAbility(SpellInfo spell)
    {
        string text = string.Empty;

        var description = LeanLocalization.GetTranslationText(spell.spellName + "_DescFull");
        if (description == "_effects") 
        {
            foreach (var effect in spell.effects)
            {
                // RemoveAbilities and Kill effects are kept even at zero because their wording
                // needs no number. Any other effect whose value is zero is left out of the text.
                if (effect.effectType == AbilityEffectType.RemoveAbilities || effect.effectType == AbilityEffectType.Kill || effect.effectNumericValue != 0)      // #zero effect not count
                {
                    // Each effect has its own short template, keyed by spell name and effect name,
                    // with {0} for the value and {1} for the duration.
                    var effectDescription = LeanLocalization.GetTranslationText(spell.spellName + "_" + effect.effectName + "_DescShort");
                    string[] descriptionData = new string[] {
                    "",
                    ""
                    };

                    if (effect.effectType == AbilityEffectType.SummonCreature || effect.effectType == AbilityEffectType.Transmute)
                    {
                        // This starts from a deep copy of the basic unit and treats the effect's
                        // number as that unit's level. Per-unit balance is applied only when
                        // unitsBalanceData has the id, so the shown attack/hp are the leveled ones
                        // when such data exists.
                        var newUnitInfoSummon = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue));
                        newUnitInfoSummon.level = effect.effectNumericValue;
                        if (BalanceInfo.unitsBalanceData.Units.ContainsKey(effect.effectIdValue))
                        {
                            UnitInfo.LoadBalanceDataForUnit(newUnitInfoSummon, BalanceInfo.unitsBalanceData.Units[effect.effectIdValue]);
                        }
                        descriptionData[0] = LeanLocalization.GetTranslationText(newUnitInfoSummon.unitName) + " <#20ff00>" + newUnitInfoSummon.baseAttack + "/" + newUnitInfoSummon.baseHp + "</color> ";
                    }
                    else
                    {
                        descriptionData[0] = effect.effectNumericValue.ToString();
                    }

                    descriptionData[1] = effect.effectDuration.ToString();

                    // The short descriptions are joined with no separator, so any spacing or line
                    // break between effects has to be in the templates.
                    text += string.Format(effectDescription, descriptionData);
                }
            }
        }
        else
        {
            text = LeanLocalization.GetTranslationText(spell.spellName + "_DescFull");

            // Parameters go in pairs, value then duration, so effect i maps to {2i} and {2i+1}.
            // With two effects, the second one's value is {2} and its duration is {3}. Unlike the
            // "_effects" branch, zero-valued effects are not skipped here, which keeps the indices
            // aligned with the effects list.
            List<string> parameters = new List<string>();
            for (int i = 0; i < spell.effects.Count; i++)
            {
                var effect = spell.effects[i];
                if (effect.effectType == AbilityEffectType.SummonCreature || effect.effectType == AbilityEffectType.Transmute)
                {
                    var newUnitInfoSummon = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, spell.effects[i].effectIdValue));
                    newUnitInfoSummon.level = effect.effectNumericValue;
                    if (BalanceInfo.unitsBalanceData.Units.ContainsKey(effect.effectIdValue))
                    {
                        UnitInfo.LoadBalanceDataForUnit(newUnitInfoSummon, BalanceInfo.unitsBalanceData.Units[effect.effectIdValue]);
                    }
                    parameters.Add(LeanLocalization.GetTranslationText(newUnitInfoSummon.unitName) + " <#20ff00>" + newUnitInfoSummon.baseAttack + "/" + newUnitInfoSummon.baseHp + "</color> ");
                }
                else
                {
                    parameters.Add(effect.effectNumericValue.ToString());
                }    

                parameters.Add(effect.effectDuration.ToString());                    
            }

            text = string.Format(text, parameters.ToArray());
        }

        gameObject.SetActive(true);
        _iconImage.sprite = SpritesConfig.Instance.GetAbilityIcon(0);
        _nameText.text = text;

        _nameText.ForceMeshUpdate();
        _bgImage.sizeDelta = new Vector2(_bgImage.sizeDelta.x, _nameText.renderedHeight + 37);

        _levelText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Non-trigger abilities fill only {0} with numericValue. Trigger abilities fill {0} with the
    /// effect's value and {1} with its duration, and some effect types add a name as {2}.
    /// </summary>
    private string GetCustomDescription(string description, UnitAbility ability)
    {
        if (ability.abilityType != UnitAbilityType.Trigger)
        {
            description = string.Format(description, ability.numericValue);
        }
        else
        {
            if(ability.effect.effectType == AbilityEffectType.SummonCreature || ability.effect.effectType == AbilityEffectType.Transmute)
            {
                // For summon and transmute, {2} is the localized name of the unit with id
                // effectIdValue, taken from basic balance without leveling.
                description = string.Format(description, ability.effect.effectNumericValue, ability.effect.effectDuration, LeanLocalization.GetTranslationText(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, ability.effect.effectIdValue).unitName));
            }
            else if (ability.effect.effectType == AbilityEffectType.AddAbility)
            {
                // For AddAbility, {2} is the localized name of the ability that is granted, looked
                // up by effectIdValue.
                description = string.Format(description, ability.effect.effectNumericValue, ability.effect.effectDuration, LeanLocalization.GetTranslationText(BasicBalanceData.GetUnitAbilityById(BalanceInfo.basicBalanceData, ability.effect.effectIdValue).abilityName));
            }
            else
            {
                description = string.Format(description, ability.effect.effectNumericValue, ability.effect.effectDuration);
            }
        }

        return description;
    }

    /// <summary>
    /// The template is split on '_', so "_trigger_effect_target" becomes "", "trigger", "effect"
    /// and "target". The loop starts at 1 to skip the empty piece before the leading underscore.
    /// Each known keyword is replaced by rendered text, in template order.
    /// </summary>
    private string GetDescriptionByOrder(string descriptionOrder, UnitAbility ability)
    {
        string text = string.Empty;

        string[] descriptionParts = descriptionOrder.Split('_');
        for (int i = 1; i < descriptionParts.Length; i++)
        {
            if (descriptionParts[i] == "trigger")
            {
                // i == 1 is the first segment after the underscore, and only that segment gets a
                // capital first letter.
                text += GetTriggerDescription(ability, i == 1);
            }
            else if (descriptionParts[i] == "triggerTarget")
            {
                text += GetTriggerTargetDescription(ability, i == 1);
            }
            else if (descriptionParts[i] == "effect")
            {
                text += GetEffectDescription(ability);
            }
            else if (descriptionParts[i] == "target")
            {
                text += GetTargetDescription(ability, i == 1);
            }
            else
            {
                // Unknown segments are copied literally, without the underscores that split them,
                // so plain words in a template appear as written.
                text += descriptionParts[i];
            }
        }

        return text;
    }

    private string GetTriggerDescription(UnitAbility ability, bool startsWithCapital)
    {
        // A missing translation becomes empty rather than null. The check below then skips
        // capitalizing it, because Substring(0, 1) would throw on an empty string.
        string triggerDescription = LeanLocalization.GetTranslationText(ability.triggering.triggerType.ToString()) ?? string.Empty;
        if (triggerDescription != string.Empty && startsWithCapital)
        {
            triggerDescription = triggerDescription.Substring(0, 1).ToUpper() + triggerDescription.Substring(1);
        }
        if(ability.triggering.triggerType == TriggerType.AbilityActivated)
        {
            // For AbilityActivated the trigger text is a format string. Its {0} gets the localized
            // activatedEffectTag, or the raw tag when no translation is found.
            triggerDescription = string.Format(triggerDescription, LeanLocalization.GetTranslationText(ability.triggering.activatedEffectTag) ?? ability.triggering.activatedEffectTag);
        }

        return "<#ffff00>" + triggerDescription + "</color> ";
    }

    private string GetTriggerTargetDescription(UnitAbility ability, bool startsWithCapital)
    {
        // Trigger targets use the target type name with "TRGTG" added as their key, a different
        // key from the effect targets in GetTargetDescription.
        string triggerTargetDescription = LeanLocalization.GetTranslationText(ability.triggering.target.targetType + "TRGTG") ?? string.Empty;
        if (triggerTargetDescription != string.Empty && startsWithCapital)
        {
            triggerTargetDescription = triggerTargetDescription.Substring(0, 1).ToUpper() + triggerTargetDescription.Substring(1);
        }

        return "<#ffff00>" + triggerTargetDescription + "</color> ";
    }

    private string GetTargetDescription(UnitAbility ability, bool startsWithCapital)
    {
        string targetDescription;
        // Kill effects use the "TRGTG" form of the key. Other effects use the plain target type
        // name, or that name followed by a race name when the target is filtered by race.
        if (ability.effect.effectType == AbilityEffectType.Kill)
        {
            targetDescription = LeanLocalization.GetTranslationText(ability.effect.target.targetType + "TRGTG") ?? string.Empty;
        }
        else
        {
            if (ability.effect.target.typeFilter == TargetTypeFilter.IsRace)
            {
                // typeFilterData is cast to Race, so the key is the target type name joined
                // directly with the race enum name.
                targetDescription = LeanLocalization.GetTranslationText(ability.effect.target.targetType.ToString() + ((Race) ability.effect.target.typeFilterData).ToString())
                    ?? string.Empty;
            }
            else
            {
                targetDescription = LeanLocalization.GetTranslationText(ability.effect.target.targetType.ToString()) ?? string.Empty;
            }
        }

        if (targetDescription != string.Empty && startsWithCapital)
        {
            targetDescription = targetDescription.Substring(0, 1).ToUpper() + targetDescription.Substring(1);
        }

        // A trailing space separates this target from the segment that follows it.
        return targetDescription + " ";
    }

    /// <summary>
    /// Trigger and PermanentBonus abilities are described by their effect. Every other type shows
    /// its localized type name, with a number added only for some types.
    /// </summary>
    private string GetEffectDescription(UnitAbility ability)
    {
        string text = string.Empty;

        if (ability.abilityType == UnitAbilityType.Trigger || ability.abilityType == UnitAbilityType.PermanentBonus)
        {
            text += GetEffectDescription(ability.effect);
        }
        else
        {
            text += "<#ffff00>" + (LeanLocalization.GetTranslationText(ability.abilityType.ToString()) ?? string.Empty);
            if (ability.abilityType == UnitAbilityType.Block)
            {
                // Block is the only type whose numericValue uses this color tag. The damage-like
                // types below share a different tag.
                text += " <#20ff00>" + ability.numericValue + "</color>";
            }
            else if (ability.abilityType == UnitAbilityType.PiercingDamage
                     || ability.abilityType == UnitAbilityType.PoisonAttack
                     || ability.abilityType == UnitAbilityType.SplashDamage
                     || ability.abilityType == UnitAbilityType.Thorns)
            {
                text += " <#ee2000>" + ability.numericValue + "</color>";
            }
        }

        return text;
    }

    /// <summary>
    /// The effect type chooses the wording. Numbers are wrapped in color tags, and for Damage and
    /// Heal they are followed by an inline cardicons sprite.
    /// </summary>
    private string GetEffectDescription(AbilityEffect effect)
    {
        string text = string.Empty;

        if (effect.effectType == AbilityEffectType.Damage)
        {
            text += "<#ee2000>" + effect.effectNumericValue + "</color><sprite=\"cardicons\" index=2>";
        }
        else if (effect.effectType == AbilityEffectType.Heal)
        {
            text += "<#20ff00>+" + effect.effectNumericValue + "</color><sprite=\"cardicons\" index=0>";
        }
        else if (effect.effectType == AbilityEffectType.AddAbility)
        {
            // AddAbility renders the granted ability, looked up by effectIdValue, according to
            // that ability's own type.
            UnitAbility effectAbility = BasicBalanceData.GetUnitAbilityById(BalanceInfo.basicBalanceData, effect.effectIdValue);
            if (effectAbility.abilityType == UnitAbilityType.Block)
            {
                text += LeanLocalization.GetTranslationText(AbilityEffectType.AddAbility.ToString()) ?? string.Empty;
                text = string.Format(text, "<#ffff00>" + (LeanLocalization.GetTranslationText(effectAbility.abilityType.ToString()) ?? string.Empty) + "</color>");
                text = string.Format(text, "<#20ff00>" + effect.effectNumericValue + "</color>");
            }
            else if (effectAbility.abilityType == UnitAbilityType.PiercingDamage
                     || effectAbility.abilityType == UnitAbilityType.PoisonAttack
                     || effectAbility.abilityType == UnitAbilityType.SplashDamage
                     || effectAbility.abilityType == UnitAbilityType.Thorns)
            {
                text += LeanLocalization.GetTranslationText(AbilityEffectType.AddAbility.ToString()) ?? string.Empty;
                text = string.Format(text, "<#ffff00>" + (LeanLocalization.GetTranslationText(effectAbility.abilityType.ToString()) ?? string.Empty) + "</color>");
                text = string.Format(text, "<#ee2000>" + effect.effectNumericValue + "</color>");
            }
            else if (effectAbility.abilityType == UnitAbilityType.AttackBonus)
            {
                // Positive values get a "+" and one color. Zero and negative values use the other
                // color with no sign added, so 3 shows as "+3" and -2 as "-2".
                text += (effect.effectNumericValue > 0 ? "<#20ff00>+" : "<#ee2000>") + effect.effectNumericValue + "</color><sprite=\"cardicons\" index=1>";
            }
            else if (effectAbility.abilityType == UnitAbilityType.HpBonus)
            {
                text += "<#20ff00>+" + effect.effectNumericValue + "</color><sprite=\"cardicons\" index=0>";
            }
            else
            {
                text += "<#ffff00>"
                        + (LeanLocalization.GetTranslationText(effectAbility.abilityType.ToString()) ?? string.Empty)
                        + "</color>";
                text = string.Format(text, "<#20ff00>" + effect.effectNumericValue + "</color>");
            }
        }
        else if (effect.effectType == AbilityEffectType.RemoveAbilities)
        {
            text += LeanLocalization.GetTranslationText(AbilityEffectType.RemoveAbilities.ToString()) ?? string.Empty;
        }
        else if (effect.effectType == AbilityEffectType.Transmute)
        {
            // The target unit is leveled and balanced the same way as in the spell summaries, with
            // effectNumericValue used as its level.
            var newUnitInfo = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue));
            newUnitInfo.level = effect.effectNumericValue;
            if (BalanceInfo.unitsBalanceData.Units.ContainsKey(effect.effectIdValue))
            {
                UnitInfo.LoadBalanceDataForUnit(newUnitInfo, BalanceInfo.unitsBalanceData.Units[effect.effectIdValue]);
            }

            text += (LeanLocalization.GetTranslationText(AbilityEffectType.Transmute.ToString()) ?? string.Empty)
                    + " "
                    + LeanLocalization.GetTranslationText("into")
                    + "  <#20ff00>"
                    + LeanLocalization.GetTranslationText(newUnitInfo.unitName)
                    + "</color>";
        }
        else if (effect.effectType == AbilityEffectType.Kill)
        {
            text += "<#ee2000>" + (LeanLocalization.GetTranslationText(AbilityEffectType.Kill.ToString()) ?? string.Empty) + "</color>";
        }
        else if (effect.effectType == AbilityEffectType.SummonCreature)
        {
            var newUnitInfo = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue));
            newUnitInfo.level = effect.effectNumericValue;
            if (BalanceInfo.unitsBalanceData.Units.ContainsKey(effect.effectIdValue))
            {
                UnitInfo.LoadBalanceDataForUnit(newUnitInfo, BalanceInfo.unitsBalanceData.Units[effect.effectIdValue]);
            }

            // The summon text joins the unit's localized name, its leveled attack/hp and the
            // localized position filter of the effect's target.
            text += LeanLocalization.GetTranslationText(AbilityEffectType.SummonCreature.ToString())
                    + " "
                    + LeanLocalization.GetTranslationText(newUnitInfo.unitName)
                    + " "
                    + "<#20ff00>" +
                    newUnitInfo.baseAttack
                    + "/"
                    + newUnitInfo.baseHp
                    + "</color> "
                    + (LeanLocalization.GetTranslationText(effect.target.positionFilter.ToString()) ?? string.Empty);
        }

        // Like the other segment helpers, this returns a trailing space so the next segment does
        // not run into it.
        return text + " ";
    }
}
