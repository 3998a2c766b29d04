/*
 * Parses unit rows from JSON into a dictionary keyed by unit id, holding base stats and ability
 * entries. Serves ability lookups and the list of collectible units.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimpleJson;
using System.Linq;

namespace Cards.Model
{
    /// <summary>
    /// A plain per-unit record. The parsing constructor always gives abilities an array, which may
    /// be empty.
    /// </summary>
    public class UnitData
    {
        public int unitId;
        public string name;
        public CardRarity rarity;
        public Race race;
        public int baseHp;
        public int baseAttack;
        public string upgradeType;
        public AbilityEffectDataStruct[] abilities;

        public UnitData()
        {
        }
    }

    public class UnitsBalanceData
    {
        private Dictionary<int, UnitData> _units;

        public UnitsBalanceData(Dictionary<int, UnitData> units)
        {
            _units = units;
        }

        /// <summary>
        /// Each element must be a JSON object. A repeated UnitId makes Add throw ArgumentException.
        /// </summary>
        public UnitsBalanceData(JsonArray units)
        {
			_units = new Dictionary<int, UnitData>();
            for (int i = 0; i < units.Count; i++)
            {
                var item = (JsonObject)units[i];
                UnitData unitData = new UnitData();
                unitData.unitId = item.Get<int>("UnitId");
                unitData.name = item.Get<string>("UnitName");
                unitData.baseAttack = item.Get<int>("BaseAttack");
                unitData.baseHp = item.Get<int>("BaseHp");
                unitData.upgradeType = item.Get<string>("UpgradeType");
                unitData.rarity = GameHelper.ParseEnum<CardRarity>(item.Get<string>("Rarity"), CardRarity.Common);
                unitData.race = GameHelper.ParseEnum<Race>(item.Get<string>("Race"), Race.Order);
                JsonArray abilities = item.Get<JsonArray>("Abilities");
                // Rows with no abilities get a zero-length array rather than null, so code that
                // iterates abilities of parsed units needs no null check.
                if (abilities.Count > 0)
                {
                    unitData.abilities = new AbilityEffectDataStruct[abilities.Count];
                    for (int j = 0; j < abilities.Count; j++)
                    {
                        unitData.abilities[j] = new AbilityEffectDataStruct();
                        var effJo = (JsonObject)abilities[j];
                        unitData.abilities[j].Id = effJo.Get<int>("Id");
                        unitData.abilities[j].Name = effJo.Get<string>("Name");
                        unitData.abilities[j].Value = effJo.Get<int>("Value");
                        // Unit abilities have no duration column, so -1 is written for every one.
                        unitData.abilities[j].effectDuration = -1;
                    }
                }
                else
                {
                    unitData.abilities = new AbilityEffectDataStruct[0];
                }
                _units.Add(unitData.unitId, unitData);
            }
        }

        public Dictionary<int, UnitData> Units => _units;

        /// <summary>
        /// Folds three cases into null: an unknown id, null abilities and an empty array. A
        /// non-null result therefore always has at least one entry. It is the stored array itself,
        /// so writing to it changes the unit.
        /// </summary>
        public AbilityEffectDataStruct[] GetAbilities(int id)
        {
            if (_units.ContainsKey(id))
            {
                var data = _units[id];
				if (data.abilities == null)
				{
					return null;
				}
                return data.abilities.Length > 0 ? data.abilities : null;
            }
			
			return null;
        }

        /// <summary>
        /// Returns UnitData objects, not ids: every unit whose rarity is not NotACard.
        /// </summary>
        public List<UnitData> GetAllCardsIds()
        {
            List<UnitData> result = new List<UnitData>();
            List<UnitData> unitDatas = _units.Values.ToList();
            for (int i = 0; i < unitDatas.Count; i++)
            {
                if (unitDatas[i].rarity != CardRarity.NotACard)
                {
                    result.Add(unitDatas[i]);
                }
            }
            return result;
        }
    }
}
