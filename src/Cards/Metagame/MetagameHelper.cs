/*
 * Converts the single selfRating number to a league and star count and back. Leagues 25 down to 20
 * hold 4 stars each (ratings 0 to 23), and lower leagues hold 6.
 */
namespace Cards.Metagame
{
    public static class MetagameHelper
    {
        public const int LOW_TIER_LEAGUE_COUNT = 6;
        public const int LEAGUE_COUNT = 25;

        /// <summary>
        /// For example, rating 10 gives 25 - 10/4 = 23 with 10 % 4 = 2 stars, and rating 30 gives
        /// 25 - 42/6 = 18 with 42 % 6 = 0 stars.
        /// </summary>
        public static int GetLeague(int selfRating)
        {
            if (LOW_TIER_LEAGUE_COUNT * 4 > selfRating)
            {
                return LEAGUE_COUNT - (selfRating / 4);
            }
            else
            {
                return LEAGUE_COUNT - ((selfRating + LOW_TIER_LEAGUE_COUNT * 2) / LOW_TIER_LEAGUE_COUNT);
            }
        }

        public static int GetStars(int selfRating)
        {
            if (LOW_TIER_LEAGUE_COUNT * 4 > selfRating)
            {
                return selfRating % 4;
            }
            else
            {
                return (selfRating + LOW_TIER_LEAGUE_COUNT * 2) % LOW_TIER_LEAGUE_COUNT;
            }
        }

        /// <summary>
        /// Reverses GetLeague and GetStars; out-of-range input returns 0. For example, league 18
        /// with 0 stars gives 24 + 1*6 + 0 = 30.
        /// </summary>
        public static int GetSelfRating(int league, int stars)
        {
            if (league > LEAGUE_COUNT || league < 0 || stars < 0 || stars > LOW_TIER_LEAGUE_COUNT)
            {
                return 0;
            }
            if (league > LEAGUE_COUNT - LOW_TIER_LEAGUE_COUNT)
            {
                return ((LEAGUE_COUNT - league) * 4) + stars;
            }
            else
            {
                return LOW_TIER_LEAGUE_COUNT * 4 + ((LEAGUE_COUNT - LOW_TIER_LEAGUE_COUNT - league) * LOW_TIER_LEAGUE_COUNT) + stars;
            }
        }
    }
}
