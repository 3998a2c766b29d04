/*
 * Describes start bonuses as an array of value structs parsed from JSON, with a linear lookup by
 * bonus id.
 */
using System;
using SimpleJson;

namespace Cards.Model
{
    [System.Serializable]
    public struct StartBonusBalanceDataStruct
    {
        public int StartBonusId;

        public StartBonusType StartBonusType;

        public UnitAbilityType AbilityType;

        public int AbilityValue;

        public int UnitId;

        public float UpgradeRate;
		
		public int League;
		
		public bool ForCampaignOnly;

        /// <summary>
        /// upgradeRate arrives as an int and is widened into the float field, so this constructor
        /// can set only whole rates.
        /// </summary>
        public StartBonusBalanceDataStruct(
			int startBonusId,
			StartBonusType startBonusType,
			UnitAbilityType abilityType,
			int abilityValue,
			int unitId,
			int upgradeRate,
			int league,
			bool forCampaignOnly
		)
        {
            this.StartBonusId = startBonusId;
            this.StartBonusType = startBonusType;
            this.AbilityType = abilityType;
            this.AbilityValue = abilityValue;
            this.UnitId = unitId;
            this.UpgradeRate = upgradeRate;
			this.League = league;
			this.ForCampaignOnly = forCampaignOnly;
        }
    }

    [System.Serializable]
    public class StartBonusBalanceData
    {
        public StartBonusBalanceDataStruct[] balanceData;

        /// <summary>
        /// An empty array, so lookups on a default instance find nothing instead of failing.
        /// </summary>
        public StartBonusBalanceData()
        {
            balanceData = new StartBonusBalanceDataStruct[0];
        }

        /// <summary>
        /// The elements are value types written in place, so any field not set here keeps its zero
        /// default.
        /// </summary>
        public StartBonusBalanceData(JsonArray startBonuses)
        {
            balanceData = new StartBonusBalanceDataStruct[startBonuses.Count];
            for (int i = 0; i < startBonuses.Count; i++)
            {
                var startBonusJO = (JsonObject)startBonuses[i];
                balanceData[i].StartBonusId = startBonusJO.Get<int>("StartBonusId");
                balanceData[i].StartBonusType = GameHelper.ParseEnum<StartBonusType>(startBonusJO.Get<string>("StartBonusType"), StartBonusType.Unit);
                balanceData[i].UnitId = startBonusJO.Get<int>("UnitId");
                balanceData[i].League = startBonusJO.Get<int>("League");

                string abilityType = startBonusJO.Get<string>("AbilityType");
                // An empty or absent AbilityType leaves the field at the enum's zero value.
                // Otherwise AttackBonus is passed as the parse default.
                if (!string.IsNullOrEmpty(abilityType))
                {
                    balanceData[i].AbilityType = GameHelper.ParseEnum<UnitAbilityType>(abilityType, UnitAbilityType.AttackBonus);
                }
                balanceData[i].AbilityValue = startBonusJO.Get<int>("AbilityValue");
                balanceData[i].UpgradeRate = startBonusJO.Get<float>("UpgradeRate");
                // ForCampaignOnly is stored as text. "true" in any letter case gives true, and any
                // text that bool.TryParse rejects gives false.
                balanceData[i].ForCampaignOnly = bool.TryParse(startBonusJO.Get<string>("ForCampaignOnly"), out bool res) ? res : false;
            }
        }
		
		/// <summary>
		/// Returns the first match. An unknown id yields a default struct with every field zeroed,
		/// which looks the same as a stored bonus whose id is 0.
		/// </summary>
		public static StartBonusBalanceDataStruct GetStartBonusById(StartBonusBalanceData data, int id)
		{
            for (int i=0;i< data.balanceData.Length;i++)
			{
                if (data.balanceData[i].StartBonusId == id)
				{
					return data.balanceData[i];
				}
			}
            return new StartBonusBalanceDataStruct();
		}
    }
}
