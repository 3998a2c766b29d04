/*
 * Keeps one persistent component that signs in to Google Play Games and reads or writes the player
 * account as a single cloud save file. Load, Save and CheckSavedAccount each set their flag and
 * call OpenSavedData, which starts sign-in first when needed; the sign-in callback then resumes
 * the pending request. Once the file opens, SavedGameOpened reads it for a load or check, or
 * otherwise commits PlayerAccount bytes, and read outcomes go to
 * GlobalController.GooglePlayGamesCallback. The three flags are the shared state that picks each
 * branch and blocks overlapping requests.
 */
using System;

using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using ApexSerialization;
using Cards;

public class GooglePlayGamesManager : MonoBehaviour
{
    #region PROPERTIES

    // Local Properties
    private static GooglePlayGamesManager _instance;
    
    #endregion
 
 
    #region PRIVATE_PROPERTIES
    
    private bool _authDone;
    private bool _loading, _saving, _checking;

    /// <summary>
    /// Name of the one save slot that every read and write opens.
    /// </summary>
    private string _saveFileName = "HeroesOfMagic_AccountData";

    #endregion 

 
    #region CONSTRUCTORS
    #endregion
 
 
    #region METHODS

    /// <summary>
    /// Instance.
    /// </summary>
    public static GooglePlayGamesManager Instance { get { return _instance; } }

    void Awake()
    { 
        // Only the first instance is kept; a later copy destroys its GameObject and returns before
        // it can replace _instance.
        if ( _instance != null )
        {
            Destroy( gameObject );
            return;
        }

        _instance = this;

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        Auth();
    }

    void Auth()
    {
        if (!_authDone)
        {
            // Saved games are enabled in the configuration before Activate, since OpenSavedData
            // relies on the platform's SavedGame client.
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
                .EnableSavedGames().Build();

            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();

            // Any request made before sign-in finished is carried out here, once authentication
            // reports back; when nobody signs in, a pending read is reported as failed and a
            // pending write is dropped.
            Social.localUser.Authenticate((bool success, string reason) =>
                {
                    // _authDone is set only here; after a failed sign-in it stays false, so the
                    // next OpenSavedData calls Auth again and repeats the setup.
                    _authDone = success;

                    if (success && (_loading || _saving || _checking))
                    {
                        OpenSavedData();
                    }
                    else if (!success && (_loading || _checking))
                    {
                        SavedGameOpened(SavedGameRequestStatus.AuthenticationError, null);
                    }
                    _saving &= success;
                });
        }
    }

    public void CheckSavedAccount()
    {
        // A second check while one is pending is ignored.
        if (!_checking)
        {
            _checking = true;
            OpenSavedData();
        }
    }
       
    public void Load()
    {
        // Load and Save share a guard so a read and a write are never pending together. A check
        // can still overlap a load; a save is refused during a check, as an open then reads.
        if (!_loading &&
            !_saving)
        {
            _loading = true;
            OpenSavedData();
        }
    }
    
    public void Save()
    {
        if (!_loading && !_saving && !_checking)
        {
            _saving = true;
            OpenSavedData();
        }
    }

    void OpenSavedData()
    {
        if (_authDone)
        {
            ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(_saveFileName, DataSource.ReadCacheOrNetwork,
              ConflictResolutionStrategy.UseLongestPlaytime, SavedGameOpened);
        }
        else
        {
            Auth();
        }
    }

    void SavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            // A check reads exactly like a load; which outcome follows is decided in
            // ProcessCloudData from the flags still set.
            if (_loading || _checking)
            {
                ((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(data, SavedGameLoaded);
            }
            else if (_saving)
            {
                // Serializes the account as it is when the file opens, not as it was when Save was
                // called.
                byte[] bytes = PlayerAccount.ToBytes();

                SavedGameMetadataUpdate updatedMetadata = new SavedGameMetadataUpdate.Builder().
                    WithUpdatedDescription("Saved Game at " + DateTime.Now).Build();
       
                ((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(data, updatedMetadata, bytes,
                    SavedGameWritten);
            }
        }
        else
        {
            // Any failure clears all three flags so new requests can start, and reports false.
            _loading = false;
            _saving = false;
            _checking = false;
            GlobalController.Instance.GooglePlayGamesCallback(false);
		}
    }

    void SavedGameLoaded(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            ProcessCloudData(data);
        }
        else
        {
            _loading = false;
            _checking = false;
            GlobalController.Instance.GooglePlayGamesCallback(false);
        }
    }

    void SavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata data)
    {
        // Clears the flag whatever the status; a failed write is not reported to GlobalController.
        _saving = false;
    }

    void ProcessCloudData(byte[] cloudData)
    {
        // _loading and then _checking are cleared before the inner Save call, because Save refuses
        // to start while either is set. An empty file during a check starts a save when client
        // credentials exist and reports true; an empty file during a load reports false; any data
        // overwrites the account and reports true.
        _loading = false;

        if (cloudData == null || cloudData.Length == 0)
        {
            if (_checking)
            {
                _checking = false;
                if (!String.IsNullOrEmpty(PlayerAccount.Instance.gClientId) && !String.IsNullOrEmpty(PlayerAccount.Instance.gClientSecret))
                {
                    Save();
                }
                GlobalController.Instance.GooglePlayGamesCallback(true);
            }
            else
                GlobalController.Instance.GooglePlayGamesCallback(false);
        }
        else
        {
            _checking = false;

            PlayerAccount.FromBytes(cloudData);
            GlobalController.Instance.GooglePlayGamesCallback(true);
        }
    }    
    #endregion
}
