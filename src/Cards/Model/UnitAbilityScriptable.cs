/*
 * Editor asset holding one unit ability's settings with its effect and triggering.
 * abilityRemainingTurns and abilityId start at -1, and Hero.AddAbility treats a negative
 * remaining-turn count on a UnitAbility as permanent.
 */
using Lean.Localization;
using Newtonsoft.Json;
using UnityEngine;

namespace Cards.Model
{
    [CreateAssetMenu(fileName = "UnitAbility", menuName = "CardsGameModel/UnitAbility")]
    public class UnitAbilityScriptable : ScriptableObject
    {
        public UnitAbilityType abilityType;
        public int abilityRemainingTurns = -1;
        public int abilityId = -1;

        public int numericValue;

        public AbilityEffect effect;
        public Triggering triggering;

        public int unitAbilityAnimationNumber;
        public string abilityDescription;
    }
}
