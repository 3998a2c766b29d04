using System;
using BestHTTP;
using Cards.Metagame.Chests;
using MadNetworking.Networking;
using SimpleJson;
using UniRx;

namespace Cards.Networking
{
    /// <summary>
    /// The game's server calls: each method sends its request through NetworkManagerBestHttp's
    /// queue when subscribed and gives the reply; a reply that does not come within the request's
    /// timeout ends the sequence with a TimeoutException.
    /// </summary>
    public class NetworkManager
    {
        private static NetworkManager _instance = null;
        public static NetworkManager Instance
        {
            get { return _instance ?? (_instance = new NetworkManager()); }
        }

        /// <summary>
        /// False while NetworkManagerBestHttp is reconnecting after a timed-out request.
        /// </summary>
        public bool IsConnected { get; private set; }

        private NetworkManager()
        {
            IsConnected = true;
            NetworkManagerBestHttp.OnReconnectCallback += inProgress => IsConnected = !inProgress;
        }

        /// <summary>
        /// A static resource and the debug mail go straight out, without a sequence number or a
        /// signature; every other request waits its turn in NetworkManagerBestHttp's queue.
        /// </summary>
        private IObservable<GameRequestResponse> SendRequest(GameRequestData data)
        {
            return Observable.Create<GameRequestResponse>(observer =>
            {
                var gameRequest = new GameRequest
                {
                    url = data.url,
                    bodyData = data.bodyData,
                    method = data.method == HTTPMethod.POST ? HTTPMethods.Post : HTTPMethods.Get,
                    callback = response =>
                    {
                        DebugLogger.LogWebResponse(response.code, response.response ?? string.Empty);
                        observer.OnNext(response);
                        observer.OnCompleted();
                    }
                };
                DebugLogger.LogWebRequest(data.url, data.bodyData ?? string.Empty);

                if (data.refreshSequence)
                    RefreshRequestSequence();

                if (data.requestStaticResource)
                {
                    var request = gameRequest.CreateRequest();
                    request.Callback = (req, resp) =>
                    {
                        if (resp != null)
                            gameRequest.callback(new GameRequestResponse(resp.DataAsText, resp.StatusCode));
                        else
                            observer.OnError(req.Exception ?? new Exception("Request " + req.State + ": " + req.Uri));
                    };
                    request.Send();
                }
                else
                {
                    NetworkManagerBestHttp.Instance.SendGameRequest(gameRequest);
                }

                return Disposable.Empty;
            }).Timeout(TimeSpan.FromSeconds(data.timeout));
        }

        private IObservable<GameRequestResponse> Get(string url, float timeout = GeneralGonfig.REQUESTS_TIMEOUT)
        {
            return SendRequest(new GameRequestData(url, null, HTTPMethod.GET, timeout: timeout));
        }

        private IObservable<GameRequestResponse> Post(string url, JsonObject body = null, float timeout = GeneralGonfig.REQUESTS_TIMEOUT)
        {
            return SendRequest(new GameRequestData(url, (body ?? new JsonObject()).ToString(), HTTPMethod.POST, timeout: timeout));
        }

        public void RefreshRequestSequence()
        {
            NetworkManagerBestHttp.Instance.requestSeq = 0;
        }

        /// <summary>
        /// Drops whatever is queued or in flight and runs the start-up chain again with a new
        /// session; resetAccount also forgets the stored account.
        /// </summary>
        public void RestartGame(bool resetAccount = false)
        {
            NetworkManagerBestHttp.Instance.Reset();
            GlobalController.Instance.StartConnectionFromTheBeginning(true, resetAccount);
        }

        public void SendDebugMailMessage(ShortLog shortLog)
        {
            SendRequest(new GameRequestData(ApiPaths.ApiPathSendLogs, shortLog.ToString(), HTTPMethod.POST, true))
                .Subscribe(_ => { }, _ => { });
        }

        #region Start-up and profile
        public IObservable<GameRequestResponse> RequestStaticBalance()
        {
            return SendRequest(new GameRequestData(ApiPaths.ApiPathGetStaticBalance, null, HTTPMethod.GET, true));
        }

        public IObservable<GameRequestResponse> RequestPlayerAccount()
        {
            var url = ApiPaths.ApiPathGetAccount(PlayerAccount.Instance.gClientId, PlayerAccount.Instance.gClientSecret);
            return SendRequest(new GameRequestData(url, null, HTTPMethod.GET, refreshSequence: true));
        }

        public IObservable<GameRequestResponse> RequestPlayerProfile() { return Get(ApiPaths.ApiPathGetProfile); }
        public IObservable<GameRequestResponse> RequestPlayerProfileCustom() { return Get(ApiPaths.ApiPathGetProfileCustom); }
        public IObservable<GameRequestResponse> CreatePlayerProfile() { return Post(ApiPaths.ApiPathCreateProfile); }
        public IObservable<GameRequestResponse> GetRating() { return Get(ApiPaths.ApiPathGetRating); }
        public IObservable<GameRequestResponse> SetZeroRating() { return Post(ApiPaths.ApiPathSetZeroRating); }
        public IObservable<GameRequestResponse> RequestBalance() { return Get(ApiPaths.ApiPathGetBalance); }
        public IObservable<GameRequestResponse> GetServerTime() { return Get(ApiPaths.ApiPathGetServerTime); }

        public IObservable<GameRequestResponse> SaveTutorialStep(int step)
        {
            return Post(ApiPaths.ApiPathSaveTutorialStep, new JsonObject { { "step", step } });
        }

        public IObservable<GameRequestResponse> SetNewName(string name)
        {
            return Post(ApiPaths.ApiPathSetNewName, new JsonObject { { "name", name } });
        }

        public IObservable<GameRequestResponse> DisableBeginnerOffer() { return Post(ApiPaths.ApiPathDisableBeginnerOffer); }

        public IObservable<GameRequestResponse> DisableRateTheGameFrame(bool rated)
        {
            return Post(ApiPaths.ApiPathDisableRateTheGameFrame, new JsonObject { { "rated", rated } });
        }

        public IObservable<GameRequestResponse> ValidateIAPReceipt(string receipt)
        {
            return Post(ApiPaths.ApiPathValidateIAPReceipt, new JsonObject { { "receipt", receipt } });
        }
        #endregion

        #region Heroes and cards
        public IObservable<GameRequestResponse> ChangeHero(int heroNum)
        {
            return Post(ApiPaths.ApiPathChangeHero, new JsonObject { { "heroNum", heroNum } });
        }

        public IObservable<GameRequestResponse> MoveCardToDeck(int cardId)
        {
            return Post(ApiPaths.ApiPathMoveCardToDeck, new JsonObject { { "cardId", cardId } });
        }

        public IObservable<GameRequestResponse> MoveCardFromDeck(int cardId)
        {
            return Post(ApiPaths.ApiPathMoveCardFromDeck, new JsonObject { { "cardId", cardId } });
        }

        public IObservable<GameRequestResponse> UpgradeCard(int cardId)
        {
            return Post(ApiPaths.ApiPathUpgradeCard, new JsonObject { { "cardId", cardId } });
        }

        public IObservable<GameRequestResponse> TryUpgradeHeros() { return Post(ApiPaths.ApiPathTryUpgradeHeros); }
        #endregion

        #region Chests
        public IObservable<GameRequestResponse> StartOpeningBattleChest(int chestId)
        {
            return Post(ApiPaths.ApiPathStartOpeningBattleChest, new JsonObject { { "chestId", chestId } });
        }

        public IObservable<GameRequestResponse> DecreaseOpeningTime(int chestId)
        {
            return Post(ApiPaths.ApiPathDecreaseOpeningTime, new JsonObject { { "chestId", chestId } });
        }

        public IObservable<GameRequestResponse> OpenBattleChestInstantly(int chestId, bool force)
        {
            return Post(ApiPaths.ApiPathOpenBattleChestInstantly, new JsonObject { { "chestId", chestId }, { "force", force } });
        }

        public IObservable<GameRequestResponse> OpenWinnerChest() { return Post(ApiPaths.ApiPathOpenWinnerChest); }

        public IObservable<GameRequestResponse> OpenDonateChest(ChestType chestType, int chestId)
        {
            return Post(ApiPaths.ApiPathOpenDonateChest, new JsonObject { { "chestType", chestType.ToString() }, { "chestId", chestId } });
        }

        public IObservable<GameRequestResponse> OpenSeasonChest() { return Post(ApiPaths.ApiPathOpenSeasonChest); }
        public IObservable<GameRequestResponse> OpenSimpleChest() { return Post(ApiPaths.ApiPathOpenSimpleChest); }
        public IObservable<GameRequestResponse> GetSeasonChestTime() { return Get(ApiPaths.ApiPathGetSeasonChestTime); }
        public IObservable<GameRequestResponse> GetCampaignChest() { return Post(ApiPaths.ApiPathGetCampaignChest); }
        public IObservable<GameRequestResponse> BuyChestClost() { return Post(ApiPaths.ApiPathBuyChestSlot); }
        #endregion

        #region Battle
        public IObservable<GameRequestResponse> GetOpponentTest(bool ladderFight, bool campaignBattle, int campaignId, int chapterId, int botId)
        {
            var body = new JsonObject
            {
                { "ladderFight", ladderFight }, { "campaignBattle", campaignBattle },
                { "campaignId", campaignId }, { "chapterId", chapterId }
            };
            return Post(ApiPaths.ApiPathGetTestOpponent(botId), body, GeneralGonfig.LONG_REQUESTS_TIMEOUT);
        }

        public IObservable<GameRequestResponse> SendPlayerCommandTest(string commandJson)
        {
            return SendRequest(new GameRequestData(ApiPaths.ApiPathSendTestCommand, commandJson, HTTPMethod.POST, timeout: GeneralGonfig.LONG_REQUESTS_TIMEOUT));
        }

        public IObservable<GameRequestResponse> RequestGameModelVerificationTest(string gameModelJson)
        {
            return SendRequest(new GameRequestData(ApiPaths.ApiPathRequestModelVerification, gameModelJson, HTTPMethod.POST, timeout: GeneralGonfig.LONG_REQUESTS_TIMEOUT));
        }

        public IObservable<GameRequestResponse> LeaveGameRequestTest()
        {
            return Post(ApiPaths.ApiPathTestSurrender, new JsonObject { { "autoWin", false } });
        }

        public IObservable<GameRequestResponse> AutoWinRequestTest()
        {
            return Post(ApiPaths.ApiPathTestSurrender, new JsonObject { { "autoWin", true } });
        }
        #endregion

        #region Cheats
        public IObservable<GameRequestResponse> GenerateBattleChest(ChestType chestType)
        {
            return Post(ApiPaths.ApiPathGenerateBattleChest, new JsonObject { { "chestType", chestType.ToString() } });
        }

        public IObservable<GameRequestResponse> WinBattles() { return Post(ApiPaths.ApiPathWinBattles); }
        public IObservable<GameRequestResponse> AddGemsAndGold() { return Post(ApiPaths.ApiPathAddGemsAndGold); }
        #endregion
    }
}
