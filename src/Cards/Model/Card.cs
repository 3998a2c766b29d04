/*
 * Serializable card record holding identity, rarity, level and count, plus unit or spell details
 * that are left out of serialization. Copy clones the flat fields, and SetName fills the name from
 * the basic balance tables by id. ValueEqual and StringDiff compare two cards field by field for
 * model verification: the first reports only the first mismatch, the second reports all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cards.Model
{
    [System.Serializable]
    public class Card
    {
        public string name;

        public int id;
        public Race cardRace;
        public CardRarity rarity;
        public int level;
        public int cardCount;
        public CardType cardType;

        /// <summary>
        /// Both info fields are excluded from serialization, so after deserializing they are null
        /// until rebuilt, for example by CardCollection.LoadBasicBalanceData.
        /// </summary>
        [NonSerialized]
        public UnitInfo unitInfo;
        [NonSerialized]
        public SpellInfo spellInfo;

        public Card(string name, int id, Race cardRace, CardRarity rarity, int level, int cardCount, CardType cardType, UnitInfo unit = null, SpellInfo spell = null)
        {
            this.name = name;
            this.id = id;
            this.cardRace = cardRace;
            this.rarity = rarity;
            this.level = level;
            this.cardCount = cardCount;
            this.cardType = cardType;
            if (unit != null)
            {
                this.unitInfo = unit;
            }
            if (spell != null)
            {
                this.spellInfo = spell;
            }
        }

        /// <summary>
        /// Returns null for null input. The info objects are passed over as they are, not cloned,
        /// so a caller that needs an independent copy replaces them, as AddUnitFromDeckToHand does
        /// with UnitInfo.DeepCopy.
        /// </summary>
        public static Card Copy(Card other)
        {
            if (other == null)
                return null;
            return new Card(other.name, other.id, other.cardRace, other.rarity, other.level, other.cardCount, other.cardType, other.unitInfo, other.spellInfo);
        }

        public override string ToString()
        {
            return string.Format("Card:{0}. Type: {1} Rarity:{2} UnitInfo:{3} SpellInfo:{4}", name, cardType, rarity,
                                    unitInfo != null ? unitInfo.unitName : "--", spellInfo != null ? spellInfo.spellName : "--");
        }

        public static void ChangeLevel(Card card)
        {
        }

        public static void SetName(Card card)
        {
            // The unit lookup wins: the spell table is only consulted when no unit has this id,
            // and if neither has it the name is left unchanged.
            UnitInfo unit = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, card.id);
            if (unit == null)
            {
                SpellInfo spell = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, card.id);
                if (spell != null)
                    card.name = spell.spellName;
            }
            else
            {
                card.name = unit.unitName;
            }
        }

        /// <summary>
        /// Both null counts as equal, and exactly one null counts as unequal and leaves
        /// verificationResponse untouched. Otherwise it checks id, level, cardCount and cardType in
        /// that order and writes the first differing field's name into response. Name, race, rarity
        /// and the info objects are not compared.
        /// </summary>
        public static bool ValueEqual(Card card1, Card card2, GameModelVerificationResponse verificationResponse)
        {
            if (card1 == null && card2 == null)
                return true;
            if (card1 == null || card2 == null)
                return false;
            if (card2.id != card1.id)
            {
                verificationResponse.response = "id";
                return false;
            }
            if (card2.level != card1.level)
            {
                verificationResponse.response = "level";
                return false;
            }

            if (card2.cardCount != card1.cardCount)
            {
                verificationResponse.response = "cardCount";
                return false;
            }

            if (card2.cardType != card1.cardType)
            {
                verificationResponse.response = "cardType";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Output joins fragments like 'level':'1|2' with commas, where '|' is the separator
        /// between card1's and card2's value. The id is always included, even when equal, so the
        /// text names the card. For example, ids 5 and 5 with levels 1 and 2 give
        /// 'id':'5','level':'1|2'.
        /// </summary>
        public static string StringDiff(Card card1, Card card2, string separator)
        {
            if (card1 == null && card2 == null)
                return string.Empty;
            if (card1 == null)
                return "'diff':'null" + separator + "notnull'";
            if (card2 == null)
                return "'diff':'notnull" + separator + "null'";

            List<string> differences = new List<string>();

            if (card2.id != card1.id)
                differences.Add("'id':'" + card1.id.ToString() + separator + card2.id.ToString() + "'");
            else
                differences.Add("'id':'" + card1.id.ToString() + "'");
            if (card2.level != card1.level)
                differences.Add("'level':'" + card1.level.ToString() + separator + card2.level.ToString() + "'");

            if (card2.cardCount != card1.cardCount)
                differences.Add("'cardCount':'" + card1.cardCount.ToString() + separator + card2.cardCount.ToString() + "'");

            if (card2.cardType != card1.cardType)
                differences.Add("'cardType':'" + card1.cardType.ToString() + separator + card2.cardType.ToString() + "'");

            // Spell details are compared only when both cards carry them, so a spellInfo missing
            // on one side produces no fragment.
            if (card1.spellInfo != null && card2.spellInfo != null && !SpellInfo.ValueEqual(card1.spellInfo, card2.spellInfo))
                differences.Add("'spellInfo':{" + SpellInfo.StringDiff(card1.spellInfo, card2.spellInfo, separator) + "}");

            return string.Join(",", differences.ToArray());
        }
    }
}
