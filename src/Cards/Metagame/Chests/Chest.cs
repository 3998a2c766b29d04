/*
 * Serializable chest record parsed from JSON by JsonUtility.
 */
using System;
using UnityEngine;

namespace Cards.Metagame.Chests
{
    [Serializable]
    public class Chest
    {
        public int chestId;
        public int settingsId;
        public int league;
        public ChestType chestType;
        /// <summary>
        /// A value of zero or less means opening has not started.
        /// </summary>
        public double startOpeningTime;

        public static Chest FromJson(string json)
        {
            Chest chest = JsonUtility.FromJson<Chest>(json);
            return chest;
        }
    }
}
