/*
 * Keeps a static table that maps effect names to prefab resource paths and lifetimes, and spawns
 * those prefabs on request. StartEffect can add an opponent suffix to the name, then looks the
 * name up, loads the prefab from Resources and instantiates it. The copy goes either under a given
 * transform or at the scene root. It then applies an optional slot position and a fixed depth
 * shift, can emit extra particles, and schedules destruction when the lifetime is positive. The
 * table is static, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cards.Model;

namespace Cards.Visualization
{
    public class FxManager
    {
        /// <summary>
        /// Each key is the effectName StartEffect accepts. The path is a Resources path, and the
        /// float is the lifetime in seconds. DivineShield and FireShield use -1, so StartEffect
        /// never schedules their destruction and they stay until something else removes them. Keys
        /// ending in _Opponent are what a lookup hits when addOpponentSuffix is true.
        /// </summary>
        private static Dictionary<string, EffectData> _effects = new Dictionary<string, EffectData>()
        {
            {"Fatigue", new EffectData("Vfx/Prefab/Fatigue", 1f)},
            {"UnitDeath", new EffectData("Vfx/Prefab/Ghost", 1f)},
            {"UnitEmergence", new EffectData("Vfx/Prefab/EmergenceHero", 1f)},
            {"PaladinSpawn", new EffectData("Vfx/Prefab/PaladinSpawn", 1f)},
            {"ThornsLeft", new EffectData("Vfx/Prefab/Hit/ThornsLeft", 1f)},
            {"ThornsRight", new EffectData("Vfx/Prefab/Hit/ThornsRight", 1f)},
            {"MentalHit", new EffectData("Vfx/Prefab/Hit/MentalHit", 1f)},
            {"HitWeaponMagic", new EffectData("Vfx/Prefab/Hit/HitWeaponMagick", 1f)},
            {"HitWeaponMelee", new EffectData("Vfx/Prefab/Hit/HitWeaponMeele", 1f)},
            {"HitWeaponMeleeStitching", new EffectData("Vfx/Prefab/Hit/HitWeaponMeeLestitching", 1f)},
            {"HitWeaponRedMagic", new EffectData("Vfx/Prefab/Hit/HitWeaponRedMagick", 1f)},
            {"Block", new EffectData("Vfx/Prefab/Hit/Block", 1f)},
            {"BottleAttackOut", new EffectData("Vfx/Prefab/Buff/BottleAttackOut", 1f)},
            {"BottleHpOut", new EffectData("Vfx/Prefab/Buff/BottleHpOut", 1f)},
            {"BuffBrokenSword", new EffectData("Vfx/Prefab/Buff/BuffBrokenSword", 1f)},
            {"BuffHeart", new EffectData("Vfx/Prefab/Buff/BuffHeart", 1f)},
            {"BuffLine", new EffectData("Vfx/Prefab/Buff/BuffLine", 1f)},
            {"BuffRuneFire", new EffectData("Vfx/Prefab/Buff/BuffRuneFire", 1f)},
            {"BuffRuneFire2", new EffectData("Vfx/Prefab/Buff/BuffRuneFire2", 1f)},
            {"BuffShield", new EffectData("Vfx/Prefab/Buff/BuffShield", 1f)},
            {"BuffSword", new EffectData("Vfx/Prefab/Buff/BuffSword", 1f)},
            {"Madness", new EffectData("Vfx/Prefab/Buff/Madness", 1f)},
            {"Blessing", new EffectData("Vfx/Prefab/Buff/Blessing", 1f)},
            {"FireSeal", new EffectData("Vfx/Prefab/Buff/FireSeal", 1f)},
            {"DivineShield", new EffectData("Vfx/Prefab/Buff/DivineShield", -1f)},
            {"FireShield", new EffectData("Vfx/Prefab/Buff/FireShield", -1f)},
            {"WaveOfLight", new EffectData("Vfx/Prefab/CardEffects/WaveOfLight", 1f)},
            {"WaveOfLight_Opponent", new EffectData("Vfx/Prefab/CardEffects/WaveOfLight_Opponent", 1f)},
            {"WaveOfFire", new EffectData("Vfx/Prefab/CardEffects/WaveOfFire", 1f)},
            {"WaveOfFire_Opponent", new EffectData("Vfx/Prefab/CardEffects/WaveOfFire_Opponent", 1f)},
            {"Cultist_Fire", new EffectData("Vfx/Prefab/CardEffects/Cultist_Fire", 1f)},
            {"Cultist_Fire_Opponent", new EffectData("Vfx/Prefab/CardEffects/Cultist_Fire_Opponent", 1f)},
            {"Fireball", new EffectData("Vfx/Prefab/CardEffects/Fireball", 1f)},
            {"PriestAbility", new EffectData("Vfx/Prefab/SpecialUnitAbilities/PriestAbility", 2f)},
            {"Bannerman_Ability", new EffectData("Vfx/Prefab/SpecialUnitAbilities/Bannerman_Ability", 1f)},
            {"TentAbility", new EffectData("Vfx/Prefab/SpecialUnitAbilities/TentAbility", 1f)},
            {"Obelisk_Ability", new EffectData("Vfx/Prefab/SpecialUnitAbilities/Obelisk_Ability", 1f)},
            {"KOTL_Ability", new EffectData("Vfx/Prefab/SpecialUnitAbilities/KOTL_Ability", 1f)},
            {"Paladin_Ability", new EffectData("Vfx/Prefab/SpecialUnitAbilities/Paladin_Ability", 1f)},
            {"Cultist_Ability", new EffectData("Vfx/Prefab/SpecialUnitAbilities/Cultist_Ability", 1f)}
        };

        /// <summary>
        /// Created on the first read of Instance and kept for the rest of the run.
        /// </summary>
        private static FxManager _instance;

        public static FxManager Instance => _instance ?? (_instance = new FxManager());

        /// <summary>
        /// Each member name matches a key in _effects, so a member's ToString() is a valid
        /// effectName.
        /// </summary>
        public enum DamageUnitEffect
        {
            HitWeaponMagic,
            HitWeaponMelee,
            HitWeaponMeleeStitching,
            HitWeaponRedMagic
        }

        /// <summary>
        /// Pairs a prefab resource path with a lifetime in seconds; a value of zero or less means
        /// no automatic destruction.
        /// </summary>
        [Serializable]
        private struct EffectData
        {
            public string effectPath;
            public float effectDuration;

            public EffectData(string effectPath, float effectDuration)
            {
                this.effectPath = effectPath;
                this.effectDuration = effectDuration;
            }
        }

        /// <summary>
        /// Returns the spawned GameObject, or null when the final name is not in the table. pos is
        /// used only for logging and when spawnWithoutParent is true.
        /// </summary>
        public GameObject StartEffect(string effectName, Transform baseObjectTransform, FieldPosition pos, int customEmmitersAmount = 0, bool addOpponentSuffix = false, bool spawnWithoutParent = false)
        {
            // The suffix is appended before the lookup. For example, "WaveOfFire" becomes
            // "WaveOfFire_Opponent", which exists, but "Fireball" becomes "Fireball_Opponent",
            // which does not, so that call logs an error and returns null.
            if (addOpponentSuffix)
                effectName += "_Opponent";

            if (!_effects.ContainsKey(effectName))
            {
                // An unknown name is logged as an error unless it equals "Fatigue". In every case
                // the caller gets null and must check for it.
                if (effectName != "Fatigue")
                    DebugLogger.LogError("Trying to start unknown effect: " + effectName);
                return null;
            }
            
            DebugLogger.Log("Starting effect: " + effectName + " at position " + pos);
            // The prefab is loaded again on every call, not cached. Its own transform position is
            // reused below as an offset.
            var effectPrefab = (GameObject)Resources.Load(_effects[effectName].effectPath);
            GameObject n;

            if (baseObjectTransform != null)
            {
                // Spawned at the parent's position plus the prefab's stored position, with the
                // parent's rotation. It is then parented so it moves with that transform.
                n = UnityEngine.Object.Instantiate(effectPrefab, baseObjectTransform.position + effectPrefab.transform.position, baseObjectTransform.rotation);
                n.transform.parent = baseObjectTransform;
            }
            else
            {
                n = UnityEngine.Object.Instantiate(effectPrefab);
            }

            if (spawnWithoutParent)
            {
                // Overrides the local position with the board slot for pos. The side flag is the
                // inverse of addOpponentSuffix. A parent set above is not cleared here.
                n.transform.localPosition = BattleVisualizationHelper.GetUnitPosition(!addOpponentSuffix, pos);
            }

            // Applied after every branch, so it shifts whatever local position was set above by
            // 0.15 along negative z.
            n.transform.localPosition += new Vector3(0, 0, -0.15f);

            // Needs a ParticleSystem on the spawned root object. It emits this many extra
            // particles at once.
            if(customEmmitersAmount > 0)
                n.GetComponent<ParticleSystem>().Emit(customEmmitersAmount);

            // Only positive lifetimes schedule a delayed Destroy. For example, Fireball is removed
            // 1 second after spawning and PriestAbility after 2 seconds.
            if (_effects[effectName].effectDuration > 0f)
            {
                UnityEngine.Object.Destroy(n, _effects[effectName].effectDuration);
            }

            return n;
        }
    }
}
