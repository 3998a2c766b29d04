/*
 * Parses spell rows from JSON into a dictionary keyed by spell id, each row carrying its effects.
 * Also lists the spells that count as collectible cards.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimpleJson;
using System.Linq;

namespace Cards.Model
{
    public class SpellBalanceData
    {
        private Dictionary<int, SpellData> _spells;

        public SpellBalanceData(Dictionary<int, SpellData> spells)
        {
            _spells = spells;
        }
		
        /// <summary>
        /// Each element must be a JSON object. A repeated SpellId makes Add throw
        /// ArgumentException.
        /// </summary>
        public SpellBalanceData(JsonArray spells)
        {
            _spells = new Dictionary<int, SpellData>();
            for (int i = 0; i < spells.Count; i++)
            {
                var item = (JsonObject)spells[i];
                SpellData spellData;
                spellData = new SpellData();
                spellData.spellId = item.Get<int>("SpellId");
                spellData.name = item.Get<string>("SpellName");
                // Common and Order are passed as the parse defaults for rarity and race.
                spellData.rarity = GameHelper.ParseEnum<CardRarity>(item.Get<string>("Rarity"), CardRarity.Common);
                spellData.race = GameHelper.ParseEnum<Race>(item.Get<string>("Race"), Race.Order);
                spellData.upgradeType = item.Get<string>("UpgradeType");
                JsonArray effects = item.Get<JsonArray>("Effects");
                spellData.Effects = new AbilityEffectDataStruct[effects.Count];
                for (int j = 0; j < effects.Count; j++)
                {
                    spellData.Effects[j] = new AbilityEffectDataStruct();
                    var effJo = (JsonObject)effects[j];
                    // Spell effects carry no id in the data, so Id is fixed at 0 and the row's
                    // Duration is kept. Unit abilities differ: they read an Id and get duration
                    // -1.
                    spellData.Effects[j].Id = 0;
                    spellData.Effects[j].Name = effJo.Get<string>("Name");
                    spellData.Effects[j].Value = effJo.Get<int>("Value");
                    spellData.Effects[j].effectDuration = effJo.Get<int>("Duration");
                }

                _spells.Add(spellData.spellId, spellData);
            }
        }

        public Dictionary<int, SpellData> Spells => _spells;

        /// <summary>
        /// Returns SpellData objects, not ids: every spell whose rarity is not NotACard, in the
        /// dictionary's enumeration order.
        /// </summary>
        public List<SpellData> GetAllCardsIds()
        {
            List<SpellData> result = new List<SpellData>();
            List<SpellData> spellDatas = _spells.Values.ToList();
            for (int i = 0; i < spellDatas.Count; i++)
            {
                if (spellDatas[i].rarity != CardRarity.NotACard)
                {
                    result.Add(spellDatas[i]);
                }
            }
            return result;
        }
    }
}
