/*
 * Keeps the game's balance tables in static fields. FromJson replaces them from one JSON document
 * by reading each section under its key and handing it to that section's parser.
 */
using UnityEngine;
using SimpleJson;
using Cards.Metagame.Chests;

namespace Cards.Model
{
    public class BalanceInfo
    {
        public static BasicBalanceData basicBalanceData = ScriptableObject.CreateInstance<BasicBalanceData>();

        public static ChestsBalanceData chestsBalanceData;
        public static UnitsBalanceData unitsBalanceData;
        public static SpellBalanceData spellBalanceData;
		/// <summary>
		/// Starts as an empty table, so start-bonus lookups work before FromJson runs.
		/// </summary>
		public static StartBonusBalanceData startBonusBalanceData = new StartBonusBalanceData();
        public static UpgradeCostBalanceData upgradeCostsBalanceData;
        public static UpgradeBalanceData upgradeBalanceData;
        
        /// <summary>
        /// The fields are reassigned one at a time. If a later section's parser throws, the earlier
        /// sections already hold the new data. Returns false only when the units dictionary is
        /// null.
        /// </summary>
        public static bool FromJson(string json)
        {
            JsonObject balance = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(json);
            
            chestsBalanceData = new ChestsBalanceData(balance.Get<JsonArray>("chestsBalanceData"), balance.Get<JsonArray>("lootBoxesSettings"), balance.Get<JsonObject>("chestsConfigBalanceData"));
            unitsBalanceData = new UnitsBalanceData(balance.Get<JsonArray>("unitBalanceData"));
            spellBalanceData = new SpellBalanceData(balance.Get<JsonArray>("spellBalanceData"));
            upgradeCostsBalanceData = new UpgradeCostBalanceData(balance.Get<JsonObject>("upgradeCostBalanceData"));
            upgradeBalanceData = new UpgradeBalanceData(balance.Get<JsonArray>("upgradeBalanceData"));
			startBonusBalanceData = new StartBonusBalanceData(balance.Get<JsonArray>("startBonusBalanceData"));

            if(BalanceInfo.unitsBalanceData.Units == null)
            {
				return false;
			}
            return true;
        }
	}
}
