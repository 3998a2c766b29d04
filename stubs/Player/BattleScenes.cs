// Stands in for the Battle and ResultScreen scenes: their root scripts and the references between them; and for the
// player's finger in a battle, which drags a card of the hand onto a lit cell as a touch would.
using System;
using Cards;
using Cards.Metagame;
using Cards.Model;
using Cards.UI;
using Cards.Visualization;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneObjects;

namespace Player
{
    public static class BattleScenes
    {
        public const string CampaignsDataPath = "Configs/CampaignsData";
        public const string Usage = "ladder|campaign:CAMPAIGN:CHAPTER|SPECIAL (e.g. \"order vs undead\")";

        public static void BuildBattle()
        {
            var camera = Root("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            var cameraEasing = camera.AddComponent<CameraEasingMovement>();

            var eventSystem = Root("EventSystem");
            eventSystem.AddComponent<UnityEngine.EventSystems.EventSystem>();

            var input = Root("BattleInput");
            input.AddComponent<BattleInput>();
            input.AddComponent<Finger>();

            var canvas = Root("BattleCanvas");
            var preLoading = Texts(Add<BattlePreLoadingScreen>(canvas, "PreLoadingScreen"));
            foreach (var flag in new[] { "playerFlag", "opponentFlag" })
            {
                var flagObject = Child(preLoading.gameObject, flag);
                Add<TMPro.TextMeshProUGUI>(flagObject, "Name");
                Set(preLoading, flag, flagObject);
            }
            var battleMenu = Add<BattleMenu>(canvas, "BattleMenu");
            var turnVisualizer = Add<TurnVisualizer>(canvas, "TurnVisualizer");
            turnVisualizer.TurnText = Add<TextFader>(turnVisualizer.gameObject, "TurnText");
            BattleSettings(canvas);
            var cardInfo = Texts(Add<BattleCardInfo>(canvas, "BattleCardInfo", false));
            Set(cardInfo, "_basicBalanceData", Resources.Load<BasicBalanceData>(MainScene.BasicBalancePath));

            var game = Root("GameController");
            var controller = game.AddComponent<GameController>();
            Set(controller, "basicBalanceData", Resources.Load<BasicBalanceData>(MainScene.BasicBalancePath));
            Set(controller, "campaignsData", Resources.Load<CampaignsData>(CampaignsDataPath));
            Set(controller, "turnVisualizer", turnVisualizer);
            Set(controller, "CameraEasing", cameraEasing);
            Set(controller, "preLoadingScreen", preLoading);
            Set(controller, "battleMenu", battleMenu);
            controller.BattleCardInfo = cardInfo;

            // The tutorial's hints and dialogs are windows of the scene's WindowsManager.
            var windows = Root("WindowsCanvas");
            Tutorial.AddWindows(windows);
            windows.AddComponent<WindowsManager>();

            foreach (var root in new[] { camera, eventSystem, input, canvas, windows, game })
            {
                root.SetActive(true);
            }
        }

        /// <summary>
        /// The battle's settings menu, hidden until its button toggles it: besides music, sounds and language, its battle
        /// panel (faster animations, skip turn, surrender and auto-win, the debug button hidden on the production server).
        /// </summary>
        static SettingsMenu BattleSettings(GameObject canvas)
        {
            var settings = MenuScenes.Settings(canvas, false);
            var panel = Child(settings.gameObject, "BattlePanel");
            Set(settings, "_battlePanel", panel);
            foreach (var button in new[] { "_incrSpeed", "_skipTurn", "_surrender", "_autoWin" })
            {
                Set(settings, button, Add<UnityEngine.UI.Button>(panel, button.TrimStart('_')));
            }
            ((UnityEngine.UI.Button)Get(settings, "_autoWin")).gameObject.AddComponent<DisableIfProd>();
            return settings;
        }

        public static void BuildResultScreen()
        {
            EventSystemRoot();
            var canvas = Root("ResultCanvas");
            var alert = Texts(Add<Alert>(canvas, "Alert", false));
            var filler = Texts(canvas.AddComponent<ResultCanvasFiller>());
            Set(filler, "_alert", alert);
            Set(filler, "_chestImage", Add<ChestSkinChooser>(canvas, "ChestImage", false));
            foreach (var hidden in new[] { "_resultCanvas", "_winCanvas", "_loseCanvas", "_received" })
            {
                Set(filler, hidden, Child(canvas, hidden, false));
            }
            Set(filler, "_stars", new[] { Child(canvas, "Star1"), Child(canvas, "Star2"), Child(canvas, "Star3") });
            // The tutorial's chest shows its content in the OpenChestPanel, which ResultCanvasFiller waits on.
            var windows = Root("WindowsCanvas");
            ChestsObjects.AddOpenChestPanel(windows);
            Tutorial.AddWindows(windows);
            windows.AddComponent<WindowsManager>();
            windows.SetActive(true);
            canvas.SetActive(true);
        }

        /// <summary>
        /// Starts the battle as the menu does: the tutorial done, BattleConfig chosen, then the Battle scene.
        /// </summary>
        public static void Start(string battle)
        {
            PastTutorial();
            Choose(battle);
            // A battle's waits (search delay, animations, the bot) need no real time.
            EngineLoop.Pace = 0;
            GlobalController.Instance.StartBattle();
        }

        /// <summary>
        /// The battle as the menu opens it: BattleConfig as FightMenu (ladder, special) or CampaignChapterButton sets it,
        /// then the Battle scene; stops when the ResultScreen shows the result.
        /// </summary>
        public static int Run(string battle, int frames)
        {
            Start(battle);
            bool done = EngineLoop.RunUntil(ResultShown, frames * 20);
            Console.WriteLine(done ? "Player: result screen: " + ResultText() : "Player: no result screen in " + frames * 20 + " frames");
            // A campaign win's chest comes from the server into the open-chest window.
            if (done && BattleConfig.campaignBattle && GameController.Instance.Victory)
            {
                int gold = PlayerProfile.Instance.profileData.gold;
                bool shown = EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<OpenChestPanel>() != null, 300);
                EngineLoop.RunFrames(5);
                Console.WriteLine("Player: campaign chest: " + (shown ? "open-chest window, gold " + gold + " -> " + PlayerProfile.Instance.profileData.gold : "none"));
            }
            return done ? 0 : 1;
        }

        /// <summary>
        /// A battle from the menu is a player's past the tutorial: a profile still in it skips it, as the settings menu's
        /// skip button does (its end saved on the server).
        /// </summary>
        public static void PastTutorial()
        {
            if (TutorialLogic.IsTutorial)
            {
                Console.WriteLine("Player: skips the tutorial (settings: skip tutorial)");
                TutorialLogic.TerminateTutorial();
                EngineLoop.RunFrames(10);
            }
        }

        public static void Choose(string battle)
        {
            if (battle == "ladder")
            {
                BattleConfig.ChooseConfig(true);
            }
            else if (battle.StartsWith("campaign:"))
            {
                var ids = battle.Split(':');
                BattleConfig.ChooseConfig(false, string.Empty, false, true, false, int.Parse(ids[1]), int.Parse(ids[2]));
            }
            else
            {
                BattleConfig.ChooseConfig(false, battle);
            }
        }

        public static bool ResultShown()
        {
            var filler = UnityEngine.Object.FindObjectOfType<ResultCanvasFiller>();
            return filler != null && SceneManager.GetActiveScene().name == "ResultScreen" &&
                   (((GameObject)Get(filler, "_resultCanvas")).activeSelf || !string.IsNullOrEmpty(BattleConfig.battleErrorMessage));
        }

        public static string ResultText()
        {
            var filler = UnityEngine.Object.FindObjectOfType<ResultCanvasFiller>();
            var chest = (ChestSkinChooser)Get(filler, "_chestImage");
            return (string.IsNullOrEmpty(BattleConfig.battleErrorMessage) ? "" : "error '" + BattleConfig.battleErrorMessage + "', ") +
                   Text(filler, "_result") + (chest.gameObject.activeSelf ? ", chest " + PlayerProfile.Instance.profileData.lastChest.chestType : ", no chest");
        }
    }

    /// <summary>
    /// The player's finger: while BattleInput waits for the player, it touches a card of the hand, drags it onto a cell
    /// that lights up for it and lets go; when no card finds a cell, it presses skip turn. A tutorial hint's cards come
    /// first, and its cell is the one (Tutorial.HintedFirst, HintedCell). Touches are set after the
    /// frame's Updates, so BattleInput reads each one on the next frame as a device's would be.
    /// </summary>
    public class Finger : MonoBehaviour
    {
        /// <summary>
        /// On the player's first turn, open the settings menu and press its auto-win button (when the build shows it).
        /// </summary>
        public static bool AutoWin;

        /// <summary>
        /// On the player's first turn, open the settings menu and press its surrender button instead (GameController.LeaveGame).
        /// </summary>
        public static bool Surrender;


        const float CardPickOffset = 0.45f;   // BattleInput picks cards this far above the finger
        const float DropOffset = 0.5f;        // and looks for cells this far above it
        const float LiftHeight = 1.5f;

        int _card;
        int _step;
        Vector3 _drop;

        void LateUpdate()
        {
            var input = BattleInput.Instance;
            string state = input == null ? "Inactive" : Get(input, "_currentState").ToString();
            if (state == "Inactive")
            {
                Input.touches = new Touch[0];
                _card = 0;
                _step = 0;
                return;
            }
            if ((AutoWin || Surrender) && _step == 0 && state == "Active" && PressMenuButton())
            {
                return;
            }
            switch (_step)
            {
                case 0:
                    if (state != "Active") return;
                    var cards = Tutorial.HintedFirst(HandCards());
                    if (_card >= cards.Length)
                    {
                        _card = 0;
                        input.SkipTurn();
                        return;
                    }
                    _drop = cards[_card++].transform.position - new Vector3(0f, CardPickOffset, 0f);
                    Touch(TouchPhase.Began, _drop);
                    _step = 1;
                    break;
                case 1:
                    // Lifted off the hand, the card turns into a unit or spell and the cells it may go to light up.
                    _drop += new Vector3(0f, LiftHeight, 0f);
                    Touch(state == "DraggingCard" ? TouchPhase.Moved : TouchPhase.Ended, _drop);
                    _step = state == "DraggingCard" ? 2 : 3;
                    break;
                case 2:
                    Vector3 cell;
                    if (FindCell(out cell))
                    {
                        _drop = cell - new Vector3(0f, DropOffset, 0f);
                        Touch(TouchPhase.Moved, _drop);
                        _step = 3;
                    }
                    else
                    {
                        Touch(TouchPhase.Ended, _drop);
                        _step = 4;
                    }
                    break;
                case 3:
                    Touch(TouchPhase.Ended, _drop);
                    _step = 4;
                    break;
                default:
                    Input.touches = new Touch[0];
                    _step = 0;
                    break;
            }
        }

        bool _settingsOpened;

        /// <summary>
        /// The settings button toggles the menu open; a frame later (its Start has given the buttons their listeners)
        /// the finger presses auto-win (or surrender). False when the menu shows no such button.
        /// </summary>
        bool PressMenuButton()
        {
            var settings = FindObjectOfType<SettingsMenu>(true);
            if (settings == null) return false;
            if (!_settingsOpened)
            {
                _settingsOpened = true;
                settings.Toggle();
                return true;
            }
            var button = (UnityEngine.UI.Button)Get(settings, Surrender ? "_surrender" : "_autoWin");
            if (!settings.gameObject.activeSelf || !button.gameObject.activeInHierarchy) return false;
            Console.WriteLine("Player: battle settings: " + (Surrender ? "surrender" : "auto-win"));
            AutoWin = Surrender = false;
            button.onClick.Invoke();
            return true;
        }

        static void Touch(TouchPhase phase, Vector3 world)
        {
            Input.touches = new[] { new Touch { fingerId = 0, phase = phase, position = Camera.main.WorldToScreenPoint(world) } };
        }

        static CardVisualizationController[] HandCards()
        {
            return Array.FindAll(FindObjectsOfType<CardVisualizationController>(),
                c => c.transform.parent != null && c.transform.parent.name == "HandObjectsBase" && c.gameObject.activeInHierarchy && !(bool)Get(c, "_fadingOut"));
        }

        /// <summary>
        /// A lit cell of the player's side for the chosen card; an untargeted spell goes anywhere on the grid.
        /// </summary>
        static bool FindCell(out Vector3 cell)
        {
            var chosen = CardsVisualizer.Instance.GetChooseCard();
            cell = Vector3.zero;
            if (chosen == null) return false;
            var data = chosen.cardVisualizationData;
            if (data.cardType == CardType.Spell && data.targetingType == SpellTargetingType.None)
            {
                var grid = Array.Find(FindObjectsOfType<BoxCollider2D>(), c => c.CompareTag("BattleGrid"));
                if (grid == null) return false;
                cell = grid.transform.position;
                return true;
            }
            var t = data.targetingType;
            bool ally = t == SpellTargetingType.Ally || t == SpellTargetingType.AnyPlaceAllySide || t == SpellTargetingType.FreePlaceAllySide;
            foreach (var target in FindObjectsOfType<TargetVisualizationController>())
            {
                if (!target.activeTarget || !Tutorial.HintedCell(target.position)) continue;
                bool fits = data.cardType == CardType.Unit
                    ? target.CompareTag("Target") && target.firstPlayerSide && !target.occupied
                    : target.CompareTag("SpellTarget") && (t == SpellTargetingType.AllyOrEnemy || target.firstPlayerSide == ally) &&
                      (t == SpellTargetingType.AnyPlaceAllySide || t == SpellTargetingType.AnyPlaceEnemySide ||
                       (t == SpellTargetingType.FreePlaceAllySide ? !target.occupied : target.occupied));
                if (fits)
                {
                    cell = target.transform.position;
                    return true;
                }
            }
            return false;
        }
    }
}
