// Stands in for the chest and profile-action objects of the Main, Lobby and Shop scenes: the chests panel with its battle chest
// slots and winner chest, the chest window, the open-chest and nickname windows, rate-the-game, the cheats panel, ads, the
// store and local notifications.
using System;
using Object = UnityEngine.Object;
using System.Linq;
using Cards;
using Cards.Metagame;
using Cards.Networking;
using Cards.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static class ChestsObjects
    {
        public const int BattleChestSlots = 4;

        /// <summary>
        /// Main's part, under its windows canvas (still inactive, so they wake with it): the open-chest and nickname
        /// windows; and the roots of the services.
        /// </summary>
        public static void Build(GameObject windows)
        {
            AddOpenChestPanel(windows);
            Add<NicknamePanel>(windows, "NicknamePanel", false);

            Root("GoogleMobileAdsHelper").AddComponent<GoogleMobileAdsHelper>().gameObject.SetActive(true);
            Root("LocalNotificationsController").AddComponent<LocalNotificationsController>().gameObject.SetActive(true);
            AddPurchaser();
        }

        /// <summary>
        /// A scene that buys holds its own instance of the Purchaser prefab (Purchaser.Instance is the last that woke;
        /// the store connection is static).
        /// </summary>
        public static void AddPurchaser()
        {
            Object.Instantiate(Resources.Load<GameObject>("HelperPrefabs/Purchaser"));
        }

        /// <summary>
        /// The Shop's part, under its canvas before it wakes: what its items open (the chest window, the open-chest
        /// window, the special offers' initializer, a root of its own as it outlives the scene) and the Purchaser.
        /// </summary>
        public static void Shop(GameObject canvas)
        {
            AddChestSettingsPanel(canvas);
            AddOpenChestPanel(canvas);
            Root("SpecialOffersInitializer").AddComponent<SpecialOffersInitializer>().gameObject.SetActive(true);
            AddPurchaser();
        }

        /// <summary>
        /// The Lobby's part, under its canvas before it wakes (the slots show the balance's chests, which the Main scene
        /// has loaded by then): the chests panel with its battle chest slots and winner chest, each a button as a tap
        /// reaches it; the chest window (ChestSettingsPanel), the open-chest and nickname windows; rate-the-game, which
        /// the chest window asks, with its star and send buttons; the cheats panel and the button that opens it.
        /// </summary>
        public static void Lobby(GameObject canvas)
        {
            var panel = Add<ChestsPanel>(canvas, "ChestsPanel");
            var slots = new BattleChestController[BattleChestSlots];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = Texts(Add<BattleChestController>(panel.gameObject, "BattleChest" + i));
                Set(slots[i], "_chestsPanel", panel);
                Set(slots[i], "_circles", new[] { Resources.Load<Sprite>("Chests/CircleBusy"), Resources.Load<Sprite>("Chests/CircleFree") });
                Set(slots[i], "_skinChooser", SkinChooser(slots[i].gameObject));
                slots[i].gameObject.AddComponent<Button>().onClick.AddListener(slots[i].OnClick);
            }
            Set(panel, "_battleChestControllers", slots);
            var winner = Texts(Add<WinnerChestController>(panel.gameObject, "WinnerChest"));
            Set(winner, "_button", Button(winner.gameObject, "OpenButton", winner.OpenChest).gameObject);
            Set(panel, "_winnerChestController", winner);

            AddChestSettingsPanel(canvas);
            AddOpenChestPanel(canvas);
            Add<NicknamePanel>(canvas, "NicknamePanel", false);

            var rate = Add<RateTheGamePanel>(canvas, "RateTheGamePanel");
            var stars = new RectTransform[5];
            for (int i = 0; i < stars.Length; i++)
            {
                int star = i + 1;
                stars[i] = (RectTransform)Button(rate.gameObject, "Star" + i, () => rate.StarChoosen(star)).transform;
            }
            Set(rate, "_starTransforms", stars);
            Button((GameObject)Get(rate, "_comment"), "SendButton", rate.SendComment);

            // The cheats panel, a button per cheat, hidden until the Lobby's UIManager opens it.
            var cheats = Add<CheatsController>(canvas, "CheatsPanel", false);
            foreach (var cheat in new UnityEngine.Events.UnityAction[] { cheats.GenerateBattleChest, cheats.GenerateSuperBattleChest, cheats.WinSeasonCheast, cheats.WinBattles, cheats.GetGemsAndGold })
            {
                Button(cheats.gameObject, cheat.Method.Name, cheat);
            }
            var uiManager = Add<UIManager>(canvas, "UIManager");
            Set(uiManager, "_cheatsPanel", cheats.gameObject);
            Set(uiManager, "_alert", canvas.GetComponentInChildren<Alert>(true));
            Button(canvas, "CheatsButton", uiManager.OpenCheatsPanel);
        }

        /// <summary>
        /// The chest window: its three buttons (start opening or open, open for gems, a video ad for time) and the five
        /// rows of the chest's content, each keeping its title as first child; the rows' lot and text prefabs carry the
        /// Image and text that ChestSlotController reads from them.
        /// </summary>
        static ChestSettingsPanel AddChestSettingsPanel(GameObject windows)
        {
            var window = Texts(Add<ChestSettingsPanel>(windows, "ChestSettingsPanel", false));
            Set(window, "_openButton", Button(window.gameObject, "OpenButton", window.StartOpen).gameObject);
            Set(window, "_openButton2", Button(window.gameObject, "OpenButton2", window.ForceInstantOpen).gameObject);
            Set(window, "_videoButton", Button(window.gameObject, "VideoButton", window.DecreaseTimeByVideo).gameObject);
            var lot = Resources.Load<GameObject>("UI/ChestSlots/Lot");
            var text = Resources.Load<GameObject>("UI/ChestSlots/Text");
            var rows = new ChestSlotController[5];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = Add<ChestSlotController>(window.gameObject, "Row" + i);
                Child(rows[i].gameObject, "Title");
                foreach (var prefab in new[] { "_cardPrefab", "_commonPrefab", "_rarePrefab", "_epicPrefab", "_legendPrefab", "_crystalPrefab", "_goldPrefab" })
                {
                    Set(rows[i], prefab, lot);
                }
                Set(rows[i], "_textPrefab", text);
            }
            Set(window, "_slots", rows);
            return window;
        }

        /// <summary>
        /// OpenChestPanel shows (and credits) a chest's content, a card view for each card, gold and crystals.
        /// </summary>
        public static OpenChestPanel AddOpenChestPanel(GameObject windows)
        {
            var openChest = Add<OpenChestPanel>(windows, "OpenChestPanel", false);
            var cards = new CardViewItem[10];
            var cardTransforms = new Transform[cards.Length];
            for (int i = 0; i < cards.Length; i++)
            {
                cards[i] = Add<CardViewItem>(openChest.gameObject, "Card" + i);
                cardTransforms[i] = cards[i].transform;
            }
            Set(openChest, "_cards", cards);
            Set(openChest, "_cardsTransforms", cardTransforms);
            Set(openChest, "_chestSkinChooser", SkinChooser(openChest.gameObject));
            return openChest;
        }

        /// <summary>
        /// `--until chest`: from the menu (past the tutorial) a ladder battle won by the battle menu's auto-win, the result
        /// screen with its chest, Continue to the Lobby; a tap on the slot holding the won chest opens the chest window,
        /// whose buttons start it, ask an ad for time (none loads) and open it for the gems it shows; done when the
        /// open-chest window has credited the content (`--until chest-started`: done once the chest is opening).
        /// </summary>
        public static Func<bool> Follow(bool untilStarted = false)
        {
            int step = 0, crystals = 0, gold = 0, chestId = 0;
            ChestSettingsPanel window = null;
            return () =>
            {
                var data = PlayerProfile.Instance.profileData;
                switch (step)
                {
                    case 0:
                        if (!Program.Targets["menu"]()) return false;
                        Finger.AutoWin = true;
                        BattleScenes.Start("ladder");
                        break;
                    case 1:
                        if (!BattleScenes.ResultShown()) return false;
                        Console.WriteLine("Player: result screen: " + BattleScenes.ResultText());
                        chestId = data.lastChest.chestId;
                        ((Button)Get(Object.FindObjectOfType<ResultCanvasFiller>(), "_continueButton")).onClick.Invoke();
                        break;
                    case 2:
                        var slots = ChestsPanel.Instance == null ? null : (BattleChestController[])Get(ChestsPanel.Instance, "_battleChestControllers");
                        var slot = slots == null ? null : slots.FirstOrDefault(c => c != null && c.Id == chestId);
                        if (slot == null) return false;
                        Console.WriteLine("Player: lobby: chest slots " + string.Join(", ", slots.Select(c => c.CurrentState + (c.Id >= 0 ? " #" + c.Id : ""))) + "; taps #" + chestId);
                        slot.GetComponent<Button>().onClick.Invoke();
                        break;
                    case 3:
                        window = Object.FindObjectOfType<ChestSettingsPanel>();
                        if (window == null) return false;
                        Console.WriteLine("Player: chest window: " + WindowText(window) + "; presses start");
                        Press(window, "_openButton");
                        break;
                    case 4:
                        if (!data.activeChests.Any(c => c.chestId == chestId && c.startOpeningTime > 0) || !window.gameObject.activeSelf) return false;
                        if (untilStarted) return true;
                        Console.WriteLine("Player: chest window: " + WindowText(window) + "; presses the video button");
                        Press(window, "_videoButton");
                        Console.WriteLine("Player: ad: " + (GoogleMobileAds.Api.RewardBasedVideoAd.Instance.IsLoaded() ? "shown" : "none loaded, the time stays") + "; presses open for " + Text(window, "_openButtonText") + " gems");
                        crystals = data.crystals;
                        gold = data.gold;
                        Press(window, "_openButton");
                        break;
                    case 5:
                        var opened = Object.FindObjectOfType<OpenChestPanel>();
                        if (opened == null || !((GameObject)Get(opened, "_okButton")).activeSelf) return false;
                        Console.WriteLine("Player: open-chest window: chest #" + chestId + " opened, gold " + gold + " -> " + data.gold + ", crystals " + crystals + " -> " + data.crystals +
                                          "; battle chests left: " + data.activeChests.Count(c => c.chestType == Cards.Metagame.Chests.ChestType.Battle || c.chestType == Cards.Metagame.Chests.ChestType.BattleSuper));
                        return true;
                }
                step++;
                return false;
            };
        }

        public static void Press(ChestSettingsPanel window, string button)
        {
            ((GameObject)Get(window, button)).GetComponent<Button>().onClick.Invoke();
        }

        public static string WindowText(ChestSettingsPanel window)
        {
            bool Shown(string field) => ((GameObject)Get(window, field)).activeSelf;
            var rows = ((ChestSlotController[])Get(window, "_slots")).Where(r => r.gameObject.activeSelf)
                .Select(r => string.Join(" ", r.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text)));
            return "'" + Text(window, "_name") + "'" + (Shown("_timer") ? ", time left " + Text(window, "_time") : "") +
                   (Shown("_openButton") ? ", open: " + Text(window, "_openButtonText") : "") + (Shown("_openButton2") ? ", gems: " + Text(window, "_openButtonText2") : "") +
                   (Shown("_videoButton") ? ", video: " + Text(window, "_videoButtonText") : "") + ", content: " + string.Join(" | ", rows);
        }

        static ChestSkinChooser SkinChooser(GameObject parent)
        {
            var chooser = Add<ChestSkinChooser>(parent, "ChestSkin");
            chooser.gameObject.AddComponent<Image>();
            return chooser;
        }
    }
}
