/*
 * Editor-created asset holding a matchmaking bot's mmr, rating, battle count and profile data.
 */
using Cards.Metagame;
using UnityEngine;

namespace Cards.Metagame
{
    [CreateAssetMenu(fileName = "MatchmakingBot", menuName = "CardsGameMeta/MatchmakingBot")]
    public class MatchmakingBot : ScriptableObject
    {
        public int mmr;
        public PublicProfileData publicProfileData;
        public int rating;
        public int battles;
        public ProfileData profileData;
        public int ver;
    }
}
