/*
 * A Unity asset holding unit, ability and spell definitions authored as scriptable objects.
 * ConvertScriptables turns the three serialized scriptable arrays into plain model arrays, and
 * only those model arrays are written to JSON. The static lookups search the converted arrays, so
 * they return null until those arrays are filled.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Cards.Model
{
    [CreateAssetMenu(fileName = "BasicBalanceData", menuName = "CardsGameModel/BasicBalanceData")]
    public class BasicBalanceData : ScriptableObject
    {
        [SerializeField, JsonIgnore]
        private UnitAbilityScriptable[] basicUnitAbilityInfoScriptables;
        [SerializeField, JsonIgnore]
        private UnitInfoScriptable[] basicUnitInfoScriptables;
        [SerializeField, JsonIgnore]
        private SpellInfoScriptable[] basicSpellInfoScriptables;

        /// <summary>
        /// Filled by ConvertScriptables. Hidden in the inspector because it is derived from the
        /// scriptable arrays above.
        /// </summary>
        [HideInInspector, JsonProperty]
        public UnitAbility[] basicUnitAbilityInfo;
        [HideInInspector, JsonProperty]
        public UnitInfo[] basicUnitInfo;
        [HideInInspector, JsonProperty]
        public SpellInfo[] basicSpellInfo;


        /// <summary>
        /// Allocates fresh arrays on every call and discards earlier results. Each of the three
        /// scriptable arrays must be non-null. addVisualAndSoundData is passed only to the unit
        /// conversion.
        /// </summary>
        public void ConvertScriptables(bool addVisualAndSoundData = true)
        {
            basicUnitAbilityInfo = new UnitAbility[basicUnitAbilityInfoScriptables.Length];
            for (int i = 0; i < basicUnitAbilityInfoScriptables.Length; i++)
            {
                basicUnitAbilityInfo[i] = UnitAbility.FromScriptable(basicUnitAbilityInfoScriptables[i]);
            }

            basicUnitInfo = new UnitInfo[basicUnitInfoScriptables.Length];
            for (int i = 0; i < basicUnitInfoScriptables.Length; i++)
            {
                basicUnitInfo[i] = UnitInfo.FromScriptable(basicUnitInfoScriptables[i], addVisualAndSoundData);
            }

            basicSpellInfo = new SpellInfo[basicSpellInfoScriptables.Length];
            for (int i = 0; i < basicSpellInfoScriptables.Length; i++)
            {
                basicSpellInfo[i] = SpellInfo.FromScriptable(basicSpellInfoScriptables[i]);
            }
        }

        /// <summary>
        /// Linear scan that returns the first ability whose abilityId matches. Returns null when
        /// the array is unset or nothing matches. The balance argument itself must be non-null.
        /// </summary>
        public static UnitAbility GetUnitAbilityById(BasicBalanceData balance, int id)
        {
            if(balance.basicUnitAbilityInfo == null)
            {
                return null;
            }

            for (int i = 0; i < balance.basicUnitAbilityInfo.Length; i++)
            {
                if (balance.basicUnitAbilityInfo[i].abilityId == id)
                {
                    return balance.basicUnitAbilityInfo[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as GetUnitAbilityById, but over units by id; if ids repeat, the earliest
        /// entry wins.
        /// </summary>
        public static UnitInfo GetUnitById(BasicBalanceData balance, int id)
        {
            if(balance.basicUnitInfo == null)
            {
                return null;
            }

            for (int i = 0; i < balance.basicUnitInfo.Length; i++)
            {
                if (balance.basicUnitInfo[i].id == id)
                {
                    return balance.basicUnitInfo[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same search over spells; returns null for an unconverted array or an unknown id.
        /// </summary>
        public static SpellInfo GetSpellById(BasicBalanceData balance, int id)
        {
            if (balance.basicSpellInfo == null)
            {
                return null;
            }

            for (int i = 0; i < balance.basicSpellInfo.Length; i++)
            {
                if (balance.basicSpellInfo[i].id == id)
                {
                    return balance.basicSpellInfo[i];
                }
            }
            return null;
        }
    }
}
