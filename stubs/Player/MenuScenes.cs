// Stands in for the menu screens' scenes (CardsCollection, Shop, SpecialOffer, Campaign, Lobby), the main menu's
// buttons that open them as their persistent onClick listeners do, and the `--until` targets that open each screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Cards;
using Cards.Metagame;
using Cards.Model;
using Cards.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static class MenuScenes
    {

        /// <summary>
        /// Adds the screens' scenes to the build's scene list, the menu buttons to Main, and a target per screen.
        /// </summary>
        public static void Register()
        {
            Scenes.Builders["CardsCollection"] = CardsCollection;
            Scenes.Builders["Shop"] = Shop;
            Scenes.Builders["SpecialOffer"] = SpecialOffer;
            Scenes.Builders["Campaign"] = Campaign;
            Scenes.Builders["Lobby"] = Lobby;

            Program.Targets["collection"] = FromMenu(() => Click("Collection"), CollectionShown);
            Program.Targets["shop"] = FromMenu(() => { BattleScenes.PastTutorial(); Click("Shop"); }, ShopShown);
            Program.Targets["offer"] = FromMenu(ClickOffer, OfferShown);
            Program.Targets["campaign"] = FromMenu(() => Click("Campaign"), CampaignShown);
            Program.Targets["lobby"] = FromMenu(() => Click("Fight"), LobbyShown);
            Program.Targets["settings"] = FromMenu(() => Click("Settings"), SettingsShown);
            Program.Targets["nickname"] = FromMenu(() => Click("Name"), NicknameChanged);
        }

        // ---- Main: the menu's buttons ----

        private static readonly Dictionary<string, Button> MenuButtons = new Dictionary<string, Button>();

        /// <summary>
        /// Main's part for the screens (MainScene calls it before the roots wake): the menu's buttons with the listeners
        /// the scene gives them, the initializer they call (a root of its own: it outlives the scene change), the settings panel.
        /// </summary>
        public static void MainMenu(GameObject windows, GameObject menu)
        {
            var initializer = Root("ShopOrCollectionInitializer").AddComponent<ShopOrCollectionInitializer>();
            initializer.gameObject.SetActive(true);
            var settings = Settings(menu, true);

            MenuButtons.Clear();
            MenuButtons["Collection"] = Button(menu, "Collection", initializer.OpenCardsCollection);
            MenuButtons["Shop"] = Button(menu, "Shop", () => initializer.OpenShop((int)ShopFilters.Chests));
            MenuButtons["Campaign"] = Button(menu, "Campaign", () => UIManager.Instance.OpenCampaignsMenu());
            MenuButtons["Settings"] = Button(menu, "Settings", settings.Toggle);
            MenuButtons["Fight"] = (Button)Get(menu.GetComponent<MainMenuCanvasFiller>(), "_fightButton");

            // The player's name in the header opens the nickname window, which writes the new name back into it.
            Set(windows.GetComponentInChildren<NicknamePanel>(true), "_nickNameUI", Get(menu.GetComponent<MainMenuCanvasFiller>(), "_name"));
            MenuButtons["Name"] = Button(menu, "Name", () => WindowsManager.Instance.ShowWindow<NicknamePanel>());
        }

        /// <summary>
        /// The settings panel, hidden until its button toggles it; a language button per name of SettingsMenu's list.
        /// </summary>
        internal static SettingsMenu Settings(GameObject parent, bool mainScene)
        {
            var settings = Texts(Add<SettingsMenu>(parent, "Settings", false));
            Set(settings, "_mainScene", mainScene);
            Set(settings, "_music", new ToggleButton { Button = Add<Button>(settings.gameObject, "Music") });
            Set(settings, "_sounds", new ToggleButton { Button = Add<Button>(settings.gameObject, "Sounds") });
            var names = (List<string>)Get(settings, "_languageNames");
            Set(settings, "_languageButtons", names.Select(n => Add<Button>(settings.gameObject, n)).ToList());
            return settings;
        }

        // ---- CardsCollection ----

        public static void CardsCollection()
        {
            var canvas = Root("CollectionCanvas");
            // A canvas in the camera's space: a unit of its rects is a screen pixel, its origin the screen's centre.
            canvas.transform.localScale = Vector3.one * 2f * Camera.main.orthographicSize / Screen.height;
            EventSystemRoot();
            var panel = Texts(Add<CollectionCardsPanel>(canvas, "CollectionCardsPanel"));
            var tiles = Add<CardsTileView>(((ScrollRect)Get(panel, "_tileViewScrollrect")).gameObject, "CardsTileView");
            tiles.DefaultItem = CardItem(tiles.gameObject, "CardTemplate", panel, false);
            var tabs = Add<TabsController>(panel.gameObject, "Tabs");
            // One tab per filter flag up to the one Initialization toggles (11).
            Set(tabs, "_tabs", Enumerable.Range(0, 12).Select(i => Add<Image>(tabs.gameObject, "Tab" + i)).ToArray());
            Set(panel, "_cardsTileView", tiles);
            Set(panel, "_tabsController", tabs);
            var units = Enumerable.Range(0, CardCollection.FULL_DECK_SIZE).Select(i => CardItem(panel.gameObject, "UnitSlot" + i, panel)).ToArray();
            var spells = Enumerable.Range(0, 4).Select(i => CardItem(panel.gameObject, "SpellSlot" + i, panel)).ToArray();
            Set(panel, "_spellSlots", spells);
            Set(panel, "_unitSlots", units);
            Set(panel, "_movedCard", Place(CardItem(panel.gameObject, "MovedCard", null, false), 0f, 0f));
            // The deck across the top, its slots in a row inside it (units, then spells); the tile view's scroll area below.
            Place((RectTransform)Get(panel, "_deck"), 0f, 700f, 1080f, 200f);
            for (int i = 0; i < units.Length + spells.Length; i++)
            {
                Place(i < units.Length ? units[i] : spells[i - units.Length], 90f * i - 495f, 700f);
            }
            Place((ScrollRect)Get(panel, "_tileViewScrollrect"), 0f, -300f, 1080f, 1200f);
            Button(panel.gameObject, "SaveDeck", panel.SaveDeck);

            var heroes = Add<HerosPanel>(panel.gameObject, "Heroes", false);
            Set(heroes, "_herosImages", PlayerProfile.Instance.profileData.heroes.Select((h, i) => Add<Image>(heroes.gameObject, "Hero" + i)).ToArray());
            Set(heroes, "_collectionCardsPanel", panel);
            Set(heroes, "_tabsController", tabs);

            var decks = Texts(Add<DecksPanel>(canvas, "Decks", false));
            var decksList = Add<DecksListView>(decks.gameObject, "DecksList");
            // A saved deck's row: a card view for each of the deck's spells and units.
            decksList.DefaultItem = Texts(Add<DeckItem>(decksList.gameObject, "DeckTemplate", false));
            Set(decksList.DefaultItem, "_cards", Enumerable.Range(0, CardCollection.FULL_DECK_SIZE + 4).Select(i => CardItem(decksList.DefaultItem.gameObject, "Card" + i, null)).ToArray());
            Set(decksList.DefaultItem, "_decksPanel", decks);
            Set(decksList.DefaultItem, "_collectionCardsPanel", panel);
            Set(decks, "_decksListView", decksList);

            var upgrade = Texts(Add<UpgradeCardPanel>(canvas, "UpgradeCardPanel", false));
            Set(upgrade, "_collectionCardsPanel", panel);
            Set(upgrade, "_skillSlotControllers", Enumerable.Range(0, 3).Select(i => Texts(Add<SkillSlotController>(upgrade.gameObject, "Skill" + i))).ToArray());
            // The upgrade's animations: the stat icon with its value, the hp value, a skill slot.
            var animationType = (Transform)Get(upgrade, "_animationType");
            animationType.gameObject.AddComponent<Image>();
            Add<TMPro.TextMeshProUGUI>(animationType.gameObject, "Value");
            Add<TMPro.TextMeshProUGUI>(((Transform)Get(upgrade, "_animationHP")).gameObject, "Value");
            Texts(((Transform)Get(upgrade, "_animationSkillSlot")).gameObject.AddComponent<SkillSlotController>());
            ((Button)Get(upgrade, "_levelUpButton")).gameObject.AddComponent<ButtonBounce>();
            ((Button)Get(upgrade, "_levelUpButton")).onClick.AddListener(upgrade.UpgradeCard);
            Texts(Add<Alert>(canvas, "Alert", false));
            Tutorial.AddWindows(canvas);
            canvas.AddComponent<WindowsManager>();

            canvas.SetActive(true);
            heroes.gameObject.SetActive(true);
        }

        /// <summary>
        /// Sets a rect of the collection: its centre and size in the canvas's pixels (a card's size unless given).
        /// </summary>
        private static T Place<T>(T item, float x, float y, float width = 80f, float height = 120f) where T : Component
        {
            var rect = (RectTransform)item.transform;
            rect.localPosition = new Vector3(x, y);
            rect.sizeDelta = new Vector2(width, height);
            return item;
        }

        private static CardViewItem CardItem(GameObject parent, string name, CollectionCardsPanel panel, bool active = true)
        {
            var item = Texts(Add<CardViewItem>(parent, name, active));
            Set(item, "_collectionCardsPanel", panel);
            return item;
        }

        private static int _collectionStep;
        private static CardViewItem _tapped;
        private static Card _upgrading;
        private static int _upgradeFrom, _upgradeWait;

        /// <summary>
        /// The collection, once filled: the tabs; a tap on a spell's tile (press, touch, release: the panel's own input)
        /// opens its upgrade panel, whose level-up button is pressed; then, when the upgrade is answered (or after three
        /// seconds), the next hero and the saved decks.
        /// </summary>
        private static bool CollectionShown()
        {
            var panel = UnityEngine.Object.FindObjectOfType<CollectionCardsPanel>();
            if (panel == null || Get(Get(panel, "_tabsController"), "_window") == null)
                return false;
            var tiles = (CardsTileView)Get(panel, "_cardsTileView");
            switch (_collectionStep++)
            {
                case 0:
                    var tabs = (TabsController)Get(panel, "_tabsController");
                    int deckUnits = ((CardViewItem[])Get(panel, "_unitSlots")).Count(s => s.gameObject.activeSelf && s.Card != null);
                    int deckSpells = ((CardViewItem[])Get(panel, "_spellSlots")).Count(s => s.gameObject.activeSelf && s.Card != null);
                    Console.WriteLine("Player: collection: hero '" + Text(panel, "_nameText") + "', " + tiles.DataSource.Count +
                                      " cards, deck " + deckUnits + " units + " + deckSpells + " spells");
                    // The tabs as pressed one after another: each press toggles its filter; the last two turn them off again.
                    foreach (var tab in new[] { Filters.Spells, Filters.Spells, Filters.Ranged, Filters.Melee, Filters.EpicAndLegend, Filters.Ranged, Filters.Melee, Filters.EpicAndLegend })
                    {
                        tabs.ChangeTab((int)Math.Log((int)tab, 2));
                        Console.WriteLine("Player: collection: tab " + tab + " pressed, filters " + Get(tabs, "_filters") + ": " + tiles.DataSource.Count + " cards" +
                                          (((GameObject)Get(panel, "_noSuchCardsText")).activeSelf ? ", empty-state text shown" : ""));
                    }
                    _tapped = tiles.GetComponentsInChildren<CardViewItem>().FirstOrDefault(i => i.Card != null && i.Card.cardType == CardType.Spell);
                    if (_tapped == null)
                        return CollectionUpgraded(panel);
                    var at = new Vector2(100f, 100f);
                    _tapped.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = at });
                    // Unity's Input.touches can only be read; this stub lets it be assigned, so
                    // the panel reads this touch now, the touch set in the next step after it, and
                    // none once step 2 clears the array.
                    Input.touches = new[] { new Touch { position = at, phase = TouchPhase.Began } };
                    return false;
                case 1:
                    Input.touches = new[] { new Touch { position = new Vector2(100f, 100f), phase = TouchPhase.Ended } };
                    return false;
                case 2:
                    Input.touches = new Touch[0];
                    var upgrade = UnityEngine.Object.FindObjectOfType<UpgradeCardPanel>();
                    if (upgrade == null)
                    {
                        Console.WriteLine("Player: collection: the tap on '" + _tapped.Card.name + "' opened no upgrade panel");
                        return CollectionUpgraded(panel);
                    }
                    Card card = _tapped.Card;
                    var levelUp = (Button)Get(upgrade, "_levelUpButton");
                    bool canLevelUp = ((GameObject)Get(upgrade, "_levelUpGroup")).activeSelf && levelUp.enabled;
                    Console.WriteLine("Player: collection: tap on '" + card.name + "': upgrade panel for '" + Text(upgrade, "_nameText") + "' level " + card.level + ": " +
                                      Text(upgrade, "_countText") + " cards, price " + Text(upgrade, "_priceText") +
                                      ", level-up button " + (canLevelUp ? "on: pressed" : "off"));
                    if (canLevelUp)
                    {
                        _upgrading = card;
                        _upgradeFrom = card.level;
                        _upgradeWait = 0;
                        levelUp.onClick.Invoke();
                    }
                    return CollectionUpgraded(panel);
                default:
                    return CollectionUpgraded(panel);
            }
        }

        private static bool CollectionUpgraded(CollectionCardsPanel panel)
        {
            if (_upgrading != null)
            {
                if (_upgrading.level == _upgradeFrom && ++_upgradeWait < 90)
                    return false;
                Console.WriteLine("Player: collection: '" + _upgrading.name + "' now level " + _upgrading.level + ", gold " + PlayerProfile.Instance.profileData.gold);
                _upgrading = null;
            }
            WindowsManager.Instance.HideWindow<UpgradeCardPanel>();

            var heroes = UnityEngine.Object.FindObjectOfType<HerosPanel>();
            heroes.RightScroll(null);
            Console.WriteLine("Player: collection: next hero '" + Text(panel, "_nameText") + "' (" + PlayerProfile.Instance.CurrentHero.race + ")");
            heroes.LeftScroll(null);

            panel.transform.Find("SaveDeck").GetComponent<Button>().onClick.Invoke();
            var decks = UnityEngine.Object.FindObjectsOfType<DecksPanel>(true).First();
            decks.gameObject.SetActive(true);
            Console.WriteLine("Player: collection: presses SaveDeck; saved decks: '" + ((Text)Get(decks, "_text")).text + "' " +
                              string.Join(", ", decks.GetComponentsInChildren<DeckItem>().Select(d => Text(d, "_deckText"))));
            decks.gameObject.SetActive(false);
            return true;
        }

        // ---- Shop ----

        public static void Shop()
        {
            var canvas = Root("ShopCanvas");
            EventSystemRoot();
            var filler = Texts(canvas.AddComponent<ShopCanvasFiller>());
            var shop = Add<ShopPanel>(canvas, "ShopPanel", false);
            var tiles = Add<ShopTileView>(shop.gameObject, "ShopTileView");
            tiles.DefaultItem = Texts(Add<ShopViewItem>(tiles.gameObject, "ShopItemTemplate", false));
            Set(shop, "_shopTileView", tiles);
            Set(shop, "_speccialOferrs", BalanceInfo.chestsBalanceData == null ? new BigSpecialOffer[0] :
                BalanceInfo.chestsBalanceData.GetChestDataAll(Cards.Metagame.Chests.ChestType.SpecialOffer, PlayerProfile.Instance.League)
                    .Select(c => c.iapId).Distinct().Select(id => BigOffer(shop.gameObject, id)).ToArray());
            var tabs = Add<ShopTabsController>(shop.gameObject, "Tabs");
            var tabList = Enum.GetNames(typeof(ShopFilters)).Select(n => Add<Tab>(tabs.gameObject, n)).ToArray();
            foreach (var tab in tabList)
            {
                Set(tab, "_other", tabList.Where(t => t != tab).ToList());
            }
            Set(tabs, "_tabs", tabList);
            Set(shop, "_tabsController", tabs);
            Set(filler, "_shopPanel", shop);
            Texts(Add<Alert>(canvas, "Alert", false));
            Tutorial.AddWindows(canvas);
            ChestsObjects.Shop(canvas);
            canvas.AddComponent<WindowsManager>();
            canvas.SetActive(true);
        }

        private static BigSpecialOffer BigOffer(GameObject parent, string iapId)
        {
            var offer = Texts(Add<BigSpecialOffer>(parent, iapId));
            offer.SpecialOfferId = iapId;
            return offer;
        }

        private static int _shopStep;
        private static string _wallet;
        private static ChestData _chest;

        /// <summary>
        /// The shop, once shown: each tab pressed in turn; then a tap on an item and its chest window's buy button, each
        /// once the last has ended: a chest for gems, gold for gems, an in-app pack of gems (the store answers unpaid), the
        /// chest again (a new player has fewer gems left than its price); then its close button; done when the main menu
        /// is back, some frames later for the answers of its start.
        /// </summary>
        private static bool ShopShown()
        {
            if (_shopStep == 5)
            {
                var filler = UnityEngine.Object.FindObjectOfType<MainMenuCanvasFiller>();
                if (filler == null || string.IsNullOrEmpty(Text(filler, "_name")))
                    return false;
                EngineLoop.RunFrames(60);
                Console.WriteLine("Player: shop: closed, back in the " + SceneManager.GetActiveScene().name + " menu, open-chest window " +
                                  (UnityEngine.Object.FindObjectOfType<OpenChestPanel>() != null ? "shown" : "not shown"));
                return true;
            }
            var shop = UnityEngine.Object.FindObjectOfType<ShopPanel>();
            if (shop == null)
                return false;
            if (_shopStep == 0)
            {
                var tiles = (ShopTileView)Get(shop, "_shopTileView");
                foreach (var tab in (Tab[])Get(Get(shop, "_tabsController"), "_tabs"))
                {
                    tab.Press();
                    Console.WriteLine("Player: shop: tab " + tab.name + ": " + tiles.DataSource.Count + " items" +
                                      string.Concat(tiles.DataSource.Select(d => ", " + d.chestType + " #" + d.chestID + (d.crystalPrice > 0 ? " " + d.crystalPrice + " gems" : d.goldPrice > 0 ? " " + d.goldPrice + " gold" : " " + d.iapId))));
                }
            }
            else
            {
                string bought = Bought();
                if (bought == null)
                    return false;
                Console.WriteLine("Player: shop: " + bought + ", " + _wallet + " -> " + Wallet());
            }
            switch (_shopStep++)
            {
                case 0: _chest = Buy(shop, ShopFilters.Chests, d => d.crystalPrice > 0); break;
                case 1: Buy(shop, ShopFilters.Gold, d => d.crystalPrice > 0); break;
                case 2: Buy(shop, ShopFilters.Crystals, d => !string.IsNullOrEmpty(d.iapId)); break;
                case 3: Buy(shop, ShopFilters.Chests, d => d == _chest); break;
                case 4: ((Button)Get(shop, "_closeButton")).onClick.Invoke(); break;
            }
            return false;
        }

        /// <summary>A tab pressed, a tap on the first of its items that `which` picks, and the chest window's buy button.</summary>
        private static ChestData Buy(ShopPanel shop, ShopFilters tab, Func<ChestData, bool> which)
        {
            ((Tab[])Get(Get(shop, "_tabsController"), "_tabs"))[(int)tab].Press();
            var item = ((ShopTileView)Get(shop, "_shopTileView")).GetComponentsInChildren<ShopViewItem>().First(i => which((ChestData)Get(i, "_data")));
            item.OnClick();
            var window = UnityEngine.Object.FindObjectOfType<ChestSettingsPanel>();
            Console.WriteLine("Player: shop: tab " + tab + ", taps " + item.name + ": chest window " + (window == null ? "not shown" : ChestsObjects.WindowText(window) + "; presses buy"));
            _wallet = Wallet();
            if (window != null)
                ChestsObjects.Press(window, "_openButton");
            return (ChestData)Get(item, "_data");
        }

        /// <summary>The gems and gold on the client and on the server.</summary>
        private static string Wallet()
        {
            var data = PlayerProfile.Instance.profileData;
            return "gems " + data.crystals + " (server " + Program.OnServer("profile.profileData.crystals") + "), gold " + data.gold + " (server " + Program.OnServer("profile.profileData.gold") + ")";
        }

        /// <summary>
        /// What a buy ended in: the open-chest window once it has credited the content, or the alert; closed then. Null
        /// until then.
        /// </summary>
        private static string Bought()
        {
            var opened = UnityEngine.Object.FindObjectOfType<OpenChestPanel>();
            if (opened != null && ((GameObject)Get(opened, "_okButton")).activeSelf)
            {
                WindowsManager.Instance.HideWindow<OpenChestPanel>();
                return "open-chest window";
            }
            return UnityEngine.Object.FindObjectOfType<Alert>() != null ? TakeAlert() : null;
        }

        /// <summary>The alert shown (closed then), or none.</summary>
        private static string TakeAlert()
        {
            var alert = UnityEngine.Object.FindObjectOfType<Alert>();
            WindowsManager.Instance.HideWindow<Alert>();
            return alert != null ? "alert '" + Text(alert, "_messageText") + "'" : "no alert";
        }

        // ---- SpecialOffer ----

        public static void SpecialOffer()
        {
            var root = Root("SpecialOfferScene");
            EventSystemRoot();
            var controller = Texts(root.AddComponent<SpecialOffersController>());
            Set(controller, "_specialOfferItems", Enumerable.Range(0, 5).Select(i => OfferItem(root, "Item" + i)).ToArray());
            ChestsObjects.AddOpenChestPanel(root);
            ChestsObjects.AddPurchaser();
            Texts(Add<Alert>(root, "Alert", false));
            Tutorial.AddWindows(root);
            root.AddComponent<WindowsManager>();
            root.SetActive(true);
        }

        /// <summary>
        /// A lot's slot, with a card and a circle sprite per rarity.
        /// </summary>
        private static SpecialOfferItem OfferItem(GameObject parent, string name)
        {
            var item = Texts(Add<SpecialOfferItem>(parent, name));
            Set(item, "_rarityCards", Enum.GetNames(typeof(CardRarity)).Select(r => Resources.Load<Sprite>("UI/RarityCard" + r)).ToArray());
            Set(item, "_rarityCircles", Enum.GetNames(typeof(CardRarity)).Select(r => Resources.Load<Sprite>("UI/RarityCircle" + r)).ToArray());
            return item;
        }

        private static void ClickOffer()
        {
            var offer = UnityEngine.Object.FindObjectsOfType<SpecialOfferMainMenu>().FirstOrDefault(o => o.gameObject.activeInHierarchy);
            if (offer != null)
            {
                Console.WriteLine("Player: main menu: special offer " + offer.name);
                ((Button)Get(offer, "_selfButton")).onClick.Invoke();
            }
        }

        /// <summary>
        /// The offer, once started and showing the store's price: its lots; then its buy button, which the store answers
        /// unpaid; done at the alert.
        /// </summary>
        private static bool OfferShown()
        {
            if (_wallet != null)
            {
                if (UnityEngine.Object.FindObjectOfType<Alert>() == null)
                    return false;
                Console.WriteLine("Player: special offer: " + TakeAlert() + ", " + _wallet + " -> " + Wallet());
                return true;
            }
            var controller = UnityEngine.Object.FindObjectOfType<SpecialOffersController>();
            if (controller == null || Get(controller, "_iappId") == null || string.IsNullOrEmpty(Text(controller, "_price")))
                return false;
            var items = ((SpecialOfferItem[])Get(controller, "_specialOfferItems")).Where(i => i.initialized).ToArray();
            Console.WriteLine("Player: special offer: " + items.Length + " lots:" + string.Concat(items.Select(i => " " + i.offerItemType + " " + Text(i, "_countText"))) +
                              ", price '" + Text(controller, "_price") + "'; presses buy");
            _wallet = Wallet();
            ((Button)Get(controller, "_buyButton")).onClick.Invoke();
            return false;
        }

        // ---- Campaign ----

        public static void Campaign()
        {
            var campaignsData = Resources.Load<CampaignsData>(BattleScenes.CampaignsDataPath);
            var canvas = Root("CampaignCanvas");
            EventSystemRoot();
            var controller = Texts(canvas.AddComponent<CampaignsUIController>());
            Set(controller, "campaignsData", campaignsData);
            Set(controller, "basicBalanceData", Resources.Load<BasicBalanceData>(MainScene.BasicBalancePath));
            Set(controller, "campaignsPlaceholder", Child(canvas, "Campaigns"));
            Set(controller, "openedCampaignPlaceholder", Child(canvas, "OpenedCampaign"));
            // The prefabs: active templates under a holder that never wakes, so their clones are active.
            var prefabs = Child(canvas, "Prefabs", false);
            Set(controller, "campaignMenuItemPrefab", Texts(Add<OneCampaignMenu>(prefabs, "CampaignMenuItemPrefab")).gameObject);
            Set(controller, "campaignsPrefabs", campaignsData.campaigns.Select(c => OpenedCampaignPrefab(prefabs, c)).ToArray());
            Tutorial.AddWindows(canvas);
            canvas.AddComponent<WindowsManager>();
            canvas.SetActive(true);
        }

        /// <summary>
        /// A campaign's map: one screen of all its chapters, a base object per chapter, and the chapter prefabs.
        /// </summary>
        private static GameObject OpenedCampaignPrefab(GameObject parent, Campaign campaign)
        {
            var opened = Add<OpenedCampaign>(parent, "Campaign" + campaign.campaignId + "Prefab");
            Set(opened, "_campaignId", campaign.campaignId);
            var screen = new CampaignScreen { Self = Child(opened.gameObject, "Screen0"), Chapters = campaign.chapters.Length };
            screen.ProgressFiller = Add<Image>(screen.Self, "Progress");
            Set(opened, "_campaignScreens", new[] { screen });
            Set(opened, "_chaptersBaseObjects", campaign.chapters.Select((c, i) => Child(screen.Self, "Chapter" + i).transform).ToArray());
            Set(opened, "_startChapterButtonPrefab", Add<CampaignChapterButton>(parent, "StartChapterButton").gameObject);
            return opened.gameObject;
        }

        private static bool CampaignShown()
        {
            var menus = UnityEngine.Object.FindObjectsOfType<OneCampaignMenu>();
            if (menus.Length == 0)
                return false;
            foreach (var menu in menus)
            {
                Console.WriteLine("Player: campaign: '" + Text(menu, "campaignName") + "' " + Text(menu, "passedNumber"));
            }
            ((Button)Get(menus[0], "openCampaignButton")).onClick.Invoke();
            var opened = UnityEngine.Object.FindObjectOfType<OpenedCampaign>();
            var button = UnityEngine.Object.FindObjectOfType<CampaignChapterButton>();
            Console.WriteLine("Player: campaign: opened " + (opened != null ? opened.name : "none") + ", current chapter " + (button != null ? (button.buttonId + 1).ToString() : "none"));
            return true;
        }

        // ---- Lobby ----

        public static void Lobby()
        {
            var canvas = Root("LobbyCanvas");
            EventSystemRoot();
            Texts(canvas.AddComponent<LobbyCanvasFiller>());
            Set(canvas.GetComponent<LobbyCanvasFiller>(), "_stars", Enumerable.Range(0, 5).Select(i => Child(canvas, "Star" + i)).ToArray());
            Set(canvas.GetComponent<LobbyCanvasFiller>(), "_blackStars", Enumerable.Range(0, 5).Select(i => Child(canvas, "BlackStar" + i)).ToArray());
            var fight = Texts(Add<FightMenu>(canvas, "FightMenu"));
            ((Button)Get(fight, "fightButton")).gameObject.AddComponent<ButtonBounce>();
            Settings(canvas, true);
            Texts(Add<Alert>(canvas, "Alert", false));
            Tutorial.AddWindows(canvas);
            ChestsObjects.Lobby(canvas);
            canvas.AddComponent<WindowsManager>();
            canvas.SetActive(true);
        }

        private static bool LobbyShown()
        {
            var filler = UnityEngine.Object.FindObjectOfType<LobbyCanvasFiller>();
            if (filler == null || string.IsNullOrEmpty(Text(filler, "_name")))
                return false;
            var fight = UnityEngine.Object.FindObjectOfType<FightMenu>();
            Console.WriteLine("Player: lobby: '" + Text(filler, "_name") + "', league " + Text(filler, "_league") +
                              ", " + Text(filler, "_reward") + ", fight button '" + Text(fight, "fightButtonText") + "'");
            return true;
        }

        // ---- Settings (main menu) ----

        private static bool SettingsShown()
        {
            var settings = UnityEngine.Object.FindObjectOfType<SettingsMenu>();
            if (settings == null)
                return false;
            var music = (ToggleButton)Get(settings, "_music");
            var sounds = (ToggleButton)Get(settings, "_sounds");
            music.Button.onClick.Invoke();
            sounds.Button.onClick.Invoke();
            var languages = (List<Button>)Get(settings, "_languageButtons");
            ((Button)Get(settings, "_language")).onClick.Invoke();
            languages[2].onClick.Invoke();
            Console.WriteLine("Player: settings: music " + (music.IsActive ? "on" : "off") + ", sounds " + (sounds.IsActive ? "on" : "off") + " (audio sources: " + string.Join("/", AudioManager.Instance.GetSources()) + ")" +
                              ", language " + Lean.Localization.LeanLocalization.CurrentLanguage + " ('Fight': '" + Lean.Localization.LeanLocalization.GetTranslationText("Fight") + "'), " +
                              Text(settings, "_versionText"));
            // Back as it was: music and sounds toggled again, English picked.
            music.Button.onClick.Invoke();
            sounds.Button.onClick.Invoke();
            ((Button)Get(settings, "_language")).onClick.Invoke();
            languages[1].onClick.Invoke();
            Console.WriteLine("Player: settings: music " + (music.IsActive ? "on" : "off") + ", sounds " + (sounds.IsActive ? "on" : "off") + ", language " + Lean.Localization.LeanLocalization.CurrentLanguage);
            return true;
        }

        // ---- Nickname (main menu) ----

        private static string _newName;

        /// <summary>
        /// The nickname window, once shown: a too short name (refused with an alert), then a new one; done when the
        /// server's answer has put it in the profile and the menu's header.
        /// </summary>
        private static bool NicknameChanged()
        {
            var panel = UnityEngine.Object.FindObjectOfType<NicknamePanel>();
            if (_newName == null)
            {
                if (panel == null)
                    return false;
                panel.OnEndEdit("Ann");
                Console.WriteLine("Player: nickname: 'Ann' -> " + TakeAlert());
                _newName = "Player" + (DateTime.Now.Ticks % 10000);
                panel.OnEndEdit(_newName);
                return false;
            }
            if (panel != null || PlayerProfile.Instance.profileData.name != _newName)
                return false;
            var filler = UnityEngine.Object.FindObjectOfType<MainMenuCanvasFiller>();
            Console.WriteLine("Player: nickname: '" + _newName + "' -> profile '" + PlayerProfile.Instance.profileData.name + "', menu header '" +
                              Text(filler, "_name") + "'");
            return true;
        }

        // ---- helpers ----

        /// <summary>
        /// A target that waits for the main menu, presses its button once, then waits until the screen is shown.
        /// </summary>
        private static Func<bool> FromMenu(Action press, Func<bool> shown)
        {
            bool pressed = false;
            return () =>
            {
                if (!pressed)
                {
                    if (!Program.Targets["menu"]())
                        return false;
                    pressed = true;
                    press();
                    return false;
                }
                return shown();
            };
        }

        private static void Click(string button)
        {
            Console.WriteLine("Player: main menu: " + button);
            MenuButtons[button].onClick.Invoke();
        }
    }
}
