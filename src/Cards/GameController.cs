using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UnityEngine.SceneManagement;
using Cards.Model;
using Gameplay.Model.Bot.Sophisticated;
using Newtonsoft.Json;
using Cards.Networking;
using Cards.Metagame;
using Cards.Visualization;
using Cards.UI;
using TMPro;

namespace Cards {

    public class GameController : MonoBehaviour {

        public static GameController Instance{
            get {
                return _instance;
            }
        }
       

        public bool GameActive {
            get {
                return !(_gameState == BattleState.GameInactive);
            }
            private set {
                if (!value) {
                    ResetGame();
                } else {
                    throw new Exception("Cannot force-acrtivate game!");
                }
            }
        }


        public int Turn {
            get {
                return GameActive ? _gameModel.turnCount : -1;
            }
        }

        public bool TurnSide {
            get {
                return GameActive && _gameModel.player1Turn;
            }
        }

        [SerializeField]
        private BasicBalanceData basicBalanceData;
        [SerializeField]
        private TextMeshProUGUI player1NameText;
        [SerializeField]
        private TextMeshProUGUI player2NameText;
        [SerializeField]
        private TextMeshProUGUI turnNumberText;
        [SerializeField]
        private TurnVisualizer turnVisualizer;
        [SerializeField]
        private GameObject gameOverMessage;
        [SerializeField]
        private CameraEasingMovement CameraEasing;
        [SerializeField]
        private BattlePreLoadingScreen preLoadingScreen;
        [SerializeField]
        private BattleMenu battleMenu;
        [SerializeField]
        private Cards.Metagame.CampaignsData campaignsData;
        [SerializeField]
        private Sprite finger;

        public Cards.UI.BattleCardInfo BattleCardInfo;
        [HideInInspector]
        public bool Victory;

        void Awake() {
            _instance = this;
        }

        // Use this for initialization
        void Start() {
            _gameState = BattleState.GameInactive;
            _compositeDisposable = new CompositeDisposable();

            _commandsNotProcessed = new List<PlayerCommand>();


            Hero testPlayerHero = PlayerProfile.Instance.CurrentHero;
            Hero testOpponentHero = null;
            bool fightWithBot = true;
            int botIdForOnline = 0;


            if (BattleConfig.ladderFight) {
                fightWithBot = false;
                if (GeneralGonfig.IsOfflineBattleModeEnabled) {
                    
                    ResetGame();
                    return;
                }
                _botLogic = new SophisticatedBotLogic();
            } else if (BattleConfig.campaignBattle) {
                testPlayerHero = PlayerProfile.Instance.CurrentHero;
                Cards.Metagame.CampaignController.campaignsData = campaignsData;
                testOpponentHero = CampaignController.GetOpponentForCampaign(BattleConfig.campaignId, BattleConfig.chapterId, PlayerProfile.Instance.CurrentHero.level, PlayerProfile.Instance.CurrentHero.deck);
                _botLogic = new SophisticatedBotLogic();
            } else if (BattleConfig.tutroialBattle) {
                _tutorialBattleData = (TutorialBattleData)TutorialLogic.GetCurrentData();

                    testPlayerHero = TutorialBattleHelper.PrepareHeroForTutorial(_tutorialBattleData, true);
                    testOpponentHero = TutorialBattleHelper.PrepareHeroForTutorial(_tutorialBattleData, false);
                    if (_tutorialBattleData.specialBotLogic) {
                        _botLogic = new TutorialBotLogic();
                    } else
                    {
                        _botLogic = new SophisticatedBotLogic();
                    }
            } else {
                _botLogic = new SophisticatedBotLogic();
                switch (BattleConfig.specialBattle) {
                    case "":
                        testPlayerHero = PlayerProfile.Instance.CurrentHero;
                        testOpponentHero = PlayerProfile.Instance.CurrentHero;
                        botIdForOnline = 0;
                    break;
                    case "tutorial":
                        testPlayerHero = PlayerProfile.DefaultHeroTutorialOrder;
                        testOpponentHero = PlayerProfile.DefaultHeroTutorialChaos;
                        botIdForOnline = 1;
                        break;
                    case "order vs undead":
                        testPlayerHero = PlayerProfile.DefaultHeroOrderCool;
                        testOpponentHero = PlayerProfile.DefaultHeroUndeadCool;
                        botIdForOnline = 3;
                        break;
                    case "fireseal vs order":
                        testPlayerHero = PlayerProfile.DefaultHeroFireSealCool;
                        testOpponentHero = PlayerProfile.DefaultHeroOrderCool;
                        botIdForOnline = 5;
                        break;
                    case "order vs fireseal":
                        testPlayerHero = PlayerProfile.DefaultHeroOrderCool;
                        testOpponentHero = PlayerProfile.DefaultHeroFireSealCool;
                        botIdForOnline = 5;
                        break;
                    case "undead vs fireseal":
                        testPlayerHero = PlayerProfile.DefaultHeroUndeadCool;
                        testOpponentHero = PlayerProfile.DefaultHeroFireSealCool;
                        botIdForOnline = 4;
                        break;
                    case "player vs player":
                        testPlayerHero = PlayerProfile.Instance.profileData.heroes[0];
                        testOpponentHero = PlayerProfile.Instance.profileData.heroes[1];
                        botIdForOnline = 0;
                        break;
                }
            }

            if (!BattleConfig.tutroialBattle) {
                preLoadingScreen.PrepareLoadingScreen(testPlayerHero.id, testPlayerHero.Name);
            }

            if (basicBalanceData != null) {
                basicBalanceData.ConvertScriptables();
                BalanceInfo.basicBalanceData = basicBalanceData;

                PrepareForBattle(fightWithBot, botIdForOnline, testPlayerHero, testOpponentHero);
            }

        }

        bool VerifiedTurn {
            get {
                if (_gameModel == null) return false;

                return ((_gameModel.turnCount + 1) % 1) == 0;
            }
        }

        public void PrepareForBattle(bool fightWithBot, int botIdForOnline, Hero testPlayerHeroForOffline = null, Hero testOpponentHeroForOffline = null) {

            _compositeDisposable = new CompositeDisposable();
            _animationsCompositeDisposable = new CompositeDisposable();
            _gameState = BattleState.WaitingForStartingGame;

            if (!GeneralGonfig.IsOfflineBattleModeEnabled) {
                _testDelay = BattleConfig.campaignBattle ? 0 : (UnityEngine.Random.Range(MIN_SEARCH_OPPONENT_DELAY, MAX_SEARCH_OPPONENT_DELAY));
                _compositeDisposable.Add(Observable.Timer(new TimeSpan(0, 0, _testDelay)).Subscribe(_ => {
                    Observable.SelectMany(NetworkManager.Instance.GetOpponentTest(BattleConfig.ladderFight, BattleConfig.campaignBattle, BattleConfig.campaignId, BattleConfig.chapterId, botIdForOnline), res =>
                    {
                        if (res.code == 200)
                        {
                            return Observable.Return<GameRequestResponse>(res);
                        }
                        else if (res.response.Contains("Already PVE battling"))
                        {
                            return Observable.SelectMany(NetworkManager.Instance.LeaveGameRequestTest(), res2 =>
                            {
                                if (res2.code == 200)
                                {
                                    return NetworkManager.Instance.GetOpponentTest(BattleConfig.ladderFight, BattleConfig.campaignBattle, BattleConfig.campaignId, BattleConfig.chapterId, botIdForOnline);
                                }
                                else
                                {
                                    return Observable.Return<GameRequestResponse>(res2);
                                }
                            });
                        }
                        else
                        {
                            return Observable.Return<GameRequestResponse>(res);
                        }
                    }).Subscribe(
                       x => EnemyFoundCallback(x),
                       e =>
                       {
                           DebugLogger.LogError("Opponent not found!");
                           DebugLogger.LogError(e.Message);
#if UNITY_EDITOR || UNITY_ANDROID
                           DebugLogger.LogShortMessages(new string[] { e.Message, "selfRating: " + PlayerProfile.Instance.profileData.selfRating });
#endif
                           ResetGame("Opponent not found!");
                       }
                   );
                }));
            } else {
                if (testOpponentHeroForOffline == null || testPlayerHeroForOffline == null) {
                    DebugLogger.LogError("Test hero for offline mode not found", 0);
                    ResetGame("Test hero for offline mode not found");
                    return;
                }

                _currentSeed = UnityEngine.Random.Range(0, 1000);
                _startData = GameModel.CreateStartGameData(_currentSeed, testPlayerHeroForOffline, testOpponentHeroForOffline);

                _testDelay = BattleConfig.tutroialBattle ? 0 : (BattleConfig.ladderFight ? (UnityEngine.Random.Range(MIN_SEARCH_OPPONENT_DELAY, MAX_SEARCH_OPPONENT_DELAY)) : LOADING_TIME);
                if (_testDelay > 0) {
                    _compositeDisposable.Add(Observable.Timer(new TimeSpan(0, 0, _testDelay)).Subscribe(_ => {
                        EnemyFoundCallback(new GameRequestResponse(JsonUtility.ToJson(_startData), 200));
                    }));
                } else {
                    EnemyFoundCallback(new GameRequestResponse(JsonUtility.ToJson(_startData), 200));
                }
            }
        }

        private void EnemyFoundCallback(GameRequestResponse resp) {
            _lastBotCommandTime = DateTime.Now;

            GameModel startGameData = null;

            if (resp.code == 200 && _gameState == BattleState.WaitingForStartingGame)
            {
                try
                {
                    startGameData = JsonUtility.FromJson<GameModel>(resp.response);
                }
                catch
                {
                    DebugLogger.LogError("Unable to decerialize start game data: " + resp.response);
#if UNITY_EDITOR || UNITY_ANDROID
                    DebugLogger.LogShortMessages(new string[] { "Unable to decerialize start game data" });
#endif
                    ResetGame("Unable to decerialize start game data!");
                    return;
                }
                DebugLogger.Log("Enemy found successfully");
                if (!GeneralGonfig.IsOfflineBattleModeEnabled) DebugLogger.Log("Gamemodel on server: " + resp.response);
                _currentSeed = startGameData.randomSeed;
                Hero player1Hero = startGameData.player1Hero;
                _opponentHero = startGameData.player2Hero;

                for(int i = 0; i < _opponentHero.abilities.Count; i++)
                {
                    UnitAbility ability = BasicBalanceData.GetUnitAbilityById(BalanceInfo.basicBalanceData, _opponentHero.abilities[i].abilityId);
                    if(ability != null)
                    {
                        _opponentHero.abilities[i].abilityName = ability.abilityName;
                    }
                }

                _compositeDisposable.Add((!BattleConfig.tutroialBattle ? preLoadingScreen.PrepareLoadingScreenOpponentFound(_opponentHero.id, _opponentHero.isUnit, _opponentHero.Name) : preLoadingScreen.TurnOff()).Subscribe(x => {

                    CameraEasing.HideUiElements();
                    battleMenu.EnableTopMenu();

                    BattleVisualizer.Instance.InitCameraMovement();

                    AudioManager.Instance.EnableBattleMusic();
                    CameraEasing.StartEasing();
                }));

                _log = new BattleLogging();

                bool generateField = true;
                if (BattleConfig.tutroialBattle) {
                    generateField = _tutorialBattleData.generateField;
                } else if (BattleConfig.campaignBattle) {
                    generateField = Cards.Metagame.CampaignController.campaignsData.campaigns[BattleConfig.campaignId].chapters[BattleConfig.chapterId].generateField;
                }

                int[] playerAdditionalStartBonusIds = null;
                int[] opponentAdditionalStartBonusIds = null;
                int[] currentPlayerSchoolOfSpellCardIds = null;
                if (BattleConfig.campaignBattle) {
                    playerAdditionalStartBonusIds = Cards.Metagame.CampaignController.campaignsData.campaigns[BattleConfig.campaignId].chapters[BattleConfig.chapterId].playerAdditionalStartBonusIds;
                    opponentAdditionalStartBonusIds = Cards.Metagame.CampaignController.campaignsData.campaigns[BattleConfig.campaignId].chapters[BattleConfig.chapterId].opponentAdditionalStartBonusIds;
                }
                if (BattleConfig.tutroialBattle) {
                    playerAdditionalStartBonusIds = _tutorialBattleData.playerAdditionalStartBonusIds;
                    opponentAdditionalStartBonusIds = _tutorialBattleData.opponentAdditionalStartBonusIds;
                    if (_tutorialBattleData.pseudoRandom) {
                        currentPlayerSchoolOfSpellCardIds = new int[100];
                        if (_tutorialBattleData.playerTurnFirst) {
                            currentPlayerSchoolOfSpellCardIds[0] = 1;
                        }
                    }
                }

                int unitCardsInHand = -1;
                int spellCardsInHand = -1;
                if (BattleConfig.tutroialBattle) {
                    unitCardsInHand = _tutorialBattleData.unitCardsInHand;
                    spellCardsInHand = _tutorialBattleData.spellCardsInHand;
                }

                //InitBattleField
                _gameModel = new GameModel(_currentSeed, player1Hero, _opponentHero, _log, PlayerProfile.Instance.League, true, currentPlayerSchoolOfSpellCardIds, unitCardsInHand, spellCardsInHand, generateField, playerAdditionalStartBonusIds, opponentAdditionalStartBonusIds);

                BattleVisualizer.Instance.InitializeBattle(player1Hero.id, _opponentHero.id, _opponentHero.isUnit, player1Hero.Name, _opponentHero.Name, player1NameText, player2NameText, turnNumberText, turnVisualizer, _gameModel.player1Turn, BattleConfig.hotSeatMode);
                CardsVisualizer.Instance.InitializeBattle(_gameModel.player1Turn,  BattleConfig.hotSeatMode);

                _compositeDisposable.Add(BattleVisualizer.Instance.ProcessBattleLogging(_log).ContinueWith(Observable.Timer(new TimeSpan(0, 0, 2))).Subscribe(x => {
                }));
                _log.Logs = new List<BattleLogEvent>();

            }
            else
            {
                if (resp.response.Contains("Already PVE battling"))
                {
                    _compositeDisposable.Add(NetworkManager.Instance.LeaveGameRequestTest().Subscribe(x =>
                    {
                        DebugLogger.LogError("Opponent not found!");
                        DebugLogger.LogError(resp.response);
                        ResetGame("Opponent not found!");
                        DebugLogger.Log("Autodefeat answer: " + x.code + "  " + x.response);
                    }));
                }
                else
                {
                    DebugLogger.LogError("Opponent not found!");
                    DebugLogger.LogError(resp.response);
#if UNITY_EDITOR || UNITY_ANDROID
                    DebugLogger.LogShortMessages(new string[] { "selfRating: " + PlayerProfile.Instance.profileData.selfRating });
#endif
                    ResetGame("Opponent not found!");
                }
            }
        }

        public void LoadingScreenCallback() {
            if (!_gameModel.player1Turn && !BattleConfig.hotSeatMode) {
                CardsVisualizer.Instance.DarkenCards();
            }
            SwitchToNextBotOrPlayerCommand();
        }


        /// <summary>
        /// Waits for the input from the user until the time runs out.
        /// </summary>
        private void WaitForUserInput() {
             double calculatedTime = 30 - DateTime.Now.Subtract(_lastBotCommandTime).TotalSeconds;
            if (calculatedTime < 5) {
                calculatedTime = 5;
            }

            BattleInput.Instance.ActivateInput(BattleConfig.hotSeatMode ? _gameModel.player1Turn : true);

            IObservable<PlayerCommand> rawUserInput = BattleInput.Instance.command.First(x => x != null);

            if (!BattleConfig.tutroialBattle) {
                _fiveSecTimerDisposable = Observable.Timer(TimeSpan.FromSeconds(calculatedTime - 5)).Subscribe(x => {
                    BattleVisualizer.Instance.ShowFiveSecTimer();
                });
                _compositeDisposable.Add(_fiveSecTimerDisposable);
                rawUserInput = rawUserInput.Timeout(TimeSpan.FromSeconds(calculatedTime));
            }

            _compositeDisposable.Add(rawUserInput.Subscribe(x => {
                if (x.nullCommand) {
                    GotInputFromUserCallback(null);
                } else {
                    GotInputFromUserCallback(x);
                }
                    WindowsManager.Instance.HideWindow<TutorialHintPanel>();
            }, e => {
                DebugLogger.Log("User input timed out");
                if (_gameState == BattleState.WaitingForPlayerCommands) {                
                    GotInputFromUserCallback(null);
                }
            }));
        }

        /// <summary>
        /// Sends the input to the server to verify it.
        /// </summary>
        private void SendCommand(PlayerCommand command, bool player1Command) {
            _gameState = BattleState.WaitingForVerification;
            PlayerCommand newCommand = (command == null) ? PlayerCommand.NullCommand(player1Command) : new PlayerCommand(command.player1Command, command.cardType, new FieldPosition(command.target.row, command.target.column), command.cardNumInHand, command.targetBelongsToPlayer1);
            if (command != null) {
                newCommand.nullCommand = command.nullCommand;
            }
            _compositeDisposable.Add(NetworkManager.Instance.SendPlayerCommandTest(JsonUtility.ToJson(newCommand)).Subscribe(x => {
                CommandReceivedByServerCallback(x, (newCommand == null || newCommand.cardType == CardType.Null) && player1Command);

            }, e => {
                DebugLogger.LogError("Command was not correctly received by server!");
                DebugLogger.LogError(e.Message);
#if UNITY_EDITOR || UNITY_ANDROID
                DebugLogger.LogShortMessages(new string[] { e.Message });
#endif
                ResetGame("Command was not correctly received by server!");
            }));
        }

        /// <summary>
        /// Verifies Gamemodel with the server to exclude cheating.
        /// </summary>
        private void VerifyModel(bool finalVerification = false) {
            _compositeDisposable.Add(NetworkManager.Instance.RequestGameModelVerificationTest(JsonConvert.SerializeObject(_gameModel)).Subscribe(x => {
                    VerificationPassedCallback(x);
                }, e => {
                    DebugLogger.LogError("Verification did not pass!", 0);
                    DebugLogger.LogError(e.Message, 0);
#if UNITY_EDITOR || UNITY_ANDROID
                    DebugLogger.LogShortMessages(new string[] { e.Message });
#endif
                    NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Verification did not pass!"));
                    ResetGame("Verification did not pass!");
                }));
        }
        

        /// Сheck what bot wants to do next. Is used only in hot seat mode or local mode.
        private void ProcessBotLogic() {
            _commandsNotProcessed = _botLogic.ProduceCommands(_gameModel);

            if (_commandsNotProcessed.Count == 0) {
                _commandsNotProcessed.Add(null);
            }
            SwitchToNextBotOrPlayerCommand();
        }

        /// <summary>
        ///  Сheck what bot wants to do next. Is used only in hot seat mode or local mode.
        /// </summary>
        private void ProcessOneBotCommand() {
            _lastBotCommandTime = DateTime.Now;

            if (_commandsNotProcessed.Count > 0) {
                PlayerCommand command = _commandsNotProcessed[0];
                _commandsNotProcessed.RemoveAt(0);
                BattleProcess.ProcessPlayerOrBotCommand(_gameModel, command, _log);
                if (!GeneralGonfig.IsOfflineBattleModeEnabled) {
                    SendCommand(command, false);
                } else {
                    _gameState = BattleState.ShowingAnimation;
                }
                PlayAnimations();
            } else {
                SwitchToNextBotOrPlayerCommand();
            }


        }

        private void GotInputFromUserCallback(PlayerCommand command) {
            if (command == null || command.nullCommand || command.cardType == CardType.Null) {
                _lastBotCommandTime = DateTime.Now;
            }
            if (!BattleConfig.tutroialBattle) {
                _compositeDisposable.Remove(_fiveSecTimerDisposable);
                BattleVisualizer.Instance.HideFiveSecTimer();
            }
            
            BattleInput.Instance.DeactivateInput();
            BattleProcess.ProcessPlayerOrBotCommand(_gameModel, command, _log);
            if (!GeneralGonfig.IsOfflineBattleModeEnabled) {
                SendCommand(command, true);
            } else {
                _gameState = BattleState.ShowingAnimation;
            }
            PlayAnimations();
        }

        private void PlayAnimations(bool callAnimationFinished = true) {
            _animationsCompositeDisposable.Add(BattleVisualizer.Instance.ProcessBattleLogging(_log).Subscribe(x => {
                if (callAnimationFinished) AnimationFinished();
            }, e => {
                DebugLogger.LogError("Animations error: " + e.Message);
                DebugLogger.LogError(e.Source);
                DebugLogger.LogError(e.StackTrace);
#if UNITY_EDITOR || UNITY_ANDROID
                DebugLogger.LogShortMessages(new string[] { e.Message, e.Source, e.StackTrace });
#endif
                ResetGame("Animations error!");
            }));
            _log.Logs = new List<BattleLogEvent>();
        }

        private void CommandReceivedByServerCallback(GameRequestResponse resp, bool verifiedCommand = false) {
            DebugLogger.Log("CommandReceivedByServer responce: " + resp.response);
            if (resp.code == 200 && resp.response.Contains("Command successfully processed")) {
                if (_gameState == BattleState.WaitingForVerification) {
                    if (!VerifiedTurn || !verifiedCommand || _gameModel.isGameOver) {
                        _gameState = BattleState.ShowingAnimation;
                    } else {
                        VerifyModel();
                    }
                }
                else if (_gameState == BattleState.WaitingForVerificationAfterShowingAnimations) {
                    if (!VerifiedTurn || !verifiedCommand || _gameModel.isGameOver) {
                        SwitchToNextBotOrPlayerCommand();
                    } else {
                        VerifyModel();
                    }
                }
                else {
                    DebugLogger.LogError("Unrecognised game state when command received by server: " + _gameState);
#if UNITY_EDITOR || UNITY_ANDROID
                    DebugLogger.LogShortMessages(new string[] { _gameState.ToString()});
#endif
                    ResetGame("Unrecognised game state when command received by server!");
                }
            } else {
                string resetMessage =  resp.response.Contains("No PVE battling") ? "Too long afk" : "Command was not correctly received by server!";
                DebugLogger.LogError(resetMessage, 0);
                DebugLogger.LogError(resp.response, 0);
                ResetGame(resetMessage);
            }
        }

        private void VerificationPassedCallback(GameRequestResponse resp) {
            DebugLogger.Log("Verification responce: " + resp.response);
            if (resp.code == 200 && !resp.response.Contains("failed")) {
                if (_gameState == BattleState.WaitingForVerification) {
                    _gameState = BattleState.ShowingAnimation;
                }
                else if (_gameState == BattleState.WaitingForVerificationAfterShowingAnimations) {
                    SwitchToNextBotOrPlayerCommand();
                }
                else {
                    DebugLogger.LogError("Unrecognised game state when verification passed: " + _gameState, 0);
#if UNITY_EDITOR || UNITY_ANDROID
                    DebugLogger.LogShortMessages(new string[] { _gameState.ToString() });
#endif
                    ResetGame("Unrecognised game state when verification passed!");
                }
            }
            else {
                string resetMessage = resp.response.Contains("No PVE battling") ? "Too long afk" : "Verification did not pass!";
                DebugLogger.LogError(resetMessage);
                if (resetMessage == "Verification did not pass!") {
                    DebugLogger.LogError(resp.response);
                    GameModel serverGameModel = JsonConvert.DeserializeObject<GameModelContainer>(resp.response).gameModel;
                    DebugLogger.LogVerificationFailedResponse(GameModel.StringDiff(_gameModel, serverGameModel));
                    NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog("Verification did not pass!"));
                } else {
                    DebugLogger.LogError(resp.response);
                }
                ResetGame(resetMessage);       
            }
        }

        

        private void AnimationFinished() {
            if (_gameState == BattleState.ShowingAnimation) {
                SwitchToNextBotOrPlayerCommand();
            }
            else if (_gameState == BattleState.WaitingForVerification) {
                _gameState = BattleState.WaitingForVerificationAfterShowingAnimations;
            }
            else {
                DebugLogger.LogError("Unrecognised game state after showing animations: " + _gameState);
#if UNITY_EDITOR || UNITY_ANDROID
                DebugLogger.LogShortMessages(new string[] { _gameState.ToString() });
#endif
                ResetGame("Unrecognised game state after showing animations!");
            }
        }

        private void SwitchToNextBotOrPlayerCommand() {
            if (TutorialLogic.CheckCondition(NodeType.Dialog)) {
                WaitTutorialHide();
                return;
            }
            if (_gameModel.isGameOver) {
                ProcessGameOver();
            }
            else {               
                if (_commandsNotProcessed.Count > 0) {                   
                    ProcessOneBotCommand();
                }
                else if (!BattleConfig.hotSeatMode && !_gameModel.player1Turn) {
                    ProcessBotLogic();
                }
                else {
                    bool processed = TutorialLogic.CheckCondition(NodeType.BattleStep);
                    if (!processed)
                        processed = TutorialLogic.CheckCondition(NodeType.Arrows);
                    if (!processed)
                        TutorialLogic.CheckCondition(NodeType.Click);
                    _gameState = BattleState.WaitingForPlayerCommands;
                    WaitForUserInput();
                }
            }
        }

        private void WaitTutorialHide() {
            var tutorialDialog = WindowsManager.Instance.GetWindow<TutorialDialogPanel>();
            IObservable<Unit> tutorialDialogDisable = tutorialDialog.gameObject.OnDisableAsObservable();

            _waitTutorial = tutorialDialogDisable.Subscribe(x =>
            {
                OnCompletedWaitTutorial();
                SwitchToNextBotOrPlayerCommand();
            }, e =>
            {
                DebugLogger.Log("Something wrong with Tutorial dialog panel", 0);
            });

            _compositeDisposable.Add(_waitTutorial);
        }
        private void OnCompletedWaitTutorial()
        {
            _compositeDisposable.Remove(_waitTutorial);
            _waitTutorial.Dispose();
        }


        private void GetProfileChanges() {
            if (!GeneralGonfig.IsOfflineBattleModeEnabled) {

                _compositeDisposable.Add(NetworkManager.Instance.RequestPlayerProfileCustom().Subscribe(x => {
                    FinalProfileChangesReceivedCallback(x);
                }, e => {
                    DebugLogger.LogError("Error receiving final profile changes!");
                    DebugLogger.LogError(e.Message);
#if UNITY_EDITOR || UNITY_ANDROID
                    DebugLogger.LogShortMessages(new string[] { e.Message });
#endif
                    ResetGame("Error receiving final profile changes!");
                }));
            } else {
                if (BattleConfig.campaignBattle && !_gameModel.isNoWinner && _gameModel.player1Wins &&
                    PlayerProfile.Instance.profileData.campaignsProgress[BattleConfig.campaignId] ==
                    BattleConfig.chapterId) {
                    PlayerProfile.Instance.profileData.campaignsProgress[BattleConfig.campaignId]++;
                }

                ResetGame();
            }
        }

        private void ProcessGameOver() {
            
            _gameState = BattleState.WaitingForBattleResult;
            if (_gameModel.player1Wins) {
                AudioManager.Instance.EnableWinMusic();
            } else {
                AudioManager.Instance.EnableLoseMusic();
            }
            Victory = _gameModel.player1Wins;
            GetProfileChanges();
        }

        public void AutoWin()
        {
            _animationsCompositeDisposable.Dispose();
            if (_gameModel != null) {
                _gameModel.isGameOver = true;
                _gameModel.player1Wins = true;
            }

            Cards.Model.BattleProcess.ProcessVictory(_gameModel, _log);
            _gameState = BattleState.ShowingAnimation;
            PlayAnimations(false);


            Victory = true;
            AudioManager.Instance.EnableWinMusic();

            if (!GeneralGonfig.IsOfflineBattleModeEnabled)
            {
                _compositeDisposable.Add(NetworkManager.Instance.AutoWinRequestTest().Subscribe(x=>
                {
                    AutodefeatMessageReceived(x);
                }));
            }
            else
            {
                if (BattleConfig.campaignBattle && PlayerProfile.Instance.profileData.campaignsProgress[BattleConfig.campaignId] == BattleConfig.chapterId)
                {
                    PlayerProfile.Instance.profileData.campaignsProgress[BattleConfig.campaignId]++;
                }

                ResetGame();
            }

        }

        public void LeaveGame()
        {
            if (_gameModel.isGameOver)
            {
                return;
            }
            _animationsCompositeDisposable.Dispose();
            if (_gameModel != null)
            {
                _gameModel.isGameOver = true;
                _gameModel.player1Wins = false;
            }

            Cards.Model.BattleProcess.ProcessVictory(_gameModel, _log);
            _gameState = BattleState.ShowingAnimation;
            PlayAnimations(false);
          
            Victory = false;
            AudioManager.Instance.EnableLoseMusic();

            if (!GeneralGonfig.IsOfflineBattleModeEnabled)
            {
                _compositeDisposable.Add(NetworkManager.Instance.LeaveGameRequestTest().Subscribe(x =>
                {
                    AutodefeatMessageReceived(x);
                }));
            }
            else
            {              
                ResetGame();
            }
        }

        public void AutodefeatMessageReceived(GameRequestResponse resp)
        {
            if (resp.code == 200 && resp.response.Contains("accepted"))
            {
                DebugLogger.Log("Autodefeat accepted");
                ProcessGameOver();
            }
            else
            {
                string resetMessage = resp.response.Contains("No PVE battling") ? "Too long afk" : "Autodefeat not accepted";
                DebugLogger.LogError(resetMessage);
                DebugLogger.LogError(resp.response);
                ResetGame(resetMessage);
            }
        }

        private void FinalProfileChangesReceivedCallback(GameRequestResponse resp) {
            if (resp.code == 200) {
                if (_gameState == BattleState.WaitingForBattleResult) {
                    if (!PlayerProfile.FromJson(resp.response)) {
                        DebugLogger.LogError("Error receiving final profile changes: " + resp.response);
                        ResetGame("Error receiving final profile changes!");
                        return;
                    }
                    DebugLogger.Log("New player profile: " + resp.response);
                    ResetGame();
                }
                else {
                    DebugLogger.LogError("Unrecognised game state when received final profile changes: " + _gameState);
#if UNITY_EDITOR || UNITY_ANDROID
                    DebugLogger.LogShortMessages(new string[] { _gameState.ToString() });
#endif
                    ResetGame("Unrecognised game state when received final profile changes!");
                }
            } else {
                DebugLogger.LogError("Error receiving final profile changes!");
                DebugLogger.LogError(resp.response);
                ResetGame("Error receiving final profile changes!");
            }
        }

        public void ResetGame(string errorMessage = "") {
            if (!NetworkManager.Instance.IsConnected)
            {
                _compositeDisposable.Add(Observable.Timer(new TimeSpan(0, 0, 1), new TimeSpan(0, 0, 1)).TakeWhile(_ => !NetworkManager.Instance.IsConnected).LastOrDefault().Subscribe(__ =>
                {
                    ResetGame(errorMessage);
                }));
                return;
            }

            if (gameOverMessage != null) gameOverMessage.SetActive(false);
            try {
                _compositeDisposable.Dispose();
                _animationsCompositeDisposable.Dispose();
            } catch {
            }

            BattleInput.Instance.DeactivateInput();
            CardsVisualizer.Instance.DestroyAll();

            _gameState = BattleState.GameInactive;
            _opponentHero = null;
            _currentSeed = 0;
            _gameModel = null;
            _log = null;
            BattleConfig.battleErrorMessage = errorMessage;
            if (!string.IsNullOrEmpty(errorMessage) && !errorMessage.Contains("Tutorial terminated") && !errorMessage.Contains("Verification did not pass") && !errorMessage.Contains("The operation has timed-out")) {
                NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog(errorMessage));
            }
            DebugLogger.ClearLogs();
            
            Observable.Timer(new TimeSpan(0, 0, string.IsNullOrEmpty(errorMessage) ? TIME_BEFORE_RESULT_SCREEN : TIME_BEFORE_RESULT_SCREEN)).Subscribe(_ => {
                    ScreenFader.Instance.LoadScene("ResultScreen");
            }).AddTo(this);
        }

        public UnitInfo GetUnitInfo(bool player1Side, FieldPosition position) {
            return GameModel.GetUnit(_gameModel, player1Side, position);
        }

        public void ShowOpponentHeroInfo() {
            
            UnitInfo info = new UnitInfo (BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, _opponentHero.id).unitName, _opponentHero.id, _opponentHero.baseHp, 0, _opponentHero.race, UnitCombatType.Melee, UnitSize.Normal, _opponentHero.level, false, _opponentHero.abilities, string.Empty, CardRarity.Common);
            BattleCardInfo.ShowInstantlyHeroInfo(info, _opponentHero.name);
        }

		#region Fields

		private const int TIME_BEFORE_RESULT_SCREEN = 0;
        private const int LOADING_TIME = 3;
        private const int MIN_SEARCH_OPPONENT_DELAY = 3;
        private const int MAX_SEARCH_OPPONENT_DELAY = 15;
        private static GameController _instance = null;
        private IBotLogic _botLogic;
        private List<PlayerCommand> _commandsNotProcessed;
        private BattleState _gameState;
        private IDisposable _fiveSecTimerDisposable;
        private Hero _opponentHero;
        private int _currentSeed = 0;
        private GameModel _gameModel = null;
        private BattleLogging _log;
        private CompositeDisposable _compositeDisposable;
        private CompositeDisposable _animationsCompositeDisposable;
        private IDisposable _waitTutorial;
        private TutorialBattleData _tutorialBattleData;
        private GameModel _startData;
        private int _testDelay;
        private DateTime _lastBotCommandTime;

        #endregion Fields
    }
}
