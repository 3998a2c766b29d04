/*
 * Drives Google Play Games sign-in and a cloud save round trip for the player account. Auth
 * configures and activates the platform, and on success swaps its button for Load and Save. Both
 * open the same named saved game, and SavedGameOpened branches on _loading or _saving to either
 * read the bytes or commit PlayerAccount.ToBytes. Read data flows through ProcessCloudData into
 * PlayerAccount.FromBytes and then Filler.Fill.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.UI;
using System;
using System.Text;
using Cards;

public class GPGInit : MonoBehaviour
{
    public Profile MyProfile;
    public CanvasFiller Filler;
    public Text AuthResult;
    
    public Button AuthButton;
    public Button LoadButton;
    public Button SaveButton;

    private bool _authDone = false;
    /// <summary>
    /// Both flags are false when idle. At most one is set, by Load or Save, until its request
    /// finishes or fails.
    /// </summary>
    private bool _loading = false;
    private bool _saving = false;
    private string _saveFileName = "CardGame_TestGPG_Account";


    // Use this for initialization
    void Start()
    {
        AuthButton.onClick.AddListener(Auth);
        LoadButton.onClick.AddListener(Load);
        SaveButton.onClick.AddListener(Save);
    }

    private void Auth()
    {
        // Once sign-in has succeeded, further presses do nothing. After a failed attempt, the
        // platform is initialized and activated again.
        if(!_authDone)
        {
            AuthResult.text = "Auth...";

            var config = new PlayGamesClientConfiguration.Builder()
                // enables saving game progress.
                .EnableSavedGames()
                .Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();

            // On failure, the reason string replaces the status text and the auth button stays
            // visible for another try.
            Social.localUser.Authenticate((bool success, string reason) =>
            {
                if (success)
                {
                    _authDone = true;
                    AuthResult.text = "Welcome " + Social.localUser.userName;
                    AuthButton.gameObject.SetActive(!_authDone);
                    LoadButton.gameObject.SetActive(_authDone);
                    SaveButton.gameObject.SetActive(_authDone);
                }
                else
                {
                    AuthResult.text = reason;
                }
            });
        }
    }

    private void Load()
    {
        if (!_loading && !_saving)
        {
            _loading = true;
            // The cast to PlayGamesPlatform relies on Activate having run in Auth; the Load and
            // Save buttons are only shown after that.
            AuthResult.text = "Loading profile...";
            ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(_saveFileName, // saved game name
                DataSource.ReadCacheOrNetwork,
                ConflictResolutionStrategy.UseLongestPlaytime, // failure resolution strategy
                SavedGameOpened);// to do after open
        }
    }

    private void Save()
    {
        if (!_loading && !_saving)
        {
            _saving = true;
            AuthResult.text = "Saving profile...";
            ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(_saveFileName, // saved game name
                DataSource.ReadCacheOrNetwork,
                ConflictResolutionStrategy.UseLongestPlaytime, // failure resolution strategy
                SavedGameOpened);// to do after open
        }
    }

    private void SavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            if (_loading)
            {
                ((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(data, SavedGameLoaded);
            }
            else if (_saving)
            {
                // Writes the whole serialized account over the saved game, with a description
                // stamped with the current local time.
                var profileData = PlayerAccount.ToBytes();

                SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder().WithUpdatedDescription("Saved Game at " + DateTime.Now);
                SavedGameMetadataUpdate updatedMetadata = builder.Build();

                ((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(data, updatedMetadata, profileData, SavedGameWritten);
            }
        }
        else
        {
            // A failed open makes no follow-up call, so both flags are reset here to allow a new
            // attempt.
            _loading = false;
            _saving = false;
            AuthResult.text += "\nopening data error " + status;
        }
    }

    private void SavedGameLoaded(SavedGameRequestStatus status, byte[] data)
    {
        // The flag is cleared before the status check, so a failed read still unblocks Load and
        // Save.
        _loading = false;
        if (status == SavedGameRequestStatus.Success)
        {
            AuthResult.text += "\ndata loaded";
            ProcessCloudData(data);
        }
        else
        {
            AuthResult.text += "\nreading data error " + status;
        }
    }

    private void SavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata data)
    {
        _saving = false;
        if (status == SavedGameRequestStatus.Success)
        {
            AuthResult.text += "\ndata saved";
        }
        else
        {
            AuthResult.text += "\nsaving data error " + status;
        }
    }

    /// <summary>
    /// Parses a byte-array saved data into the player account.
    /// </summary>
    private void ProcessCloudData(byte[] cloudData)
    {
        // A null buffer stops here without refreshing the canvas. An empty one skips parsing but
        // still calls Fill.
        if (cloudData == null)
        {
            AuthResult.text += "\ndata is null";
            return;
        }
        if (cloudData.Length == 0)
        {
            AuthResult.text += "\nsaved data lenght = 0";
        }
        else
        {
            // The raw bytes are shown as text in the status label before being parsed into the
            // account.
            AuthResult.text += "\n" + Encoding.Default.GetString(cloudData);

            PlayerAccount.FromBytes(cloudData);
        }
        Filler.Fill();
    }

}
