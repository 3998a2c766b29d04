/*
 * Serializable data describing campaigns. Each campaign has access text, a prize id and an ordered
 * list of chapters, and each chapter names its opponent, autolevel speed, prize and start bonuses.
 * CampaignsParcer fills these objects and CampaignController reads them.
 */
using System;
using UnityEngine;

namespace Cards.Metagame
{
    [Serializable]
    public class CampaignAccess
    {
        public string accessLabel;
    }

    [Serializable]
    public struct HeroAbilityData
    {
        public int abilityId;
        public int abilityValue;

        public HeroAbilityData(int abilityId, int abilityValue)
        {
            this.abilityId = abilityId;
            this.abilityValue = abilityValue;
        }
    }

    [Serializable]
    public class OpponentForCampaign
    {
        public string name;
        public bool isUnit;
        public int id;
        public int hp;
        /// <summary>
        /// Ability ids paired with the value applied to each one when the opponent is built.
        /// </summary>
        public HeroAbilityData[] heroAbilitiesData;
        public int[] cards;
    }

    [Serializable]
    public class CampaignChapter
    {
        public int chapterNumber;
        public OpponentForCampaign opponent;
        public float autolevelSpeed;
        public int prizeId;
        public bool generateField;
        public int[] playerAdditionalStartBonusIds;
        public int[] opponentAdditionalStartBonusIds;

        /// <summary>
        /// Twelve slots hold start-bonus ids in groups of three, one group per sheet row of the
        /// chapter, so four rows fit.
        /// </summary>
        public CampaignChapter()
        {
            playerAdditionalStartBonusIds = new int[12];
            opponentAdditionalStartBonusIds = new int[12];
        }
    }

    [Serializable]
    public class Campaign
    {
        public int campaignId;
        public string campaignName;
        public string description;
        public CampaignAccess access;
        public int prizeId;
        public CampaignChapter[] chapters;
    }
}
