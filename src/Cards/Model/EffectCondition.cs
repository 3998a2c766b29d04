/*
 * Serializable condition made of a type, an operator and two targeting operands, with a value
 * comparison and a diff string used when verifying game models. GameModelVerificationResponse is
 * the mutable holder into which the card and collection verification methods write the name of the
 * first mismatching field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cards.Model
{
    [Serializable]
    public class EffectCondition
    {
        public EffectConditionType conditionType;
        public Targeting operand1Targets;
        public Targeting operand2Targets;
        public ConditionOperator conditionOperator;

        public EffectCondition()
        {

        }

        /// <summary>
        /// Null on both sides counts as equal and one null as unequal. Otherwise the two enum
        /// fields are checked before the operands, whose comparison is delegated to
        /// Targeting.ValueEqual.
        /// </summary>
        public static bool ValueEqual(EffectCondition condition1, EffectCondition condition2)
        {
            if (condition1 == null && condition2 == null)
                return true;
            if (condition1 == null || condition2 == null)
                return false;
            if (condition1.conditionType != condition2.conditionType)
                return false;
            if (condition1.conditionOperator != condition2.conditionOperator)
                return false;
            if (!Targeting.ValueEqual(condition1.operand1Targets, condition2.operand1Targets))
                return false;
            if (!Targeting.ValueEqual(condition1.operand2Targets, condition2.operand2Targets))
                return false;

            return true;
        }

        /// <summary>
        /// Unlike ValueEqual, collects every difference instead of stopping at the first, and
        /// returns an empty string when the conditions match.
        /// </summary>
        public static string StringDiff(EffectCondition condition1, EffectCondition condition2, string separator)
        {
            if (condition1 == null && condition2 == null)
                return string.Empty;
            if (condition1 == null)
                return "'diff':'null" + separator + "notnull'";
            if (condition2 == null)
                return "'diff':'notnull" + separator + "null'";

            List<string> differences = new List<string>();

            if (condition1.conditionType != condition2.conditionType)
                differences.Add("'conditionType':'" + condition1.conditionType.ToString() + separator + condition2.conditionType.ToString() + "'");

            if (condition1.conditionOperator != condition2.conditionOperator)
                differences.Add("'conditionOperator':'" + condition1.conditionOperator.ToString() + separator + condition2.conditionOperator.ToString() + "'");

            if (!Targeting.ValueEqual(condition1.operand1Targets, condition2.operand1Targets))
                differences.Add("'operand1Targets':{" + Targeting.StringDiff(condition1.operand1Targets, condition2.operand1Targets, separator) + "}");

            if (!Targeting.ValueEqual(condition1.operand2Targets, condition2.operand2Targets))
                differences.Add("'operand2Targets':{" + Targeting.StringDiff(condition1.operand2Targets, condition2.operand2Targets, separator) + "}");

            return string.Join(",", differences.ToArray());
        }
    }

    /// <summary>
    /// Starts with an empty response so that CardCollection.ValueEqual can append an index suffix
    /// to whatever field name was written.
    /// </summary>
    public class GameModelVerificationResponse
    {
        public string response;
        public GameModelVerificationResponse()
        {
            this.response = string.Empty;
        }
    }
}
