/*
 * Serializable chest reward loaded from JSON with Unity's JsonUtility: gold, gems, and card ids
 * with matching levels.
 */
using System;
using System.Text;
using UnityEngine;

namespace Cards.Metagame
{
    [Serializable]
    public class ChestContent
    {
        public int gold;
        public int crystals;
        public int[] cards;
        public int[] cardsLevels;

        public static ChestContent FromJson(string json)
        {
            ChestContent chestContent = JsonUtility.FromJson<ChestContent>(json);
            return chestContent;
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append("Gold: " + gold + "; ");
            s.Append("Gems: " + crystals + "; ");
            for (int i = 0; i < cards.Length; i++)
            {
                // cardsLevels is paired by index with cards, so it must be at least as long.
                s.Append("Card: " + cards[i] + ":" + cardsLevels[i] + "; ");
            }
            return s.ToString();
        }
    }
}
