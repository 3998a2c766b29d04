/*
 * Parses two kinds of upgrade balance data from SimpleJson structures and answers lookups on them.
 * UpgradeBalanceData groups per-level upgrade effects by an upgrade-type string, kept in read
 * order so that a card level can index the list. UpgradeCostBalanceData keeps three level-keyed
 * tables, for spells, units and heroes, whose price and card-count lists are indexed by card
 * rarity. Both classes can also be built from ready dictionaries, which they store by reference
 * without copying.
 */
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

namespace Cards.Model
{
    public class UpgradeData
    {
        public CardUpgradeType cardUpgradeType;
        public int value;
    }

    public class UpgradeBalanceData
    {
        /// <summary>
        /// Maps each UpgradeType string to its upgrades, with one entry per level in the order read
        /// from the JSON.
        /// </summary>
        private Dictionary<string, List<UpgradeData>> _upgrades;

        public UpgradeBalanceData(Dictionary<string, List<UpgradeData>> upgrades)
        {
            _upgrades = upgrades;
        }

        public UpgradeBalanceData(JsonArray upgrades)
        {
            _upgrades = new Dictionary<string, List<UpgradeData>>();
            for (int i = 0; i < upgrades.Count; i++)
            {
                JsonObject rarityUpgrade = (JsonObject)upgrades[i];
                var upgradeKey = rarityUpgrade.Get<string>("UpgradeType");

                // Several JSON entries may share an UpgradeType. Their upgrades are appended to
                // the same list rather than replacing it.
                if (!_upgrades.ContainsKey(upgradeKey))
                {
                    _upgrades.Add(upgradeKey, new List<UpgradeData>());
                }

                var upgradesByRarity = rarityUpgrade.Get<JsonArray>("Upgrades");
                for (int j = 0; j < upgradesByRarity.Count; j++)
                {
                    JsonObject upgradeByRarity = (JsonObject)upgradesByRarity[j];
                    try
                    {
                        UpgradeData upgradeData = new UpgradeData();
                        // Field names are numbered by position within the Upgrades array. The
                        // first object (j = 0) is read from Upgrade1Type and Upgrade1Value, and
                        // the third from Upgrade3Type and Upgrade3Value.
                        upgradeData.cardUpgradeType = GameHelper.ParseEnum(upgradeByRarity.Get<string>(string.Format("Upgrade{0}Type", j + 1)), CardUpgradeType.Attack, true);
                        upgradeData.value = upgradeByRarity.Get<int>(string.Format("Upgrade{0}Value", j + 1));
                        _upgrades[upgradeKey].Add(upgradeData);
                    }
                    catch
                    {
                        // A failing entry is logged and skipped. It adds nothing to the list, so
                        // every later entry sits one index lower.
                        Debug.Log("Wrong upgrade balance string: " + rarityUpgrade);
                    }
                }
            }
        }

        public Dictionary<string, List<UpgradeData>> Upgrades => _upgrades;

        public UpgradeData GetUpgrade(string upgradeType, int cardLevel)
        {
            // An unknown upgradeType yields null. A known one is indexed directly by cardLevel, so
            // cardLevel is a zero-based position and must be below the list's count, or the list
            // indexer throws.
            if (_upgrades.ContainsKey(upgradeType))
                return _upgrades[upgradeType][cardLevel];

            return null;
        }
    }

    public class UpgradeInfo
    {
        public List<int> prices;
        public List<int> cardsCounts;
    }

    public class UpgradeCostBalanceData
    {
        /// <summary>
        /// Each table maps a JSON Level value to that level's price and card-count lists.
        /// </summary>
        private Dictionary<int, UpgradeInfo> _spellUpgradeInfos;
        private Dictionary<int, UpgradeInfo> _unitUpgradeInfos;
        private Dictionary<int, UpgradeInfo> _heroUpgradeInfos;

        public UpgradeCostBalanceData(Dictionary<int, UpgradeInfo> spellUpgradeInfos, Dictionary<int, UpgradeInfo> unitUpgradeInfos, Dictionary<int, UpgradeInfo> heroUpgradeInfos)
        {
            _spellUpgradeInfos = spellUpgradeInfos;
            _unitUpgradeInfos = unitUpgradeInfos;
            _heroUpgradeInfos = heroUpgradeInfos;
        }

        public UpgradeCostBalanceData(JsonObject upgrades)
        {
            _spellUpgradeInfos = new Dictionary<int, UpgradeInfo>();
            var upgradesSpellRarity = upgrades.Get<JsonArray>("Spells");

            // A null array leaves that table empty instead of failing the whole parse; the same
            // holds for Units and Hero below.
            if (upgradesSpellRarity != null)
            {
                for (int i = 0; i < upgradesSpellRarity.Count; i++)
                {
                    JsonObject upgradeRarity = (JsonObject)upgradesSpellRarity[i];
                    UpgradeInfo upgradeInfo = new UpgradeInfo
                    {
                        prices = upgradeRarity.Get<List<int>>("Price"),
                        cardsCounts = upgradeRarity.Get<List<int>>("Count")
                    };
                    // Dictionary.Add throws on a repeated Level, so each level may appear only
                    // once per category.
                    _spellUpgradeInfos.Add(upgradeRarity.Get<int>("Level"), upgradeInfo);
                }
            }

            _unitUpgradeInfos = new Dictionary<int, UpgradeInfo>();
            var upgradesUnitRarity = upgrades.Get<JsonArray>("Units");

            if (upgradesUnitRarity != null)
            {
                for (int i = 0; i < upgradesUnitRarity.Count; i++)
                {
                    JsonObject upgradeRarity = (JsonObject)upgradesUnitRarity[i];

                    UpgradeInfo upgradeInfo = new UpgradeInfo
                    {
                        prices = upgradeRarity.Get<List<int>>("Price"),
                        cardsCounts = upgradeRarity.Get<List<int>>("Count")
                    };

                    _unitUpgradeInfos.Add(upgradeRarity.Get<int>("Level"), upgradeInfo);
                }
            }

            _heroUpgradeInfos = new Dictionary<int, UpgradeInfo>();
            var upgradesHeroRarity = upgrades.Get<JsonArray>("Hero");
            if (upgradesHeroRarity != null)
            {
                for (int i = 0; i < upgradesHeroRarity.Count; i++)
                {
                    JsonObject upgradeRarity = (JsonObject)upgradesHeroRarity[i];

                    // Heroes have a single Count and no Price. The count is wrapped in a
                    // one-element list, which GetCount reads at index 0 regardless of rarity.
                    UpgradeInfo upgradeInfo = new UpgradeInfo
                    {
                        prices = null,
                        cardsCounts = new List<int> { upgradeRarity.Get<int>("Count") }
                    };

                    _heroUpgradeInfos.Add(upgradeRarity.Get<int>("Level"), upgradeInfo);
                }
            }
        }

        public int GetPrice(int level, CardRarity cardRarity, CardType cardType)
        {
            UpgradeInfo upgradeInfo;
            // Units read from the unit table and every other card type from the spell table. A
            // level absent from the table costs 0, while a present level is indexed by the
            // rarity's integer value; for example, rarity value 2 reads prices[2].
            if (cardType == CardType.Unit)
                return _unitUpgradeInfos.TryGetValue(level, out upgradeInfo) ? upgradeInfo.prices[(int)cardRarity] : 0;
            else
                return _spellUpgradeInfos.TryGetValue(level, out upgradeInfo) ? upgradeInfo.prices[(int)cardRarity] : 0;
        }

        public int GetCount(int level, CardRarity cardRarity, CardType cardType)
        {
            UpgradeInfo upgradeInfo;

            // This is a three-way split: units, then spells, then any other type, which uses the
            // hero table.
            if (cardType == CardType.Unit)
                return _unitUpgradeInfos.TryGetValue(level, out upgradeInfo) ? upgradeInfo.cardsCounts[(int)cardRarity] : 0;
            else if (cardType == CardType.Spell)
                return _spellUpgradeInfos.TryGetValue(level, out upgradeInfo) ? upgradeInfo.cardsCounts[(int)cardRarity] : 0;
            else
                return _heroUpgradeInfos.TryGetValue(level, out upgradeInfo) ? upgradeInfo.cardsCounts[0] : 0;
        }

        public bool HasUpgrdes(CardType cardType, CardRarity cardRarity, int level)
        {
            // This counts entries rather than looking up keys. With 3 unit levels, level 3 gives 3
            // > 2, which is true, and level 4 gives 3 > 3, which is false.
            if (cardType == CardType.Unit)
                return (_unitUpgradeInfos.Count > level - 1);
            else
                return (_spellUpgradeInfos.Count > level - 1);
        }

        public int GetMaxLevel(CardType cardType)
        {
            // The maximum is the number of stored levels. It matches the highest Level only when
            // levels run from 1 without gaps.
            if (cardType == CardType.Unit)
                return _unitUpgradeInfos.Count;
            else
                return _spellUpgradeInfos.Count;
        }
    }
}
