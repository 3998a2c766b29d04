/*
 * Holds per-unit sound settings that Unity can serialize: enum choices for attack, ranged attack
 * and hit sounds, plus strings for special sounds and a bool flag.
 */
namespace Cards
{
    [System.Serializable]
    public class UnitSoundsData
    {
        public UnitAttackSoundType attackSound;
        public string attackSoundSpecial;
        public UnitHitSoundType hitSound;
        public string hitSoundSpecial;
        public bool boySounds;
        public string damagedSoundSpecial;
        public string deathSoundSpecial;
        public string abilitySound;
        public UnitRangedAttackSoundType rangedAttackSound;
    }
}
