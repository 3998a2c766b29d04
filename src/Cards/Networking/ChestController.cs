/*
 * Drives the chest lifecycle against the server: opening chests of several kinds, starting and
 * shortening timed openings, checking the season chest, buying slots and validating in-app
 * purchase receipts. Each method subscribes to a NetworkManager observable and keeps the
 * subscription in one shared CompositeDisposable. On a 200 response it updates
 * PlayerProfile.Instance.profileData and then asks windows or panels to refresh. The constructor
 * publishes the instance statically. UpdateChests must run before OpenSimpleChest, because that
 * handler uses the stored SimpleChestController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Metagame;
using Cards.UI;
using MadNetworking.Networking;
using SimpleJson;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Cards.Metagame.Chests;
using Lean.Localization;
using Cards.Model;
using Debug = UnityEngine.Debug;

namespace Cards.Networking
{
    public class ChestController
    {
        private CompositeDisposable _compositeDisposable;
        private List<Button> ChestBtns;
        private SimpleChestController _simpleChest;
        private WinnerChestController _winnerChest;
        private List<BattleChestController> _battleChests;
        private List<DonateChestController> _donateChests;
        private SeasonChestController _seasonChestController;
        private Dictionary<int, BattleChestController> _activeBattleChests;
        /// <summary>
        /// Season chest timestamp from the latest GetSeasonChestTime response; it stays 0 until one
        /// arrives.
        /// </summary>
        private double _seasonChestTime;
        private static ChestController _instance;

        public ChestController()
        {
            _instance = this;
            _compositeDisposable = new CompositeDisposable ();
        }

        public static ChestController Instance => _instance; 

        public double SeasonChestTime => _seasonChestTime;

        /// <summary>
        /// Stores the controller for later timer refreshes and refreshes it at once.
        /// </summary>
        public void UpdateChests(SimpleChestController simpleChestController)
        {
            _simpleChest = simpleChestController;
            _simpleChest.UpdateChestsTimer ();
        }

        /// <summary>
        /// Generic opener in which the caller supplies the request observable. A missing chest is
        /// replaced by a new Chest carrying only chestType, so the opening panel always receives a
        /// chest object.
        /// </summary>
        public void OpenChest(IObservable<GameRequestResponse> method, ChestType chestType, Chest chest = null)
        {
            if (chest == null) {
                chest = new Chest ();
                chest.chestType = chestType;
            }
            _compositeDisposable.Add (method.Subscribe (x => {
                if (x.code == 200)
                {
                    var resp = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);
                    ChestContent chestContent = ChestContent.FromJson (resp ["chestContent"].ToString ());
                    // The content window opens only when the content has a card list; the
                    // type-specific updates below run either way.
                    if (chestContent != null && chestContent.cards != null) {
                        WindowsManager.Instance.ShowWindow<OpenChestPanel> (chestContent, chest);    
                    }

                    // For a crystal purchase the server reports whether it was the first one. Only
                    // a true flag sets the profile flag and refreshes the shop.
                    if (chestType == ChestType.SimplyCrystals)
                    {
                        var isFirstCrystalsInAppPurchase = resp.Get<bool>("firstCrystalsPurchase");
						if (isFirstCrystalsInAppPurchase)
						{
							PlayerProfile.Instance.profileData.firstCrystalsPurchaseBought = true;

							WindowsManager.Instance.UpdateWindow<ShopPanel>();
						}
                    }

                    // Opening the winner chest resets the win counter to 0 and stores the server's
                    // reset timestamp before the panel redraws.
                    if (chestType == ChestType.Winner) {
						PlayerProfile.Instance.profileData.winsCount = 0;
                        PlayerProfile.Instance.profileData.winnerChestResetTimestamp = resp.Get<double> ("reset");
                        ChestsPanel.Instance.UpdateWinnerChest ();
                    }
                }
            }));
        }

        public void OpenSimpleChest()
        {
            var chest = new Chest ();
            chest.chestType = ChestType.Simple;
            _compositeDisposable.Add (NetworkManager.Instance.OpenSimpleChest().Subscribe (x => {
                if (x.code == 200) {
                    var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);
                    var receivedChestId = json.Get<int> ("chestId");
                    var startOpeningTime = json.Get<double> ("time");

                    // First throws if no active chest has the returned id, so the timer refresh
                    // and content display below are then skipped.
                    var i = PlayerProfile.Instance.profileData.activeChests
                        .First (ch => ch.chestId == receivedChestId);
                    
                    i.startOpeningTime = startOpeningTime;

                    // Runs before the content check, so the timer refreshes even when the response
                    // has no chestContent.
                    _simpleChest.UpdateChestsTimer ();

                    if (!json.ContainsKey ("chestContent")) 
                    {
                        return;
                    }

                    ChestContent chestContent = ChestContent.FromJson (json ["chestContent"].ToString ());
                    if (chestContent != null) {
                        WindowsManager.Instance.ShowWindow<OpenChestPanel> (chestContent, chest);    
                    }
                }
            }));
        }

        public void OpenBattleChestInstantly(IObservable<GameRequestResponse> method, Chest chest)
        {
            // The id is read at call time, and the removal below uses that value.
            var id = chest.chestId;

            _compositeDisposable.Add (method.Subscribe (x => {
                if (x.code == 200) {
                    var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);

                    ChestContent chestContent = ChestContent.FromJson (json ["chestContent"].ToString ());
                    WindowsManager.Instance.HideWindow<ChestSettingsPanel> ();
                    //removing chest from player profile manually
                    for (int i = 0; i < PlayerProfile.Instance.profileData.activeChests.Length; i++) {
                        UnityEngine.Debug.Log ("You have chest with id: " + PlayerProfile.Instance.profileData.activeChests [i].chestId);
                    }
                    UnityEngine.Debug.Log ("Removing chest with id: " + id);

                    // Rebuilds activeChests without any entry carrying that id. For example, ids
                    // [4, 7, 9] with id 7 leave [4, 9]. The buttons refresh before the content
                    // window opens.
                    var updatedActiveChest = PlayerProfile.Instance.profileData.activeChests.Where (t => t.chestId != id).ToArray ();
                    PlayerProfile.Instance.profileData.activeChests = updatedActiveChest;

                    ChestsPanel.Instance.RefreshOpenChestButtons ();

                    if (chestContent != null) {
                        WindowsManager.Instance.ShowWindow<OpenChestPanel> (chestContent, chest);    
                    }
                }
            }));
        }

        public void StartOpeningBattleChest(int chestId)
        {
            _compositeDisposable.Add (NetworkManager.Instance.StartOpeningBattleChest(chestId).Subscribe (x => {
                if (x.code == 200) {
                    var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);
                    // The server returns the updated chest, which replaces the profile entry with
                    // the same id. If none matches, the profile is unchanged, but the settings
                    // panel still opens with the returned chest.
                    Chest chest = Chest.FromJson (json ["chest"].ToString ());
                    for(int i = 0; i < PlayerProfile.Instance.profileData.activeChests.Length; i++)
                    {
                        if (PlayerProfile.Instance.profileData.activeChests [i].chestId == chest.chestId) {
                            PlayerProfile.Instance.profileData.activeChests [i] = chest;
                            break;
                        }
                    }

                    WindowsManager.Instance.ShowWindow<ChestSettingsPanel>(chest);

                    ChestsPanel.Instance.RefreshOpenChestButtons ();
                }
            }));
        }

        public void DecreaseOpeningTime(Chest chest, Func<bool> callback)
        {
            _compositeDisposable.Add (NetworkManager.Instance.DecreaseOpeningTime(chest.chestId).Subscribe (x => {
                // The body is parsed before the status is checked, so it is parsed for every
                // response code.
                var resp = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);
                if (x.code == 200 && (bool)resp["success"]) {
                    int videoAdsWatchedToday = Int32.Parse(resp ["videoAdsWatchedToday"].ToString ());
                    double videoAdsResetTimestamp = Double.Parse(resp ["videoAdsResetTimestamp"].ToString ());
                    for (int i = 0; i < PlayerProfile.Instance.profileData.activeChests.Length; i++) {
                        if (PlayerProfile.Instance.profileData.activeChests [i].chestId == chest.chestId) {
                            //Decreasing local timer
                            PlayerProfile.Instance.profileData.activeChests [i].startOpeningTime -= BalanceInfo.chestsBalanceData.ChestsConfig.adsTimeDecr;
                            PlayerProfile.Instance.profileData.videoAdsWatchedToday = videoAdsWatchedToday;
                            PlayerProfile.Instance.profileData.videoAdsResetTimestamp = videoAdsResetTimestamp;
                            break;
                        }
                    }
                    // The ad counters are written only when a matching chest is found, but the
                    // callback runs on every successful response. Its bool result is ignored.
                    callback.Invoke();
                }
            }));
        }

        public void GetSeasonChestTime()
        {
            _compositeDisposable.Add (NetworkManager.Instance.GetSeasonChestTime().Subscribe (x => {
                if (x.code == 200) {
                    
                    JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);
                    _seasonChestTime = json.Get<double> ("time");

                    ChestsConfig chestsConfig = BalanceInfo.chestsBalanceData.ChestsConfig;
                    // The season time is shifted forward by offsetSeasonChest and back by
                    // reloadSeasonChest before parsing. For example, 5000 + 100 - 3600 gives 1500.
                    var openedTime = GameHelper.ParseDateTime(_seasonChestTime + chestsConfig.offsetSeasonChest - chestsConfig.reloadSeasonChest);
                    // If the last opened season chest is at or before that moment, the season
                    // chest is opened automatically through OpenChest.
                    if (GameHelper.ParseDateTime (PlayerProfile.Instance.profileData.lastOpenedSeasonChest).CompareTo (openedTime) <= 0) 
                    {
                        OpenChest (NetworkManager.Instance.OpenSeasonChest (), ChestType.Season);
                    }
                }
            }));
        }

        public void BuyChestSlot(Action unlockChest)
        {
            // Checks the crystal balance locally first. When it is too low, an alert shows the
            // localized text, falling back to the English string if no translation exists, and no
            // request is sent.
            if (PlayerProfile.Instance.profileData.crystals < BalanceInfo.chestsBalanceData.ChestsConfig.unlockChestSlot) {
                WindowsManager.Instance.ShowWindow<Alert> (LeanLocalization.GetTranslationText ("Not enough crystals!") ?? "Not enough crystals!");
                return;
            }
            _compositeDisposable.Add (NetworkManager.Instance.BuyChestClost().Subscribe (x => {
                if (x.code == 200) {
                    var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);
                    // The response crystals are passed to AddCrystals as an amount.
                    PlayerProfile.Instance.AddCrystals (json.Get<int> ("crystals"));
                    var chestsSlotsCount = json.Get<int> ("chestsSlotsCount");
                    // The local slot count rises by exactly one, and unlockChest runs, only when
                    // the server reports more slots than are stored. A server count two ahead
                    // still raises the local count by one.
                    if (chestsSlotsCount > PlayerProfile.Instance.profileData.chestsSlotsCount) {
                        PlayerProfile.Instance.profileData.chestsSlotsCount++;
                        unlockChest.Invoke();
                    }
                }
            }));
        }

        public void ValidateIAPReceipt(Product product, Action<string> ifReceiptIsValid, Action ifReceiptIsNotValid)
        {
            // A 200 response calls ifReceiptIsValid with the product id or calls
            // ifReceiptIsNotValid. Any other status calls neither callback.
            _compositeDisposable.Add (NetworkManager.Instance.ValidateIAPReceipt(product.receipt).Subscribe (x => {
                if (x.code == 200) {
                    var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);
                    bool isValid = json.Get<bool>("isValid");
                    if (isValid)
                    {
                        ifReceiptIsValid.Invoke (product.definition.id);
                    }
                    else
                    {
                        ifReceiptIsNotValid.Invoke ();                
                    }
                }
            }));
        }
    }
}
