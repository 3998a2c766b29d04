/*
 * Static utility: converts millisecond Unix timestamps to UTC DateTime values, hashes strings to
 * lowercase SHA-256 hex, parses enums with a fallback, and filters card lists. The GetCards*
 * methods start from the list CardsController.Instance.AllCards returns and remove cards that fail
 * a criterion. They then remove every card whose id appears in the passed list, leaving the
 * matching cards the caller does not already hold. The FilterCardList* methods instead remove
 * non-matching entries from the caller's own list in place and return that same list. The "use"
 * filters read the current hero from PlayerProfile, and the "upgrade" filters compare counts
 * against upgradeCostsBalanceData.
 */
using Cards.Metagame;
using Cards.Model;
using Cards.Networking;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Cards
{
    public static class GameHelper
    {
        /// <summary>
        /// Kind is Utc, so every DateTime built from it is a UTC value.
        /// </summary>
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 00, 00, 00, DateTimeKind.Utc);

        public static DateTime Epoch
        {
            get { return _epoch; }
        }

        /// <summary>
        /// Reads value as milliseconds since the Unix epoch using invariant culture, so a dot is
        /// always the decimal separator and "1500" gives the epoch plus 1.5 seconds; unparseable,
        /// empty or null input yields DateTime.MinValue instead of throwing.
        /// </summary>
        public static DateTime ParseDateTime(string value)
        {
            double timestampMs;
            if (Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out timestampMs))
            {
                var dateTime = _epoch.AddMilliseconds(timestampMs);
                return dateTime;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Same conversion for an already numeric timestamp; values outside the DateTime range make
        /// AddMilliseconds throw.
        /// </summary>
        public static DateTime ParseDateTime(double timestampMs)
        {
            var dateTime = _epoch.AddMilliseconds(timestampMs);
            return dateTime;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of value and writes each of the 32 digest bytes as two lowercase
        /// hex digits, giving a 64-character string; a null value makes GetBytes throw.
        /// </summary>
        public static string sha256_hash(string value)
        {
            StringBuilder Sb = new StringBuilder();

            using (SHA256 hash = SHA256.Create())
            {
                Encoding enc = Encoding.UTF8;
                Byte[] result = hash.ComputeHash(enc.GetBytes(value));

                foreach (Byte b in result)
                    Sb.Append(b.ToString("x2"));
            }

            return Sb.ToString();
        }

        /// <summary>
        /// Enum.Parse also accepts numeric strings, so a number parses even when no member has that
        /// value; any failure, including null or unknown names, returns defaultType because the
        /// catch takes every exception.
        /// </summary>
        public static T ParseEnum<T>(string value, T defaultType, bool ignoreCase = true)
            where T : struct
        {
            try
            {
                return (T)Enum.Parse(typeof(T), value, ignoreCase);
            }
            catch
            {
                return defaultType;
            }
        }

        public static void GetServerTime()
        {
        }

        #region FILTER

        //FILTER METHODS______________________

        public static List<Card> GetCardsCombatType(List<Card> cards, UnitCombatType combatType)
        {
            List<Card> listTo = CardsController.Instance.AllCards;
            // Keeps only cards of combatType; cards with no unitInfo are dropped because they have
            // no combat type.
            listTo.RemoveAll(card => card.unitInfo == null || card.unitInfo.combatType != combatType);

            // Drops every card whose id matches one in cards; each pass is a full RemoveAll, so
            // the cost grows with both list sizes.
            for (int i = 0; i < cards.Count; i++)
                listTo.RemoveAll(card => card.id == cards[i].id);

            return listTo;
        }

        public static List<Card> GetCardsRace(List<Card> cards, Race race)
        {
            List<Card> listTo = CardsController.Instance.AllCards;
            listTo.RemoveAll(card => card.unitInfo == null || card.unitInfo.race != race);

            for (int i = 0; i < cards.Count; i++)
                listTo.RemoveAll(card => card.id == cards[i].id);

            return listTo;
        }

        public static List<Card> GetCardsRarity(List<Card> cards, CardRarity rarity, CardRarity rarity2)
        {
            List<Card> listTo = CardsController.Instance.AllCards;
            // Keeps cards whose rarity equals either argument; passing the same value twice
            // filters by a single rarity.
            listTo.RemoveAll(card => card.rarity != rarity && card.rarity != rarity2);

            for (int i = 0; i < cards.Count; i++)
                listTo.RemoveAll(card => card.id == cards[i].id);

            return listTo;
        }

        public static List<Card> GetCardsType(List<Card> cards, CardType type)
        {
            List<Card> listTo = CardsController.Instance.AllCards;
            listTo.RemoveAll(card => card.cardType != type);

            for (int i = 0; i < cards.Count; i++)
                listTo.RemoveAll(card => card.id == cards[i].id);

            return listTo;
        }

        public static List<Card> GetCardsUpgrade(List<Card> cards)
        {
            List<Card> listTo = CardsController.Instance.AllCards;
            // Keeps only cards whose owned count is still below the count the balance data gives
            // for their level, rarity and type.
            listTo.RemoveAll(card => card.cardCount >= BalanceInfo.upgradeCostsBalanceData.GetCount(card.level, card.rarity, card.cardType));

            for (int i = 0; i < cards.Count; i++)
                listTo.RemoveAll(card => card.id == cards[i].id);

            return listTo;
        }

        public static List<Card> GetCardsUse(List<Card> cards)
        {
            List<Card> listTo = CardsController.Instance.AllCards;
            // Indexes heroes by currentHeroNum, so an out-of-range index throws before any
            // filtering.
            Hero currHero = PlayerProfile.Instance.profileData.heroes[PlayerProfile.Instance.profileData.currentHeroNum];
            // Relies on the enum ordering: every rarity above Common must match the hero's race,
            // while Common cards stay whatever their race.
            listTo.RemoveAll(card => card.rarity > CardRarity.Common && card.cardRace != currHero.race);

            for (int i = 0; i < cards.Count; i++)
                listTo.RemoveAll(card => card.id == cards[i].id);

            return listTo;
        }

        /// <summary>
        /// Leaves non-unit cards in place and keeps unit cards whose combat type is any listed
        /// value; unit cards with no unitInfo are removed. Example: with combatTypes holding one
        /// type A, the list [non-unit card, unit of type A, unit of type B] becomes [non-unit card,
        /// unit of type A].
        /// </summary>
        public static List<Card> FilterCardListByCombatType(List<Card> cards, params UnitCombatType[] combatTypes)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                if (cards[i].cardType != CardType.Unit)
                    continue;
                bool delete = false;
                for (int j = 0; j < combatTypes.Length; j++)
                {
                    if (cards[i].unitInfo != null && cards[i].unitInfo.combatType == combatTypes[j])
                    {
                        delete = true;
                    }
                }
                // Here delete marks a match that is kept; a non-matching card is removed and i
                // steps back so the element shifted into slot i is checked next.
                if (!delete)
                {
                    cards.RemoveAt(i);
                    i--;
                }
            }

            return cards;
        }

        /// <summary>
        /// Removes every card whose race is not among races; called with no races, the list ends up
        /// empty.
        /// </summary>
        public static List<Card> FilterCardListByRace(List<Card> cards, params Race[] races)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                bool delete = false;
                for (int j = 0; j < races.Length; j++)
                {
                    if (cards[i].cardRace == races[j])
                    {
                        delete = true;
                    }
                }
                if (!delete)
                {
                    cards.RemoveAt(i);
                    i--;
                }
            }

            return cards;
        }

        public static List<Card> FilterCardListByRarity(List<Card> cards, params CardRarity[] rarities)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                bool delete = false;
                for (int j = 0; j < rarities.Length; j++)
                {
                    if (cards[i].rarity == rarities[j])
                    {
                        delete = true;
                    }
                }
                if (!delete)
                {
                    cards.RemoveAt(i);
                    i--;
                }
            }

            return cards;
        }

        public static List<Card> FilterCardListByCardType(List<Card> cards, params CardType[] types)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                bool delete = false;
                for (int j = 0; j < types.Length; j++)
                {
                    if (cards[i].cardType == types[j])
                    {
                        delete = true;
                    }
                }
                if (!delete)
                {
                    cards.RemoveAt(i);
                    i--;
                }
            }

            return cards;
        }

        /// <summary>
        /// In-place counterpart of GetCardsUpgrade, applied to the caller's list with no id
        /// exclusion.
        /// </summary>
        public static List<Card> FilterCardListCanBeUpgraded(List<Card> cards)
        {
            cards.RemoveAll(card => card.cardCount >= BalanceInfo.upgradeCostsBalanceData.GetCount(card.level, card.rarity, card.cardType));
            return cards;
        }

        public static List<Card> FilterCardListCanBeUsed(List<Card> cards)
        {
            // In-place counterpart of GetCardsUse; removing by index with i-- keeps the walk
            // aligned after each removal.
            Hero currHero = PlayerProfile.Instance.profileData.heroes[PlayerProfile.Instance.profileData.currentHeroNum];
            for (int i = 0; i < cards.Count; i++)
            {
                if (cards[i].rarity > CardRarity.Common && cards[i].cardRace != currHero.race)
                {
                    cards.RemoveAt(i);
                    i--;
                }
            }
            return cards;
        }

        #endregion
    }
}
