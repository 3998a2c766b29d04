/*
 * Holds one serializable card-ability effect: its type, id and numeric values, duration, two
 * targetings, a tag and an optional condition. The constructor fills every field and swaps a null
 * multiplication targeting for Targeting.NullObject, and both Copy and NullObject build their
 * instances through it. ValueEqual and StringDiff check the same gameplay fields in the same
 * order, and both treat a null effect as equal to one of type None. So StringDiff returns an empty
 * string exactly when ValueEqual returns true, and otherwise lists the fields that differ.
 */
using System.Collections.Generic;

namespace Cards.Model
{
    [System.Serializable]
    public class AbilityEffect
    {
        public string effectName;

        public bool hasOwnAnimation;
        public string ownAnimationName;

        public AbilityEffectType effectType;
        public int effectIdValue;
        public int effectNumericValue;

        public Targeting target;
        public Targeting effectValueMultiplicationTargeting;

        public bool animationEventSequence;

        /// <summary>
        /// Initial value only; the single constructor always overwrites it with its
        /// secondEffectNumericValue argument.
        /// </summary>
        public int effectDuration = -1;
        /// <summary>
        /// Likewise overwritten by the constructor's tag argument.
        /// </summary>
        public string effectTag = string.Empty;

        public EffectCondition effectCondition;

        /// <summary>
        /// The secondEffectNumericValue argument becomes effectDuration; there is no separate
        /// second numeric field. Reference arguments (target, condition, multiplication targeting)
        /// are stored as given, not cloned.
        /// </summary>
        public AbilityEffect(string effectName, AbilityEffectType effectType, int effectIdValue, int effectNumericValue, int secondEffectNumericValue, Targeting target, Targeting effectValueMultiplicationTargeting = null, string tag = "", bool animationEventSequence = true, EffectCondition effectCondition = null, bool hasOwnAnimation = false, string ownAnimationName = "")
        {
            this.effectName = effectName;
            this.effectType = effectType;

            this.hasOwnAnimation = hasOwnAnimation;
            this.ownAnimationName = ownAnimationName;

            this.effectIdValue = effectIdValue;
            this.effectNumericValue = effectNumericValue;
            this.effectDuration = secondEffectNumericValue;
            // Keeps effectValueMultiplicationTargeting non-null after construction. The target
            // field gets no such substitution and may stay null.
            if (effectValueMultiplicationTargeting != null)
            {
                this.effectValueMultiplicationTargeting = effectValueMultiplicationTargeting;
            }
            else
            {
                this.effectValueMultiplicationTargeting = Targeting.NullObject;
            }
            this.target = target;
            this.effectTag = tag;
            this.effectCondition = effectCondition;
            this.animationEventSequence = animationEventSequence;
        }

        /// <summary>
        /// Shallow copy: value fields are duplicated, but the new effect shares the Targeting and
        /// EffectCondition instances of other, so a change made to them through one effect shows up
        /// in both. A null other throws NullReferenceException.
        /// </summary>
        public static AbilityEffect Copy(AbilityEffect other)
        {
            return new AbilityEffect(other.effectName, other.effectType, other.effectIdValue, other.effectNumericValue, other.effectDuration, other.target, other.effectValueMultiplicationTargeting, other.effectTag, other.animationEventSequence, other.effectCondition, other.hasOwnAnimation, other.ownAnimationName);
        }

        /// <summary>
        /// Builds a fresh instance on every get, with type None, a null target and condition, and
        /// Targeting.NullObject as the multiplication targeting. ValueEqual treats it as equal to
        /// null.
        /// </summary>
        public static AbilityEffect NullObject
        {
            get
            {
                return new AbilityEffect(string.Empty, AbilityEffectType.None, 0, 0, 0, null, null, string.Empty, true, null, false, string.Empty);
            }
        }

        /// <summary>
        /// Compares gameplay data only. effectName, hasOwnAnimation, ownAnimationName and
        /// animationEventSequence are ignored, so two effects that differ only in presentation are
        /// equal.
        /// </summary>
        public static bool ValueEqual(AbilityEffect effect1, AbilityEffect effect2)
        {
            if (effect1 == null && effect2 == null)
            {
                return true;
            }

            // A null effect matches a non-null one only when the latter has type None; for
            // example, ValueEqual(null, NullObject) is true.
            if (effect1 == null)
            {
                if (effect2.effectType != AbilityEffectType.None)
                {
                    return false;
                }
                return true;
            }

            if (effect2 == null)
            {
                if (effect1.effectType != AbilityEffectType.None)
                {
                    return false;
                }
                return true;
            }

            if (effect2.effectType != effect1.effectType)
            {
                return false;
            }
            if (effect2.effectIdValue != effect1.effectIdValue)
            {
                return false;
            }
            if (effect2.effectNumericValue != effect1.effectNumericValue)
            {
                return false;
            }
            if (effect2.effectDuration != effect1.effectDuration)
            {
                return false;
            }
            if (!Targeting.ValueEqual(effect2.effectValueMultiplicationTargeting, effect1.effectValueMultiplicationTargeting))
            {
                return false;
            }
            if (!Targeting.ValueEqual(effect2.target, effect1.target))
            {
                return false;
            }
            if (effect1.effectTag != effect2.effectTag)
            {
                return false;
            }
            if (!EffectCondition.ValueEqual(effect1.effectCondition, effect2.effectCondition))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns comma-joined 'field':'value1&lt;separator&gt;value2' entries, one for each field
        /// that ValueEqual would find different, with nested Targeting and EffectCondition diffs
        /// wrapped in braces. Example: numeric values 3 and 5 with separator "|" give
        /// 'effectNumericValue':'3|5'.
        /// </summary>
        public static string StringDiff(AbilityEffect effect1, AbilityEffect effect2, string separator)
        {
            if (effect1 == null && effect2 == null)
            {
                return string.Empty;
            }

            // A null effect against a non-None effect is reported as one 'diff' entry instead of
            // field by field.
            if (effect1 == null)
            {
                if (effect2.effectType != AbilityEffectType.None)
                {
                    return "'diff':'null" + separator + "notnull'";
                }
                return string.Empty;
            }

            if (effect2 == null)
            {
                if (effect1.effectType != AbilityEffectType.None)
                {
                    return "'diff':'notnull" + separator + "null'";
                }
                return string.Empty;
            }

            List<string> res = new List<string>();
            if (effect2.effectType != effect1.effectType)
            {
                res.Add("'effectType':'" + effect1.effectType.ToString() + separator + effect2.effectType.ToString() + "'");
            }
            if (effect2.effectIdValue != effect1.effectIdValue)
            {
                res.Add("'effectIdValue':'" + effect1.effectIdValue.ToString() + separator + effect2.effectIdValue.ToString() + "'");
            }
            if (effect2.effectNumericValue != effect1.effectNumericValue)
            {
                res.Add("'effectNumericValue':'" + effect1.effectNumericValue.ToString() + separator + effect2.effectNumericValue.ToString() + "'");
            }
            if (effect2.effectDuration != effect1.effectDuration)
            {
                res.Add("'effectDuration':'" + effect1.effectDuration.ToString() + separator + effect2.effectDuration.ToString() + "'");
            }
            if (!Targeting.ValueEqual(effect2.effectValueMultiplicationTargeting, effect1.effectValueMultiplicationTargeting))
            {
                res.Add("'effectValueMultiplicationTargeting':{" + Targeting.StringDiff(effect1.effectValueMultiplicationTargeting, effect2.effectValueMultiplicationTargeting, separator) + "}");
            }
            if (!Targeting.ValueEqual(effect2.target, effect1.target))
            {
                res.Add("'target':{" + Targeting.StringDiff(effect1.target, effect2.target, separator) + "}");
            }
            if (effect1.effectTag != effect2.effectTag)
            {
                res.Add("'effectTag':'" + effect1.effectTag.ToString() + separator + effect2.effectTag.ToString() + "'");
            }
            if (!EffectCondition.ValueEqual(effect1.effectCondition, effect2.effectCondition))
            {
                res.Add("'effectCondition':{" + EffectCondition.StringDiff(effect1.effectCondition, effect2.effectCondition, separator) + "}");
            }
            return string.Join(",", res.ToArray());
        }

    }
}
