/*
 * Defines chest offers, loot settings and chest timing config, and parses them from three JSON
 * sections into dictionaries. Offers are grouped by chest type and keyed by level minus one, and
 * settings are keyed by their SettingsID. The config maps league ids to chest levels. GetChestData
 * joins the two: it maps the player's league to a level through the config and uses that level as
 * the key into one type's offers. The other getters return the stored collections, or null when a
 * type or id is absent.
 */
using System.Collections.Generic;
using SimpleJson;
using Newtonsoft.Json;
using System.Linq;
using Cards.Metagame.Chests;

namespace Cards.Model
{
    /// <summary>
    /// One chest offer as read from a chest row. The level field keeps the row's original Level
    /// even when the parsing constructor stores the offer under a shifted key.
    /// </summary>
    public class ChestData
    {
        public int chestID;
        public string name;
		public ChestType chestType;
        public int level;
        public int oldOffer;
        public int currentOffer;
        public bool isHot;
        public int crystalPrice;
        public int goldPrice;
        public string iapId;

        public List<int> settings;
	}

    /// <summary>
    /// Loot ranges for one settings row, with each Min/Max pair holding both bounds as read from
    /// JSON. Rarity defaults to Common when the row has no string Rarity.
    /// </summary>
    public class ChestSettings
    {
        public int id;
        public float probability;
        public float newCardProbability;
        public int openTime;
        public int crystalMin;
        public int crystalMax;
        public int goldMin;
        public int goldMax;
        public int commonCountMin;
        public int commonCountMax;
        public int cardCommonMin;
        public int cardCommonMax;
        public int rareCountMin;
        public int rareCountMax;
        public int cardRareMin;
        public int cardRareMax;
        public int epicCountMin;
        public int epicCountMax;
        public int cardEpicMin;
        public int cardEpicMax;
        public int legendCountMin;
        public int legendCountMax;
        public int cardLegendMin;
        public int cardLegendMax;
        public List<int> specialCardsId;
        public List<int> specialCardsMin;
        public List<int> specialCardsMax;
        public List<int> settingsIds;
		public CardRarity rarity;
	}

    /// <summary>
    /// Chest timing and unlock values. The levels map links each league id to a chest level and is
    /// filled from two parallel JSON arrays.
    /// </summary>
    public class ChestsConfig
    {
        public double simpleChestTime;
        public int winsToUnlock;
        public double reloadWinnerChest;
        public double reloadSeasonChest;
        public double offsetSeasonChest;
        public double milisecondsForGem;
        public int unlockChestSlot;
        public Dictionary<int, int> levels;
        public int adsTimeDecr;
    }

    public class ChestsBalanceData
    {
        private Dictionary<ChestType, Dictionary<int, ChestData>> _chests;
        private Dictionary<int, ChestSettings> _chestsSettings;
        private ChestsConfig _chestsConfig;


        /// <summary>
        /// Stores the given dictionaries as they are, without any checks.
        /// </summary>
        public ChestsBalanceData(Dictionary<ChestType, Dictionary<int, ChestData>> chests, Dictionary<int, ChestSettings> chestsSettings, ChestsConfig chestsConfig)
        {
            _chests = chests;
            _chestsSettings = chestsSettings;
            _chestsConfig = chestsConfig;

            var chest = new Dictionary<ChestType, Dictionary<int, ChestData>>();
            if (!chest.ContainsKey(ChestType.Battle))
            {
                chest.Add(ChestType.Battle, new Dictionary<int, ChestData>());
            }

            chest[ChestType.Battle].Add(0, new ChestData());

        }

        /// <summary>
        /// Each array element is cast to JsonObject, so every element must be a JSON object or the
        /// cast throws.
        /// </summary>
        public ChestsBalanceData(JsonArray chests, JsonArray settings, JsonObject config)
        {
			_chests = new Dictionary<ChestType, Dictionary<int, ChestData>>();
            for (int i = 0; i < chests.Count; i++)
            {
                var chest = (JsonObject)chests[i];
                // ChestType.Simple is passed as the default for parsing the type text.
                var chestType = GameHelper.ParseEnum<ChestType>(chest.Get<string>("ChestType"), ChestType.Simple);

                if (!_chests.ContainsKey(chestType))
                {
                    _chests.Add(chestType, new Dictionary<int, ChestData>());
                }
                var level = chest.Get<int>("Level");

                var chestData = new ChestData
                {
                    chestID = chest.Get<int>("ChestID"),
                    chestType = chestType,
                    level = chest.Get<int>("Level"),
                    settings = chest.Get<List<int>>("Settings"),
                    crystalPrice = chest.Get<int>("CrystalPrice"),
                    goldPrice = chest.Get<int>("GoldPrice"),
                    oldOffer = chest.Get<int>("OldOffer"),
                    currentOffer = chest.Get<int>("CurrentOffer"),
                    isHot = chest.Get<bool>("IsHot"),
                    iapId = string.Empty
                };

                // IAPId is optional. It is taken only when it is present and is a string;
                // otherwise the offer keeps an empty id.
                if(chest.TryGetValue("IAPId", out object iapId) && iapId is string )
                {
                    chestData.iapId = iapId as string;
                }

                // Offers are keyed by level minus one. When a key is already taken, only
                // SimplyGold and SimplyCrystals move up to the next free key; for example, three
                // SimplyGold rows at Level 1 land under keys 0, 1 and 2. For any other type a
                // repeated level is skipped, so the first row read for that level wins.
                if(_chests[chestType].ContainsKey(level-1))
                {
                    if(chestType == ChestType.SimplyGold || chestType == ChestType.SimplyCrystals)
                    {
                        while(_chests[chestType].ContainsKey(level - 1))
                        {
                            level++;
                        }

                        _chests[chestType].Add(level - 1, chestData);
                    }
                }
                else
                {
                    _chests[chestType].Add(level - 1, chestData);
                }
            }

            
            _chestsSettings = new Dictionary<int, ChestSettings>();
            for (int i = 0; i < settings.Count; i++)
            {
                var setting = (JsonObject)settings[i];

                var chestSetting = new ChestSettings
                {
                    id = setting.Get<int>("SettingsID"),
                    probability = setting.Get<float>("Probability"),
                    openTime = setting.Get<int>("OpenTime"),
                    crystalMin = setting.Get<int>("GemsMin"),
                    crystalMax = setting.Get<int>("GemsMax"),
                    goldMin = setting.Get<int>("GoldMin"),
                    goldMax = setting.Get<int>("GoldMax"),
                    commonCountMin = setting.Get<int>("CommonCountMin"),
                    commonCountMax = setting.Get<int>("CommonCountMax"),
                    cardCommonMin = setting.Get<int>("CardCommonMin"),
                    cardCommonMax = setting.Get<int>("CardCommonMax"),
                    rareCountMin = setting.Get<int>("RareCountMin"),
                    rareCountMax = setting.Get<int>("RareCountMax"),
                    cardRareMin = setting.Get<int>("CardRareMin"),
                    cardRareMax = setting.Get<int>("CardRareMax"),
                    epicCountMin = setting.Get<int>("EpicCountMin"),
                    epicCountMax = setting.Get<int>("EpicCountMax"),
                    cardEpicMin = setting.Get<int>("CardEpicMin"),
                    cardEpicMax = setting.Get<int>("CardEpicMax"),
                    legendCountMin = setting.Get<int>("LegendCountMin"),
                    legendCountMax = setting.Get<int>("LegendCountMax"),
                    cardLegendMin = setting.Get<int>("CardLegendMin"),
                    cardLegendMax = setting.Get<int>("CardLegendMax"),
                    specialCardsId = setting.Get<List<int>>("SpecialCardsId"),
                    specialCardsMin = setting.Get<List<int>>("SpecialCardsMin"),
                    specialCardsMax = setting.Get<List<int>>("SpecialCardsMax"),
                    settingsIds = setting.Get<List<int>>("LootboxesId"),
                    rarity = CardRarity.Common
                };
                // Rarity is optional per row; an absent or non-string value keeps Common.
                if (setting.TryGetValue("Rarity", out object value) && value is string)
                {
                    chestSetting.rarity = GameHelper.ParseEnum<CardRarity>(value as string, CardRarity.Common);
                }

                // A repeated SettingsID makes Add throw ArgumentException, which aborts the whole
                // parse.
                _chestsSettings.Add(chestSetting.id, chestSetting);
            }
			
            _chestsConfig = new ChestsConfig
            {
                simpleChestTime = config.Get<double>("SimpleChestTime"),
                winsToUnlock = config.Get<int>("WinsToUnlock"),
                unlockChestSlot = config.Get<int>("UnlockChestSlot"),
                reloadWinnerChest = config.Get<double>("ReloadWinnerChest"),
                reloadSeasonChest = config.Get<double>("ReloadSeasonChest"),
                offsetSeasonChest = config.Get<double>("OffsetSeasonChest"),
                milisecondsForGem = config.Get<double>("MilisecondsForGem"),
                adsTimeDecr = config.Get<int>("AdsTimeDecr")
            };


            _chestsConfig.levels = new Dictionary<int, int>();

            // Leagues and ChestLevels are JSON arrays stored as strings inside the config object,
            // so Newtonsoft parses them a second time.
            var leaguesJson = config.Get<string>("Leagues");
            var leaguesArray = JsonConvert.DeserializeObject<int[]>(leaguesJson);
            var chestLevelsJson = config.Get<string>("ChestLevels");
            var chestLevelsArray = JsonConvert.DeserializeObject<int[]>(chestLevelsJson);

            // Pairs the two arrays by index, mapping the league at i to the chest level at i. For
            // example, Leagues "[1,2]" with ChestLevels "[0,3]" gives {1:0, 2:3}. The loop runs
            // over the length of ChestLevels, and a repeated league id makes Add throw.
            for (int i = 0; i < chestLevelsArray.Length; i++)
            {
                int leagueId = (int)(long)leaguesArray[i];
                int levelId = (int)(long)chestLevelsArray[i];
                _chestsConfig.levels.Add(leagueId, levelId);
            }
        }


        public ChestsConfig ChestsConfig => _chestsConfig;

        /// <summary>
        /// Returns the live per-level dictionary rather than a copy, so a caller's changes alter
        /// the balance data. Returns null for an absent type.
        /// </summary>
        public Dictionary<int, ChestData> GetChestsByType(ChestType chestType)
        {
            if(!_chests.ContainsKey(chestType))
            {
                return null;
            }

            return _chests[chestType];
        }

        /// <summary>
        /// Throws KeyNotFoundException when currentLeague is not in the config's league map.
        /// Returns null for an absent type or when no offer is stored under the mapped level key.
        /// </summary>
        public ChestData GetChestData(ChestType chestType, int currentLeague)
        {
            if(!_chests.ContainsKey(chestType))
            {
                return null;
            }

            var chests = _chests[chestType];
            var level = _chestsConfig.levels[currentLeague];
            if (chests.ContainsKey(level))
            {
                return chests[level];
            }

            return null;
        }

        /// <summary>
        /// Returns every offer of the type as a new list, in the dictionary's enumeration order.
        /// </summary>
        public List<ChestData> GetChestDataAll(ChestType chestType, int currentLeague)
        {
            if(!_chests.ContainsKey(chestType))
            {
                return null;
            }

            var chests = _chests[chestType];
            return chests.Values.ToList();
        }
		

        /// <summary>
        /// Returns null rather than throwing for an unknown settings id.
        /// </summary>
        public ChestSettings GetChestSettings(int settingsId)
        {
            ChestSettings chestSetting;
            return _chestsSettings.TryGetValue(settingsId, out chestSetting) ? chestSetting : null;
        }
    }
}
