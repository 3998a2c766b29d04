using System;

namespace Cards.Model
{
    /// <summary>
    /// Seeded generator of a battle's random draws: the same seed replays the same sequence, so a
    /// model copied by replaying its draw counter reaches the same state.
    /// </summary>
    [Serializable]
    public class SimpleRandom
    {
        private const int MODULUS = 2147483647;
        private const int MULTIPLIER = 48271;

        public int state;

        public SimpleRandom() : this(0) { }

        public SimpleRandom(int seed)
        {
            // The state must lie in 1..MODULUS-1; any seed, negative or zero too, maps into it.
            long s = (long)seed % (MODULUS - 1);
            if (s < 0)
                s += MODULUS - 1;
            state = (int)(s + 1);
        }

        /// <summary>
        /// Next draw, a value in 0..MODULUS-2.
        /// </summary>
        public static int NextInt(SimpleRandom random)
        {
            random.state = (int)((long)random.state * MULTIPLIER % MODULUS);
            return random.state - 1;
        }
    }
}
