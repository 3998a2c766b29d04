namespace Cards.Visualization
{
    /// <summary>
    /// A unit's animations; the name plus "Trigger" is the animator trigger.
    /// </summary>
    public enum UnitAnimationState
    {
        Attack,
        Attack2,
        Attack3,
        SpecialAttack1,
        SpecialAttack2,
        Hit,
        Death,
        Win,
        Ability1,
        Cast,
        Summon2
    }

    /// <summary>
    /// A rune's animations; the name plus "Trigger" is the animator trigger.
    /// </summary>
    public enum RuneAnimationState
    {
    }

    /// <summary>
    /// How a unit's projectile flies: not at all, straight, or else on a ballistic arc.
    /// </summary>
    public enum ProjectileTrajectory
    {
        None,
        Direct
    }
}
