using System;
using Cards.Model;

namespace Cards.Visualization
{
    /// <summary>
    /// What a card in hand is: its type, and the spell targeting or unit combat type the input and targets read.
    /// </summary>
    [Serializable]
    public class CardVisualizationData
    {
        public CardType cardType;
        public SpellTargetingType targetingType;
        public UnitCombatType combatType;
    }
}
