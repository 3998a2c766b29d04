/*
 * Builds every server URL the client calls by joining a scheme and host chosen from GeneralGonfig,
 * the fixed API prefix and an endpoint name. The private string fields hold endpoint names, and
 * the public properties and methods compose them on each access, so a change to
 * GeneralGonfig.CurrentServer or UseHttp affects the very next URL. Profile-action, chest, test
 * and cheat endpoints go through the profileAct. custom-code prefix. Login, utility, PvP, PvE and
 * the plain session endpoints are appended to the API prefix directly. A few endpoints take query
 * values through string.Format placeholders.
 */
namespace Cards.Networking
{
    public static class ApiPaths
    {
        /// <summary>
        /// Slashes on both sides let it sit between a bare host and an endpoint name with no extra
        /// separator, so host plus this plus utils.ping gives host/api/v0/utils.ping.
        /// </summary>
        static string _baseApiPath = "/api/v0/";

        //Static Server Data Call
        static string _balancePath = "getBalance";
        /// <summary>
        /// Starts with a slash because it is appended straight to a host, without the API prefix.
        /// </summary>
        static string _staticBalancePath = "/Balance.json";

        //Login Server Calls
        static string _getAccountPath = "accounts.getAccount?gclientid={0}&gclientsecret={1}";
        /// <summary>
        /// Profile endpoints carry their own profile. namespace and go directly after the API
        /// prefix rather than through the profileAct. prefix.
        /// </summary>
        static string _createProfilePath = "profile.createProfile";
        static string _getProfilePath = "profile.getProfile";
        static string _getPublicProfilePath = "profile.getPublicProfile?hid={0}";

        static string _getServerTime = "utils.getServerTime";
        static string _pingPath = "utils.ping";

        //Profile API Server Calls
        static string _customCodePath = "profileAct.";
        /// <summary>
        /// {0} receives the bot count from ApiPathAddBot.
        /// </summary>
        static string _addBotPath = "profile.addBotProfile?howmuch={0}";
        static string _deactivateAllBots = "profile.deactivateAllBots";
        /// <summary>
        /// Although listed among the profile calls, this name is joined through the profileAct.
        /// prefix by ApiPathDisableBeginnerOffer.
        /// </summary>
        static string _disableBeginnerOffer = "disableBeginnerOffer";
        /// <summary>
        /// {0} is the platform; ApiPathValidatePurchase always fills it with android.
        /// </summary>
        static string _validatePurchase = "utils.purchaseValidation?platform={0}";
        static string _sendLogs = "YOUR_LOG_EVENT_KEY" + "/utils.logEvent";

        //Chest Server Calls
        static string _startOpeningBattleChestPath = "startOpeningBattleChest";
        /// <summary>
        /// These chest names are joined through the profileAct. prefix, giving for example
        /// profileAct.openBattleChest.
        /// </summary>
        static string _decreaseOpeningTimePath = "decreaseOpeningTime";
        static string _openBattleChestPath = "openBattleChest";
        static string _openBattleChestInstantlyPath = "openBattleChestInstantly";
        static string _openWinnerChestPath = "openWinnerChest";
        static string _openDonateChestPath = "openDonateChest";
        /// <summary>
        /// The gold and crystals variants share the openDonateChest name with the donate chest, so
        /// all three properties yield the same URL.
        /// </summary>
        static string _openSimplyGoldChestPath = "openDonateChest";
        static string _openSimplyCrystalsChestPath = "openDonateChest";
        static string _openSeasonChestPath = "openSeasonChest";
        static string _openSimpleChestPath = "openSimpleChest";

        //Profile Custom Code
        static string _readProfileCustomPath = "doReadProfile";
        /// <summary>
        /// Like the chest names, these are all appended after the profileAct. prefix.
        /// </summary>
        static string _clearAllChests = "clearAllChests";
        static string _getSeasonChestTime = "getSeasonChestTime";
        static string _createNewProfileData = "createNewProfileData";
        static string _changeHero = "changeHero";
        static string _moveCardFromDeck = "moveCardFromDeck";
        static string _moveCardToDeck = "moveCardToDeck";
        static string _upgradeCard = "upgradeCard";
        static string _buyChestSlot = "buyChestSlot";
        static string _tryUpgradeHeros = "tryUpgradeHeros";
        static string _saveTutorialStep = "saveTutorialStep";
        static string _setZeroRating = "setZeroRating";
        static string _getRating = "getRating";
        static string _getCampaignChest = "getLastCampaignChest";
        static string _setNewName = "setNewName";
        static string _validateIAPReceipt = "validateIAPReceipt";
        static string _disableRateTheGameFrame = "disableRateTheGameFrame";

        //PVP Custom Code
        static string _searchForOpponent = "pvp.searchForOpponent";
        /// <summary>
        /// PvP names already include the pvp. namespace and are appended to the API prefix without
        /// profileAct.
        /// </summary>
        static string _searchForBotOpponent = "pvp.searchForBotOpponent";
        static string _acceptMatch = "pvp.acceptMatch";
        static string _waitForOpponentToAcceptMatch = "pvp.waitForOpponentToAccept";
        static string _declineMatch = "pvp.declineMatch";
        static string _stopSearchingForOpponent = "pvp.stopSearchingForOpponent";
        static string _checkBattle = "pvp.checkBattleNoSearch";

        //PVE Custom Code
        static string _startPvE = "pve.beginSimple";
        /// <summary>
        /// PvE names likewise carry their pve. namespace and skip the profileAct. prefix.
        /// </summary>
        static string _actPvE = "pve.actSimple";

        //SSE Testing Custom codes
        static string _releaseBooking = "releaseBooking";
        /// <summary>
        /// releaseBooking, setPayload, setReady and surrender are joined to the API prefix
        /// directly. The test opponent, test command, model verification and test surrender names
        /// go through profileAct.
        /// </summary>
        static string _setPayload = "setPayload";
        static string _ready = "setReady";
        static string _surrender = "surrender";
        /// <summary>
        /// {0} is filled with the opponent id by ApiPathGetTestOpponent.
        /// </summary>
        static string _getTestOpponent = "getTestOpponent&opponentId={0}";
        static string _sendTestCommand = "sendTestCommand";
        static string _requestModelVerification = "requestModelVerificationTest";
        static string _surrenderTest = "surrenderTest";

        //Cheats
        static string _generateBattleChest = "cheatCode_generateBattleChest";
        /// <summary>
        /// Cheat names are joined through the profileAct. prefix like the other custom-code calls.
        /// </summary>
        static string _winBattles = "cheatCode_winBattles";
        static string _getAllCards = "cheatCode_getAllCards";
        static string _levelupAllCards = "cheatCode_levelUpAllCards";
        static string _loseAllCards = "cheatCode_loseAllCards";
        static string _setRating = "cheatCode_setRating";
        static string _resetProfile = "cheatCode_resetProfile";
        static string _addGemsAndGold = "cheatCode_addGemsAndGold";


        /// <summary>
        /// Recomputed on every access from GeneralGonfig; yields the scheme plus host with no
        /// trailing slash, which _baseApiPath then supplies.
        /// </summary>
        static string BasePath
        {
            get
            {
                // HTTPS is the default; UseHttp switches the scheme to plain HTTP for every
                // server.
                string basePath = "https://";

                if (GeneralGonfig.UseHttp)
                {
                    basePath = "http://";
                }

                string url = string.Empty;

                // Local targets a loopback host on a fixed port; each other branch picks a remote
                // host, and the Proxy variants use hosts separate from their plain counterparts.
                if (GeneralGonfig.CurrentServer == Servers.Local)
                {
                    url = "127.0.0.1:8000";
                }
                else if (GeneralGonfig.CurrentServer == Servers.Dev)
                {
                    url = "card-game-dev2.game-server.example";
                }
                else if (GeneralGonfig.CurrentServer == Servers.QA)
                {
                    url = "card-game-qa.game-server.example";
                }
                else if (GeneralGonfig.CurrentServer == Servers.ProxyQA)
                {
                    url = "card-game-qa-ru.game-server.example";
                }
                else if (GeneralGonfig.CurrentServer == Servers.ProxyDev)
                {
                    url = "card-game-dev-ru.game-server.example";
                }
                else if (GeneralGonfig.CurrentServer == Servers.Prod)
                {
                    url = "heroes-of-magic.game-server.example";
                }
                else if (GeneralGonfig.CurrentServer == Servers.ProxyProd)
                {
                    url = "heroes-of-magic-ru.game-server.example";
                }

                return basePath + url;
            }
        }

        /// <summary>
        /// Static balance data has its own host rule: for Local it uses a fixed remote host over
        /// plain HTTP rather than the loopback address, and every other server shares BasePath,
        /// including its UseHttp setting.
        /// </summary>
        static string BalanceBasePath
        {
            get
            {
                string url = string.Empty;

                if (GeneralGonfig.CurrentServer == Servers.Local)
                {
                    url = "http://card-game-dev2.game-server.example";
                }
                else
                {
                    url = BasePath;
                }

                return url;
            }
        }

        public static string ApiPathGetBalance
        {
            // Balance is fetched through the custom-code prefix, giving BasePath +
            // /api/v0/profileAct.getBalance.
            get { return BasePath + _baseApiPath + _customCodePath + _balancePath; }
        }

        public static string ApiPathGetStaticBalance
        {
            // Unlike the other URLs this skips the API prefix, so the result is the balance host
            // followed by /Balance.json.
            get { return BalanceBasePath + _staticBalancePath; }
        }

        //Parameters are: 
        //keys[0] = gclientid
        //keys[1] = gclientsecret
        public static string ApiPathGetAccount(params string[] keys)
        {
            // Any key count other than two returns an empty string instead of a URL, so callers
            // must check for it. With keys a and b the result is BasePath +
            // /api/v0/accounts.getAccount?gclientid=a&gclientsecret=b; the values are inserted
            // without URL encoding.
            if (keys.Length != 2)
                return string.Empty;

            return BasePath + _baseApiPath + string.Format(_getAccountPath, keys);
        }

        public static string ApiPathCreateProfile
        {
            // string.Format with no arguments returns a template without placeholders unchanged,
            // so this is plain concatenation.
            get { return BasePath + _baseApiPath + string.Format(_createProfilePath); }
        }

        public static string ApiPathGetProfile
        {
            // Uses the plain profile.getProfile call, whereas ApiPathGetProfileCustom reads the
            // profile through profileAct.doReadProfile.
            get { return BasePath + _baseApiPath + string.Format(_getProfilePath); }
        }

        public static string ApiPathGetProfileCustom
        {
            get { return BasePath + _baseApiPath + _customCodePath +_readProfileCustomPath; }
        }

        public static string ApiPathGetPublicProfile(string profileId)
        {
            // The profile id is inserted unencoded as the hid query value, so it must already be
            // URL-safe.
            return BasePath + _baseApiPath + string.Format(_getPublicProfilePath, profileId);
        }

        public static string ApiPathAddBot(int botNumber)
        {
            // A botNumber of 5 gives BasePath + /api/v0/profile.addBotProfile?howmuch=5.
            return BasePath + _baseApiPath + string.Format(_addBotPath, botNumber);
        }

        public static string ApiPathDeactivateBots
        {
            get { return BasePath + _baseApiPath + _deactivateAllBots; }
        }

        public static string ApiPathGetServerTime
        {
            get { return BasePath + _baseApiPath + string.Format(_getServerTime); }
        }

        public static string ApiPathPing
        {
            get { return BasePath + _baseApiPath + string.Format(_pingPath); }
        }

        public static string ApiPathValidatePurchase
        {
            // The platform value is always android here, whatever platform is running.
            get { return BasePath + _baseApiPath + string.Format(_validatePurchase, "android"); }
        }

        public static string ApiPathSendLogs
        {
            get { return BasePath + _baseApiPath + _sendLogs; }
        }

        public static string ApiPathStartOpeningBattleChest
        {
            get { return BasePath + _baseApiPath + _customCodePath + _startOpeningBattleChestPath; }
        }

        public static string ApiPathDisableBeginnerOffer
        {
            get { return BasePath + _baseApiPath + _customCodePath + _disableBeginnerOffer; }
        }

        public static string ApiPathDecreaseOpeningTime
        {
            get { return BasePath + _baseApiPath + _customCodePath + _decreaseOpeningTimePath; }
        }

        public static string ApiPathOpenBattleChest
        {
            get { return BasePath + _baseApiPath + _customCodePath + _openBattleChestPath; }
        }

        public static string ApiPathOpenBattleChestInstantly
        {
            get { return BasePath + _baseApiPath + _customCodePath + _openBattleChestInstantlyPath; }
        }

        public static string ApiPathOpenWinnerChest
        {
            get { return BasePath + _baseApiPath + _customCodePath + _openWinnerChestPath; }
        }

        public static string ApiPathOpenSeasonChest
        {
            get { return BasePath + _baseApiPath + _customCodePath + _openSeasonChestPath; }
        }

        public static string ApiPathOpenDonateChest
        {
            get { return BasePath + _baseApiPath + _customCodePath + _openDonateChestPath; }
        }

        public static string ApiPathOpenSimplyGoldChest
        {
            get { return BasePath + _baseApiPath + _customCodePath + _openSimplyGoldChestPath; }
        }

        public static string ApiPathOpenSimplyCrystalsChest
        {
            get { return BasePath + _baseApiPath + _customCodePath + _openSimplyCrystalsChestPath; }
        }

        public static string ApiPathOpenSimpleChest
        {
            get { return BasePath + _baseApiPath + _customCodePath + _openSimpleChestPath; }
        }

        public static string ApiPathGetSeasonChestTime
        {
            get { return BasePath + _baseApiPath + _customCodePath + _getSeasonChestTime; }
        }

        public static string ApiPathClearAllChests
        {
            get { return BasePath + _baseApiPath + _customCodePath + _clearAllChests; }
        }

        public static string ApiPathCreateNewProfileData
        {
            get { return BasePath + _baseApiPath + _customCodePath + _createNewProfileData; }
        }

        public static string ApiPathChangeHero
        {
            get { return BasePath + _baseApiPath + _customCodePath + _changeHero; }
        }

        public static string ApiPathMoveCardFromDeck
        {
            get { return BasePath + _baseApiPath + _customCodePath + _moveCardFromDeck; }
        }

        public static string ApiPathMoveCardToDeck
        {
            get { return BasePath + _baseApiPath + _customCodePath + _moveCardToDeck; }
        }

        public static string ApiPathUpgradeCard
        {
            get { return BasePath + _baseApiPath + _customCodePath + _upgradeCard; }
        }

        public static string ApiPathBuyChestSlot
        {
            get { return BasePath + _baseApiPath + _customCodePath + _buyChestSlot; }
        }

        public static string ApiPathTryUpgradeHeros
        {
            get { return BasePath + _baseApiPath + _customCodePath + _tryUpgradeHeros; }
        }

        public static string ApiPathSaveTutorialStep
        {
            get { return BasePath + _baseApiPath + _customCodePath + _saveTutorialStep; }
        }

        public static string ApiPathGetRating
        {
            get { return BasePath + _baseApiPath + _customCodePath + _getRating; }
        }

        public static string ApiPathSetZeroRating
        {
            get { return BasePath + _baseApiPath + _customCodePath + _setZeroRating; }
        }

        public static string ApiPathGetCampaignChest
        {
            get { return BasePath + _baseApiPath + _customCodePath + _getCampaignChest; }
        }

        public static string ApiPathSetNewName
        {
            get { return BasePath + _baseApiPath + _customCodePath + _setNewName; }
        }

        public static string ApiPathValidateIAPReceipt
        {
            get { return BasePath + _baseApiPath + _customCodePath + _validateIAPReceipt; }
        }

        public static string ApiPathDisableRateTheGameFrame
        {
            get { return BasePath + _baseApiPath + _customCodePath + _disableRateTheGameFrame; }
        }

        public static string ApiPathBeginPvE
        {
            // The PvE start and action calls map to pve.beginSimple and pve.actSimple under the
            // API prefix.
            get { return BasePath + _baseApiPath + _startPvE; }
        }

        public static string ApiPathPvEAct
        {
            get { return BasePath + _baseApiPath + _actPvE; }
        }

        /// <summary>
        /// Leaving a game uses the surrender endpoint directly under the API prefix, not the
        /// profileAct.surrenderTest one used by ApiPathTestSurrender.
        /// </summary>
        public static string ApiPathLeaveGame
        {
            get { return BasePath + _baseApiPath + _surrender; }
        }

        public static string ApiPathSearchForOpponent
        {
            // Matchmaking URLs follow BasePath + /api/v0/ + the pvp. name, so this one ends in
            // pvp.searchForOpponent.
            get { return BasePath + _baseApiPath + _searchForOpponent; }
        }

        public static string ApiPathSearchForBotOpponent
        {
            get { return BasePath + _baseApiPath + _searchForBotOpponent; }
        }

        public static string ApiPathAcceptMatch
        {
            get { return BasePath + _baseApiPath + _acceptMatch; }
        }

        public static string ApiPathDeclineMatch
        {
            get { return BasePath + _baseApiPath + _declineMatch; }
        }

        public static string ApiPathStopSearchingForOpponent
        {
            get { return BasePath + _baseApiPath + _stopSearchingForOpponent; }
        }

        public static string ApiPathWaitForOpponentToAcceptMatch
        {
            // The endpoint name is pvp.waitForOpponentToAccept, shorter than the property name.
            get { return BasePath + _baseApiPath + _waitForOpponentToAcceptMatch; }
        }

        public static string ApiPathCheckBattle
        {
            // The URL ends in pvp.checkBattleNoSearch.
            get { return BasePath + _baseApiPath + _checkBattle; }
        }

        // SSE

        public static string ApiPathReleaseBooking
        {
            // Session calls like this one have no namespace and no profileAct. prefix, giving
            // BasePath + /api/v0/releaseBooking.
            get { return BasePath + _baseApiPath + _releaseBooking; }
        }

        public static string ApiPathSetPayload
        {
            get { return BasePath + _baseApiPath + _setPayload; }
        }

        public static string ApiPathSetReady
        {
            get { return BasePath + _baseApiPath + _ready; }
        }

        public static string ApiPathGetTestOpponent(int opponentId = 0)
        {
            // string.Format runs on the whole joined URL, so the base parts must contain no
            // braces; with the default opponentId of 0 the result ends in
            // profileAct.getTestOpponent&opponentId=0.
            return string.Format(BasePath + _baseApiPath + _customCodePath + _getTestOpponent, opponentId);
        }

        public static string ApiPathSendTestCommand
        {
            get { return BasePath + _baseApiPath + _customCodePath + _sendTestCommand; }
        }

        public static string ApiPathRequestModelVerification
        {
            get { return BasePath + _baseApiPath + _customCodePath + _requestModelVerification; }
        }

        public static string ApiPathTestSurrender
        {
            // Goes through profileAct., unlike the plain surrender endpoint of ApiPathLeaveGame.
            get { return BasePath + _baseApiPath + _customCodePath + _surrenderTest; }
        }
        #region Cheat code

        public static string ApiPathGenerateBattleChest
        {
            // Cheat URLs all follow BasePath + /api/v0/profileAct. + the cheat name, for example
            // profileAct.cheatCode_winBattles for ApiPathWinBattles.
            get { return BasePath + _baseApiPath + _customCodePath + _generateBattleChest; }
        }

        public static string ApiPathWinBattles
        {
            get { return BasePath + _baseApiPath + _customCodePath + _winBattles; }
        }

        public static string ApiPathGetAllCards
        {
            get { return BasePath + _baseApiPath + _customCodePath + _getAllCards; }
        }

        public static string ApiPathLevelupAllCards
        {
            get { return BasePath + _baseApiPath + _customCodePath + _levelupAllCards; }
        }

        public static string ApiPathLoseAllCards
        {
            get { return BasePath + _baseApiPath + _customCodePath + _loseAllCards; }
        }

        public static string ApiPathSetRating
        {
            get { return BasePath + _baseApiPath + _customCodePath + _setRating; }
        }

        public static string ApiPathResetProfile
        {
            get { return BasePath + _baseApiPath + _customCodePath + _resetProfile; }
        }

        public static string ApiPathAddGemsAndGold
        {
            get { return BasePath + _baseApiPath + _customCodePath + _addGemsAndGold; }
        }

        public static string ApiPathProfileAct
        {
            get{
                // Returns only the custom-code prefix ending in a dot, so a caller appends a
                // method name itself; appending doReadProfile gives the same URL as
                // ApiPathGetProfileCustom.
                return BasePath + _baseApiPath + _customCodePath;
            }
        }

        #endregion
    }
}
