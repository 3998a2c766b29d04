// Stands in for the chest and profile-action objects of the Main and Lobby scenes: the chests panel with its battle chest
// slots and winner chest, the chest window, the open-chest and nickname windows, rate-the-game, the cheats panel, ads, the
// store and local notifications.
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
            AddNicknamePanel(windows);

            Root("GoogleMobileAdsHelper").AddComponent<GoogleMobileAdsHelper>().gameObject.SetActive(true);
            Root("LocalNotificationsController").AddComponent<LocalNotificationsController>().gameObject.SetActive(true);
            Object.Instantiate(Resources.Load<GameObject>("HelperPrefabs/Purchaser"));
        }

        /// <summary>
        /// The Lobby's part, under its canvas before it wakes (the slots show the balance's chests, which the Main scene
        /// has loaded by then): the chests panel with its battle chest slots and winner chest, each a button as a tap
        /// reaches it; the chest window (ChestSettingsPanel), the open-chest and nickname windows; rate-the-game, which
        /// the chest window asks; the cheats panel.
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
            AddNicknamePanel(canvas);

            var rate = Add<RateTheGamePanel>(canvas, "RateTheGamePanel");
            var stars = new RectTransform[5];
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i] = (RectTransform)Child(rate.gameObject, "Star" + i).transform;
            }
            Set(rate, "_starTransforms", stars);

            Add<CheatsController>(canvas, "CheatsPanel");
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

        static void AddNicknamePanel(GameObject windows)
        {
            if (windows.GetComponentInChildren<NicknamePanel>(true) == null)
            {
                Add<NicknamePanel>(windows, "NicknamePanel", false);
            }
        }

        static Button Button(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
        {
            var button = Add<Button>(parent, name);
            button.onClick.AddListener(onClick);
            return button;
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

        static ChestSkinChooser SkinChooser(GameObject parent)
        {
            var chooser = Add<ChestSkinChooser>(parent, "ChestSkin");
            chooser.gameObject.AddComponent<Image>();
            return chooser;
        }
    }
}
