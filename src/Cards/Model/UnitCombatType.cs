namespace Cards.Model
{
    /// <summary>
    /// How a unit fights: melee units stand in front, ranged units behind, buildings never attack.
    /// Challenger is what a spell card carries in the unit's place.
    /// </summary>
    public enum UnitCombatType { Melee, Ranged, Building, Challenger }

    public enum UnitSize { Normal }
}
