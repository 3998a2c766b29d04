/*
 * Runs the startup sign-in chain and then opens the main menu. Start installs the serialized
 * balance data and calls StartConnectionFromTheBeginning, which either goes through
 * GooglePlayGamesManager or goes straight to ReceivePlayerAccount. From there each network
 * callback starts the next step: account, then profile fetch or creation, then rating (set to zero
 * when negative), then balance, then tutorial checks and menu filling. Every request error sends a
 * debug mail and restarts the game unless its message holds the timeout text, in which case the
 * chain just stops. All request subscriptions go into the one CompositeDisposable made in Start.
 */
using Cards.Metagame;
using Cards.Model;
using Cards.Networking;
using Cards.UI;
using SimpleJson;
using UniRx;
using UnityEngine;

namespace Cards
{
    public class GlobalController : MonoBehaviour
    {
        [SerializeField] private SplashScreenController splashScreenController;
        [SerializeField] private MainMenuCanvasFiller _mainMenuCanvasFiller;
        /// <summary>
        /// Set in Awake without checking for an existing instance, so Instance is null before the
        /// first Awake and the last object to wake replaces it.
        /// </summary>
        private static GlobalController _instance = null;

        public static GlobalController Instance => _instance;

        [SerializeField] private BasicBalanceData basicBalanceData;

        /// <summary>
        /// Created in Start, so any step that sends a request needs Start to have run first.
        /// </summary>
        private CompositeDisposable _compositeDisposable;
        /// <summary>
        /// Whether stored credentials exist; after the account reply it chooses between fetching
        /// the existing profile and saving to Google Play then creating one.
        /// </summary>
        private bool _hasAccount;

        /// <summary>
        /// Set to true only at the end of CheckTutorialConditionsAndProceed, and nothing here sets
        /// it back to false.
        /// </summary>
        public bool loadingFinished;

        private void Awake()
        {
            _instance = this;
        }
        
        private void Start()
        {
            Screen.fullScreen = true;
            // Balance data is converted and stored in BalanceInfo before the chain starts; with no
            // asset assigned, BalanceInfo.basicBalanceData is left untouched.
            if (basicBalanceData != null)
            {
                basicBalanceData.ConvertScriptables(true);
                BalanceInfo.basicBalanceData = basicBalanceData;
            }
            // Must exist before the next call, because ReceivePlayerAccount can add a subscription
            // right away.
            _compositeDisposable = new CompositeDisposable();
            StartConnectionFromTheBeginning();
        }

        /// <summary>
        /// Entry point for the first start and for restarts. resetAccount clears the credentials,
        /// so _hasAccount becomes false and Google Play is skipped for a direct
        /// ReceivePlayerAccount. resetSession clears unicorn so ReceivePlayerAccount requests a new
        /// account instead of taking its finished-loading branch. With resetAccount false, saved
        /// credentials lead to CheckSavedAccount and missing ones to Load, and
        /// GooglePlayGamesCallback is the public method here that resumes the chain.
        /// </summary>
        public void StartConnectionFromTheBeginning(bool resetSession = false, bool resetAccount = false)
        {
            if (resetAccount)
            {
                PlayerAccount.Instance.gClientId = string.Empty;
                PlayerAccount.Instance.gClientSecret = string.Empty;
            }

            // Computed after the optional reset, so a reset account always gives false here.
            _hasAccount = !string.IsNullOrEmpty(PlayerAccount.Instance.gClientId) &&
                          !string.IsNullOrEmpty(PlayerAccount.Instance.gClientSecret);
            
            if (resetSession)
            {
                PlayerAccount.Instance.unicorn = string.Empty;
                NetworkManager.Instance.RefreshRequestSequence();
            }

            if (!resetAccount)
            {
                if (_hasAccount)
                {
                    GooglePlayGamesManager.Instance.CheckSavedAccount();
                }
                else
                {
                    GooglePlayGamesManager.Instance.Load();
                }
            }
            else
            {
                ReceivePlayerAccount();
            }
        }

        /// <summary>
        /// A success with both credentials present sets _hasAccount, but a failure never clears it.
        /// ReceivePlayerAccount runs in either case.
        /// </summary>
        public void GooglePlayGamesCallback(bool success)
        {
            if (success && !string.IsNullOrEmpty(PlayerAccount.Instance.gClientId) &&
                !string.IsNullOrEmpty(PlayerAccount.Instance.gClientSecret))
            {
                _hasAccount = true;
            }

            ReceivePlayerAccount();
        }
        
        /// <summary>
        /// Parses the balance bundled as the Resources asset Configs/Balance instead of requesting
        /// it.
        /// </summary>
        private void LoadBalanceOffline()
        {
            TextAsset balanceData = Resources.Load<TextAsset>("Configs/Balance");
            BalanceInfo.FromJson(balanceData.text);
        }
        
        /// <summary>
        /// When the static balance parses, progress goes to 30 and the chain moves on to
        /// ReceivePlayerAccount.
        /// </summary>
        private void LoadBalanceStatic()
        {
            _compositeDisposable.Add(NetworkManager.Instance.RequestStaticBalance().Subscribe(x =>
            {
                if (x.code == 200)
                {
                    if (BalanceInfo.FromJson(x.response))
                    {
                        splashScreenController.ChangeProgress(30);
                        ReceivePlayerAccount();
                    }
                    else
                    {
                        Debug.Log("Can't load balance :(");
                        NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot LoadBalanceStatic: cannot decerialize"));
                        NetworkManager.Instance.RestartGame();
                    }
                }
                else
                {
                    NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot LoadBalanceStatic: not 200"));
                    NetworkManager.Instance.RestartGame();
                }
            }, e =>
            {
                NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot LoadBalanceStatic: " + e.Message));
                Debug.Log(e);
                
                // A timed-out request only sends the mail and logs without restarting, so the
                // chain halts at this step; every step below uses the same rule.
                if (!e.Message.Contains("The operation has timed-out"))
                {
                    NetworkManager.Instance.RestartGame();
                }
            }));
        }
        
        /// <summary>
        /// Branches on unicorn. If it is empty, there is no session yet and the account is
        /// requested. Otherwise no request is made and loading finishes at once: splash closed, UI
        /// generated, chests and upgrades checked, tutorial checked.
        /// </summary>
        private void ReceivePlayerAccount()
        {
            DebugLogger.Log("Receiving player account from GlobalController", 2);
            if (string.IsNullOrEmpty(PlayerAccount.Instance.unicorn))
            {
                _compositeDisposable.Add(NetworkManager.Instance.RequestPlayerAccount().Subscribe(x =>
                {
                    if (x.code == 200)
                    {
                        // The profile step runs only while PlayerProfile.humanId is negative; with
                        // a non-negative humanId the chain ends after the server time request.
                        if (PlayerAccount.FromJson(x.response))
                        {
                            splashScreenController.ChangeProgress(40);
                            ServerTime.Instance.GetServerTime();
                            if (PlayerProfile.Instance.humanId < 0)
                            {
                                if (_hasAccount)
                                {
                                    ReceivePlayerProfile();
                                }
                                else
                                {
                                    GooglePlayGamesManager.Instance.Save();
                                    CreatePlayerProfile();
                                }
                                
                            }
                        }
                        else
                        {
                            NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot ReceivePlayerAccount: cannot decerialize"));
                            NetworkManager.Instance.RestartGame();
                        }
                    } 
                    else if (x.response.Contains("Invalid gClientId and/or gClientSecret"))
                    {
                        NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot ReceivePlayerAccount: not 200 (Invalid gClientId and/or gClientSecret)"));
                        NetworkManager.Instance.RestartGame(true);
                    }
                    else
                    {
                        NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot ReceivePlayerAccount: not 200"));
                        NetworkManager.Instance.RestartGame();
                    }
                }, e =>
                {
                    NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot ReceivePlayerAccount: " + e.Message));
                    Debug.Log(e);
                    if (!e.Message.Contains("The operation has timed-out"))
                    {
                        NetworkManager.Instance.RestartGame();
                    }
                }));
                
            }
            else
            {
                splashScreenController.FinishLoading();
                UIManager.Instance.GenerateUIElementsOnStart();
                _mainMenuCanvasFiller.CheckAvailableChests();
                _mainMenuCanvasFiller.CheckUpgradeCards();
                if (!TutorialLogic.CheckCondition(NodeType.Dialog))
                {
                    TutorialLogic.CheckCondition(NodeType.Click);
                }
            }
        }

        /// <summary>
        /// The default route is tried first. A reply containing disallowDirectProfileExposure
        /// repeats the call with fromCustomRoute set.
        /// </summary>
        private void ReceivePlayerProfile(bool fromCustomRoute = false)
        {
            
            var playerProfile = fromCustomRoute ? NetworkManager.Instance.RequestPlayerProfileCustom() : NetworkManager.Instance.RequestPlayerProfile();
            
            _compositeDisposable.Add(playerProfile.Subscribe(x =>
            {
                if (x.code == 200)
                {
                    if (x.response.Contains("disallowDirectProfileExposure"))
                    {
                        splashScreenController.ChangeProgress(50);
                        ReceivePlayerProfile(true);
                        return;
                    }
                    if (PlayerProfile.FromJson(x.response))
                    {
                        // The null-profile test is a plain text match on "profileData":null, so it
                        // depends on that exact spacing in the body. An empty profile is created;
                        // a filled one goes on to the rating.
                        if (!x.response.Contains("\"profileData\":null"))
                        {
                            splashScreenController.ChangeProgress(60);
                            GetRating();
                        }
                        else
                        {
                            CreatePlayerProfile();
                        }
                    }
                    else
                    {
                        NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot ReceivePlayerProfile: cannot decerialize"));
                        NetworkManager.Instance.RestartGame();
                    }
                } else if (x.code == 400 && x.response.Contains("You do not have a profile"))
                {
                    _hasAccount = false;
                    PlayerAccount.Instance.unicorn = string.Empty;

                    ReceivePlayerAccount();
                }
                else
                {
                    NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot ReceivePlayerProfile: not 200"));
                    NetworkManager.Instance.RestartGame();
                }
            }, e =>
            {
                NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot ReceivePlayerProfile: " + e.Message));
                Debug.Log(e);
                if (!e.Message.Contains("The operation has timed-out"))
                {
                    NetworkManager.Instance.RestartGame();
                }
            }));
        }

        /// <summary>
        /// Serves both new accounts and profiles that came back empty. A parsed reply reaches
        /// GetRating at progress 60, the same point a fetched profile reaches.
        /// </summary>
        private void CreatePlayerProfile()
        {
            _compositeDisposable.Add(NetworkManager.Instance.CreatePlayerProfile().Subscribe(x =>
            {
                if (x.code == 200)
                {
                    if (PlayerProfile.FromJson(x.response))
                    {
                        splashScreenController.ChangeProgress(60);
                        GetRating();
                    }
                    else
                    {
                        NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot CreatePlayerProfile: cannot decerialize"));
                        NetworkManager.Instance.RestartGame();
                    }
                } else
                {
                    NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot CreatePlayerProfile: not 200"));
                    NetworkManager.Instance.RestartGame();
                }
            }, e =>
            {
                NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot CreatePlayerProfile: " + e.Message));
                Debug.Log(e);
                if (!e.Message.Contains("The operation has timed-out"))
                {
                    NetworkManager.Instance.RestartGame();
                }
            }));
        }

        /// <summary>
        /// A negative rating is reset first. For example, -1 shows 65, then 70 after SetZeroRating,
        /// while 0 or more goes straight to 70 and LoadBalance.
        /// </summary>
        private void GetRating()
        {
            _compositeDisposable.Add(NetworkManager.Instance.GetRating().Subscribe(x =>
            {
                if (x.code == 200)
                {
                    
                    JsonObject deserializedResult = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(x.response);
                    int rating = deserializedResult.Get<int>("rating");
                    
                    if (rating < 0)
                    {
                        splashScreenController.ChangeProgress(65);
                        SetZeroRating();
                    }
                    else
                    {
                        splashScreenController.ChangeProgress(70);
                        LoadBalance();   
                    }
                }
                else
                {
                    NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot GetRating: not 200"));
                    NetworkManager.Instance.RestartGame();
                }
            }, e =>
            {
                NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot GetRating: " + e.Message));
                if (!e.Message.Contains("The operation has timed-out"))
                {
                    NetworkManager.Instance.RestartGame();
                }
            }));
        }
        
        /// <summary>
        /// Only the status code is checked; the reply body is not parsed before LoadBalance.
        /// </summary>
        private void SetZeroRating()
        {
            _compositeDisposable.Add(NetworkManager.Instance.SetZeroRating().Subscribe(x =>
            {
                if (x.code == 200)
                {
                    splashScreenController.ChangeProgress(70);
                    LoadBalance();   
                }
                else
                {
                    NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot SetZeroRating: not 200"));
                    NetworkManager.Instance.RestartGame();
                }
            }, e =>
            {
                NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot SetZeroRating: " + e.Message));
                if (!e.Message.Contains("The operation has timed-out"))
                {
                    NetworkManager.Instance.RestartGame();
                }
            }));
        }

        /// <summary>
        /// With an empty unicorn no request is sent, so the chain ends here.
        /// </summary>
        private void LoadBalance()
        {
            if (!string.IsNullOrEmpty(PlayerAccount.Instance.unicorn))
            {
                _compositeDisposable.Add(NetworkManager.Instance.RequestBalance().Subscribe(x =>
                {
                    if (x.code == 200)
                    {
                        if (BalanceInfo.FromJson(x.response))
                        {
                            CheckTutorialConditionsAndProceed();
                        }
                        else
                        {
                            // On a parse failure the splash is closed and the profile reset to
                            // defaults before the restart.
                            splashScreenController.FinishLoading();
                            PlayerProfile.SetDefault();
                            Debug.Log("Can't load balance :(");
                            NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot LoadBalance: cannot decerialize"));
                            NetworkManager.Instance.RestartGame();
                        }
                    }
                    else
                    {
                        NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot LoadBalance: not 200"));
                        NetworkManager.Instance.RestartGame();
                    }
                }, e =>
                {
                    NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Cannot LoadBalance: " + e.Message));
                    Debug.Log("Can't load balance :(");
                    Debug.Log(e);
                    
                    if (!e.Message.Contains("The operation has timed-out"))
                    {
                        NetworkManager.Instance.RestartGame();
                    }
                }));
            }
        }
        
        /// <summary>
        /// UI elements are built before the tutorial checks. Battle is checked first, then Dialog,
        /// then Click, each only when the one before returned false. loadingFinished is set before
        /// the main menu is filled.
        /// </summary>
        private void CheckTutorialConditionsAndProceed()
        {
            splashScreenController.ChangeProgress(80);
            Debug.Log("Balance loaded correctly");
            UIManager.Instance.GenerateUIElementsOnStart();
                
            if (!TutorialLogic.CheckCondition(NodeType.Battle))
            {
                if (!TutorialLogic.CheckCondition(NodeType.Dialog))
                {
                    TutorialLogic.CheckCondition(NodeType.Click);
                }
            }

            splashScreenController.ChangeProgress(100);
            loadingFinished = true;
            _mainMenuCanvasFiller.Fill();
            _mainMenuCanvasFiller.CheckAvailableChests();
            _mainMenuCanvasFiller.CheckUpgradeCards();
        }

        public void StartBattle()
        {
            ScreenFader.Instance.LoadScene("Battle");
        }
    }

}
