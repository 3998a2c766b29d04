/*
 * Serializable save state of a player's profile: resources, heroes, chests, card pool, league,
 * tutorial progress and timestamps. WinnerChestController reads winsCount and
 * winnerChestResetTimestamp, and SimpleChestController filters activeChests by chest type.
 */
using System;
using Cards.Metagame.Chests;
using Cards.Model;

namespace Cards.Metagame
{
    [Serializable]
    public class ProfileData
    {
        public string name;
        public int level;
        public int experience;
        public Hero[] heroes;
        public int currentHeroNum;
        public int gold;
        public int crystals;
        public int chestsSlotsCount = 4;

        public Chest lastChest;
        public Chest[] activeChests;
        public CardCollection cardPool;

        /// <summary>
        /// Parsed with GameHelper.ParseDateTime by WinnerChestController, which keeps the chest
        /// locked while this time is ahead of server time.
        /// </summary>
        public double winnerChestResetTimestamp;
        public double lastOpenedSeasonChest;
        
        public int winsCount;
        public int currentLeague;
        public int[] campaignsProgress;
        
        public int selfRating;
        
        public int currentTutorialStep;
        public bool beginnerOfferBought;
        public bool firstCrystalsPurchaseBought;

        public int maxSelfRating;
        public int videoAdsWatchedToday;
        public double videoAdsResetTimestamp;
        public bool dontShowRateTheGameFrame;
        public double rateTheGameFrameHiddenTs;
        public int currentSessionWinsCount;

        public ProfileData() { }
        /// <summary>
        /// Sets only the ten passed fields. Everything else keeps its default, so chestsSlotsCount
        /// stays 4 and the counters, ratings and timestamps start at zero.
        /// </summary>
        public ProfileData(string name, int level, int experience, Hero[] heroes, int currentHeroNum, int gold, int crystals, Chest[] activeChests, Chest lastChest, CardCollection cardPool)
        {
            this.name = name;
            this.level = level;
            this.experience = experience;
            this.heroes = heroes;
            this.currentHeroNum = currentHeroNum;
            this.gold = gold;
            this.crystals = crystals;
            this.activeChests = activeChests;
            this.lastChest = lastChest;
            this.cardPool = cardPool;
        }
    }
}
