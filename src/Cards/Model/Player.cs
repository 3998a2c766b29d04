/*
 * Defines two small data records used in play. PlayerCommand holds one player's choice of a card
 * from hand and a field target for it. RuneInfo holds a rune's type, ability type and numeric
 * value. CheckCommand validates a command against the current hand sizes, and RuneInfo follows the
 * ValueEqual, StringDiff and Copy pattern of the other model classes.
 */
using Lean.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cards.Model
{
    [Serializable]
    public class PlayerCommand
    {
        public bool player1Command;
        /// <summary>
        /// Index among the hand's cards of cardType; CheckCommand bounds it by that type's count.
        /// </summary>
        public int cardNumInHand;
        public CardType cardType;
        public FieldPosition target;
        public bool targetBelongsToPlayer1;

        /// <summary>
        /// Marks a command that plays no card; only NullCommand sets it.
        /// </summary>
        public bool nullCommand;

        public PlayerCommand(bool player1Command, CardType cardType, FieldPosition target, int cardNumInHand, bool targetBelongsToPlayer1)
        {
            this.player1Command = player1Command;
            this.cardType = cardType;
            this.target = target;
            this.cardNumInHand = cardNumInHand;
            this.targetBelongsToPlayer1 = targetBelongsToPlayer1;

            nullCommand = false;
        }

        /// <summary>
        /// cardNumInHand is -1, so CheckCommand rejects a null command.
        /// </summary>
        public static PlayerCommand NullCommand(bool player1Command)
        {
            return new PlayerCommand(player1Command, CardType.Unit, FieldPosition.NullObject, -1, true)
            {
                nullCommand = true
            };
        }

        /// <summary>
        /// Rejects a null command, a negative card index, or an index not below the hand count for
        /// its type; unitCardsInHand 4 allows indexes 0 to 3. The target must lie on the 4-row by
        /// 3-column field only for unit cards, so a spell may carry an off-field target.
        /// </summary>
        public static bool CheckCommand(PlayerCommand command, int spellCardsInHand, int unitCardsInHand)
        {
            if (command == null)
            {
                return false;
            }

            if (command.target.column < 0 || command.target.row < 0 || command.target.column >= 3 || command.target.row >= 4)
            {
                if (command.cardType == CardType.Unit)
                {
                    return false;
                }
            }
            if (command.cardNumInHand < 0)
            {
                return false;
            }
            if (command.cardType == CardType.Spell && command.cardNumInHand >= spellCardsInHand)
            {
                return false;
            }
            if (command.cardType == CardType.Unit && command.cardNumInHand >= unitCardsInHand)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// player1Command and nullCommand are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("PlayerCommand. CardType: {0}, Target: {1} CardNumInHand: {2}, TargetBelongsToPlayer1: {3} ", cardType, target, cardNumInHand, targetBelongsToPlayer1);
        }
    }

    [Serializable]
    public class RuneInfo
    {
        public RuneType type;
        public UnitAbilityType abilityType;
        public int runeNumericValue;

        public RuneInfo(RuneType type, UnitAbilityType abilityType, int runeNumericValue)
        {
            this.type = type;
            this.abilityType = abilityType;
            this.runeNumericValue = runeNumericValue;
        }

        /// <summary>
        /// Compares type, abilityType and runeNumericValue in that order, writes the first
        /// mismatching field name into verificationResponse.response and stops. Two nulls are
        /// equal; a single null is unequal and leaves the response untouched.
        /// </summary>
        public static bool ValueEqual(RuneInfo rune1, RuneInfo rune2, GameModelVerificationResponse verificationResponse)
        {
            if (rune1 == null && rune2 == null)
                return true;
            if (rune1 == null || rune2 == null)
                return false;

            if (rune2.type != rune1.type)
            {
                verificationResponse.response = "type";
                return false;
            }

            if (rune2.abilityType != rune1.abilityType)
            {
                verificationResponse.response = "abilityType";
                return false;
            }

            if (rune2.runeNumericValue != rune1.runeNumericValue)
            {
                verificationResponse.response = "runeNumericValue";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives comma-joined 'field':'value1&lt;separator&gt;value2' entries for differing fields,
        /// or an empty string when all match; runeNumericValue 2 vs 3 with separator '/' gives
        /// 'runeNumericValue':'2/3'.
        /// </summary>
        public static string StringDiff(RuneInfo rune1, RuneInfo rune2, string separator)
        {
            if (rune1 == null && rune2 == null)
                return string.Empty;
            if (rune1 == null)
                return "'diff':'null" + separator + "notnull'";
            if (rune2 == null)
                return "'diff':'notnull" + separator + "null'";

            List<string> strList = new List<string>();

            if (rune2.type != rune1.type)
                strList.Add("'type':'" + rune1.type.ToString() + separator + rune2.type.ToString() + "'");

            if (rune2.abilityType != rune1.abilityType)
                strList.Add("'abilityType':'" + rune1.abilityType.ToString() + separator + rune2.abilityType.ToString() + "'");

            if (rune2.runeNumericValue != rune1.runeNumericValue)
                strList.Add("'runeNumericValue':'" + rune1.runeNumericValue.ToString() + separator + rune2.runeNumericValue.ToString() + "'");

            return string.Join(",", strList.ToArray());
        }

        public static RuneInfo Copy(RuneInfo other)
        {
            if (other == null)
                return null;

            RuneInfo res = new RuneInfo(other.type, other.abilityType, other.runeNumericValue);
            return res;
        }
    }
}
