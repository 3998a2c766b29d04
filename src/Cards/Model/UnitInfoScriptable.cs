/*
 * Editor asset describing a unit card: base stats, race, combat type, size, presentation settings
 * for attack effects, spawn animation and sounds, and its abilities as UnitAbilityScriptable
 * assets.
 */
using Lean.Localization;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Cards.Model
{
    [CreateAssetMenu(fileName = "UnitInfo", menuName = "CardsGameModel/UnitInfo")]
    public class UnitInfoScriptable : ScriptableObject
    {
        //basic params
        public string unitName;
        public int id = -1;
        public bool isCard;
        public int baseHp;
        public int baseAttack;
        public Race race;
        public UnitCombatType combatType;
        public UnitSize size;

        //custom attack parameters
        public string attackAnimationEffectOnTarget = "HitWeaponMelee";

        /// <summary>
        /// level and currentHp are hidden from the Unity inspector but, being public, are still
        /// serialized.
        /// </summary>
        [HideInInspector]
        public int level;
        [HideInInspector]
        public int currentHp;

        public bool hasCustomSpawnAnimation;
        public string customSpawnAnimation = string.Empty;
        public CardRarity rarity;

        public UnitSoundsData soundsData;

        public List<UnitAbilityScriptable> abilities;
    }
}
