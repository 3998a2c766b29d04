// Stand-in for Google Play Games (GooglePlayGames, .BasicApi, .BasicApi.SavedGame), sign-in and saved games: nobody is
// ever signed in; authentication answers false and every saved-game request answers AuthenticationError.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform _instance;

        /// <summary>
        /// Only stored in this stub; in Google Play Games, setting it turns on the plugin's debug
        /// logging.
        /// </summary>
        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get { return _instance ?? (_instance = new PlayGamesPlatform(PlayGamesClientConfiguration.DefaultConfiguration)); } }

        readonly PlayGamesUser _user = new PlayGamesUser();
        readonly SignedOutSavedGameClient _savedGame = new SignedOutSavedGameClient();

        PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            Configuration = configuration;
        }

        public PlayGamesClientConfiguration Configuration { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            _instance = new PlayGamesPlatform(configuration);
        }

        /// <summary>Makes this platform Social.Active.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return _user; } }

        public ISavedGameClient SavedGame { get { return _savedGame; } }

        public bool IsAuthenticated() { return false; }

        /// <summary>
        /// Empty in this stub; in Google Play Games, SignOut signs the current player out.
        /// </summary>
        public void SignOut() { }

        sealed class PlayGamesUser : ILocalUser
        {
            /// <summary>
            /// These are fixed empty or offline values in this stub, where the real local user
            /// reports the signed-in player's name, id and state.
            /// </summary>
            public string userName { get { return string.Empty; } }
            public string id { get { return string.Empty; } }
            public bool isFriend { get { return false; } }
            public UserState state { get { return UserState.Offline; } }
            public bool authenticated { get { return false; } }
            public bool underage { get { return false; } }
            public void Authenticate(Action<bool> callback) { Authenticate((ok, reason) => callback(ok)); }
            public void Authenticate(Action<bool, string> callback)
            {
                // Posts the failure for the next frame and skips the sign-in flow that Google Play
                // Games would start.
                EngineLoop.Post(() => callback(false, "Not signed in"));
            }
        }

        sealed class SignedOutSavedGameClient : ISavedGameClient
        {
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                EngineLoop.Post(() => callback(SavedGameRequestStatus.AuthenticationError, null));
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                EngineLoop.Post(() => completedCallback(SavedGameRequestStatus.AuthenticationError, null));
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                EngineLoop.Post(() => callback(SavedGameRequestStatus.AuthenticationError, null));
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork,
        ReadNetworkOnly,
    }

    public struct PlayGamesClientConfiguration
    {
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

        public bool EnableSavedGames { get; private set; }

        public class Builder
        {
            bool _enableSavedGames;

            public Builder EnableSavedGames()
            {
                _enableSavedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { EnableSavedGames = _enableSavedGames };
            }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime,
        UseOriginal,
        UseUnmerged,
        UseManual,
        UseLastKnownGood,
        UseMostRecentlySaved,
    }

    public enum SavedGameRequestStatus
    {
        Success = 1,
        TimeoutError = -1,
        InternalError = -2,
        AuthenticationError = -3,
        BadInputError = -4,
    }

    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
        string Description { get; }
        TimeSpan TotalTimePlayed { get; }
        DateTime LastModifiedTimestamp { get; }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    public struct SavedGameMetadataUpdate
    {
        public string UpdatedDescription { get; private set; }

        public class Builder
        {
            string _description;

            public Builder WithUpdatedDescription(string description)
            {
                _description = description;
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate { UpdatedDescription = _description };
            }
        }
    }
}
