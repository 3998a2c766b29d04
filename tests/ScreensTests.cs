/*
 * Tests of menu screens built by hand in code. Each test resets the engine loop or does a fresh
 * install, creates GameObjects, attaches the project's components to an inactive root, fills their
 * serialized fields through Wire, then activates the root so the components start with their
 * fields already set. It then drives the screen as the game would, by tab changes, presses or
 * touches, and checks the data the screen shows. The balance loads once for the whole class, in
 * the static constructor. Add, Get, Text and Child come from Player.SceneObjects.
 */
using System.Linq;
using System.Reflection;
using Cards;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Model;
using Cards.UI;
using UnityEngine;
using Xunit;
using static Player.SceneObjects;

/// <summary>
/// The menu screens' own rules over the project's balance: the collection's filter tabs and its deck by touch, the shop's
/// tabs, ShopMenu's offer grid, the Lobby's battle chest slots.
/// </summary>
public class ScreensTests
{
    /// <summary>
    /// A static constructor runs once, before the class is first used, so every test below sees the
    /// balance already loaded.
    /// </summary>
    static ScreensTests()
    {
        TestHost.LoadBalance();
    }

    /// <summary>
    /// Sets a serialized field as the scene would, and gives the TMP_Text fields (abstract, left null by the engine) a text object.
    /// </summary>
    static T Wire<T>(T component, params (string field, object value)[] fields) where T : Component
    {
        // Walks from the runtime type up to, but not including, MonoBehaviour. DeclaredOnly reads
        // each level's own fields once, including private fields of base classes, which a single
        // GetFields call on the derived type would not return.
        for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (var info in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // For value tuples FirstOrDefault returns the default tuple, whose field name is
                // null when nothing matches. If a name is given twice, the first pair wins.
                var given = fields.FirstOrDefault(f => f.field == info.Name);
                // A given value is always set, even null and even on a TMP_Text field. A text
                // field that is not given gets a new text object only while it is still null.
                if (given.field != null)
                    info.SetValue(component, given.value);
                else if (info.FieldType == typeof(TMPro.TMP_Text) && info.GetValue(component) == null)
                    info.SetValue(component, Add<TMPro.TextMeshProUGUI>(component.gameObject, info.Name));
            }
        // Returns the same component, so a call can be wired and used in one expression.
        return component;
    }

    [Fact]
    public void CollectionTabsFilterTheCardPoolAndAnEmptyResultShowsItsText()
    {
        // The engine loop and the profile are reset so that objects and data left by earlier tests
        // don't leak into this one.
        EngineLoop.Reset();
        PlayerProfile.SetDefault();
        var root = new GameObject("Collection");
        // Components added to an inactive object don't start yet, so Wire can fill their fields
        // before they first run.
        root.SetActive(false);
        var panel = root.AddComponent<CollectionCardsPanel>();
        // Every card item is wired back to the panel it belongs to.
        CardViewItem Item(string name, bool active = true) => Wire(Add<CardViewItem>(root, name, active), ("_collectionCardsPanel", panel));
        var tiles = Add<CardsTileView>(root, "Tiles");
        tiles.DefaultItem = Item("Template", false);
        // Twelve tab images, one for each filter the TabsController switches.
        var tabs = Wire(Add<TabsController>(root, "Tabs"), ("_tabs", Enumerable.Range(0, 12).Select(i => Add<UnityEngine.UI.Image>(root, "Tab" + i)).ToArray()));
        // Four spell slots and eight unit slots make up the deck; the moved card starts hidden.
        Wire(panel, ("_cardsTileView", tiles), ("_tabsController", tabs),
            ("_spellSlots", Enumerable.Range(0, 4).Select(i => Item("Spell" + i)).ToArray()),
            ("_unitSlots", Enumerable.Range(0, 8).Select(i => Item("Unit" + i)).ToArray()), ("_movedCard", Item("Moved", false)));
        root.AddComponent<WindowsManager>();
        // Activating the root starts the wired components, and one frame lets the panel fill its
        // tile view.
        root.SetActive(true);
        EngineLoop.RunFrame();

        var noCards = (GameObject)Get(panel, "_noSuchCardsText");
        CardCollection pool = PlayerProfile.Instance.profileData.cardPool;
        // With no filter chosen, the tile view lists the whole pool, units and spells together.
        Assert.Equal(pool.UnitCards.Length + pool.SpellCards.Length, tiles.DataSource.Count);

        tabs.ChangeTab(2); // Melee: melee units only, spells hidden
        Assert.Equal(pool.UnitCards.Count(c => c.unitInfo.combatType == UnitCombatType.Melee), tiles.DataSource.Count);
        Assert.All(tiles.DataSource, c => Assert.Equal(UnitCombatType.Melee, c.unitInfo.combatType));
        Assert.False(noCards.activeSelf);

        tabs.ChangeTab(7); // and Epic/Legendary: the pool's epic cards are spells, so nothing is left
        // With Melee and Epic/Legendary both on, the result is empty, and the panel's empty-result
        // text becomes visible.
        Assert.Empty(tiles.DataSource);
        Assert.True(noCards.activeSelf);

        tabs.ChangeTab(2); // Melee off again: Units goes with it, the epic spells show
        Assert.Equal(pool.SpellCards.Count(c => c.rarity == CardRarity.Epic), tiles.DataSource.Count);
        Assert.All(tiles.DataSource, c => Assert.Equal(CardType.Spell, c.cardType));
    }

    [Fact]
    public void ShopTabsSwitchTheItemListToThatTabsChests()
    {
        EngineLoop.Reset();
        PlayerProfile.SetDefault();
        PlayerProfile.Instance.profileData.currentTutorialStep = 1000; // past the tutorial
        // The tutorial component loads its asset, and the frame that follows lets it start before
        // the shop is built.
        new GameObject("TutorialLogic").AddComponent<TutorialLogic>().assetName = "Configs/Tutorial";
        EngineLoop.RunFrame();
        var root = new GameObject("Shop");
        root.SetActive(false);
        var shop = Add<ShopPanel>(root, "ShopPanel", false);
        var tiles = Add<ShopTileView>(shop.gameObject, "Tiles");
        tiles.DefaultItem = Wire(Add<ShopViewItem>(root, "Template", false));
        // The four tabs are created in the order of the ShopFilters values, because the test
        // indexes tabList by those values. Each tab is given the other three as its group.
        var tabList = new[] { "Chests", "Gold", "Crystals", "Offers" }.Select(n => Add<Tab>(root, n)).ToArray();
        foreach (var tab in tabList)
            Wire(tab, ("_other", tabList.Where(t => t != tab).ToList()));
        var tabs = Wire(Add<ShopTabsController>(root, "Tabs"), ("_tabs", tabList));
        // No special offers, so only the tile view's chests are checked.
        Wire(shop, ("_shopTileView", tiles), ("_tabsController", tabs), ("_speccialOferrs", new BigSpecialOffer[0]));
        var initializer = new GameObject("Initializer").AddComponent<ShopOrCollectionInitializer>();
        root.AddComponent<WindowsManager>();
        root.SetActive(true);

        // The tab is chosen before InitShop, so the shop opens on the Gold tab.
        initializer.ChangeTab((int)ShopFilters.Gold);
        initializer.InitShop(shop);
        int league = PlayerProfile.Instance.League;
        // Assert.Equal compares the two sequences element by element, in order.
        Assert.Equal(BalanceInfo.chestsBalanceData.GetChestDataAll(ChestType.SimplyGold, league), tiles.DataSource);

        tabList[(int)ShopFilters.Chests].Press();
        // Pressing the Chests tab leaves one item: the league's Donate chest.
        Assert.Equal(new[] { BalanceInfo.chestsBalanceData.GetChestData(ChestType.Donate, league) }, tiles.DataSource);
        // ChangeTab returns the index of the tab now shown; here it is Crystals.
        Assert.Equal(ShopFilters.Crystals, (ShopFilters)tabs.ChangeTab((int)ShopFilters.Crystals));
        Assert.All(tiles.DataSource, c => Assert.Equal(ChestType.SimplyCrystals, c.chestType));
        Assert.NotEmpty(tiles.DataSource);
    }

    [Fact]
    public void ShopMenuLaysItsOffersFourARowAndHidesAnInactiveOne()
    {
        EngineLoop.Reset();
        var root = new GameObject("ShopMenu");
        root.SetActive(false);
        var menu = root.AddComponent<ShopMenu>();
        var example = Add<ShopItem>(root, "Offer");
        var exampleRect = example.gameObject.AddComponent<RectTransform>();
        // The example offer's height of 216 enters the row height that is checked below.
        exampleRect.sizeDelta = new Vector2(100f, 216f);
        exampleRect.anchorMax = new Vector2(0.24f, 1f);
        Wire(menu, ("_exampleOffer", example), ("_specialOffers", new ShopItem[0]));
        root.SetActive(true);

        // Nine offers worth 100 to 900 and priced 1 to 9. The fifth one, at index 4, is inactive.
        var offers = Enumerable.Range(1, 9).Select(i => new ShopItemData { OfferValue = 100 * i, Price = i, HasTimer = true, IsActive = i != 5 }).ToArray();
        menu.Setup(new ShopItemData[0], offers);

        var content = (RectTransform)Get(menu, "_content");
        // Row height is 5 plus 216 scaled by screen height over 1080. At 1080 pixels a row is 221,
        // so the content is 3 × 226 = 678.
        float row = 5f + 216f * Screen.currentResolution.height / 1080f;
        Assert.Equal(3 * (row + 5f), content.sizeDelta.y, 3); // nine offers: two full rows and a third
        var tiles = content.GetComponentsInChildren<ShopItem>(true);
        Assert.Equal(9, tiles.Length);
        Assert.False(tiles[4].gameObject.activeSelf);
        Assert.Equal("900", Text(tiles[8], "_currentOffer"));
        // Four to a row, index 3 sits in row 0 and index 8 in row 2 (index / 4), two rows apart.
        Assert.Equal(-2 * row, tiles[8].GetComponent<RectTransform>().offsetMax.y - tiles[3].GetComponent<RectTransform>().offsetMax.y, 3); // offer 8 two rows below offer 3
        // The example offer only serves as a template and is hidden once the offers are laid out.
        Assert.False(example.gameObject.activeSelf);
    }

    [Fact]
    public void CampaignMapMarksTheCurrentChapterAndFillsItsProgress()
    {
        EngineLoop.Reset();
        PlayerProfile.SetDefault();
        // Progress 1 for the first campaign makes chapter 1 the current one.
        PlayerProfile.Instance.profileData.campaignsProgress = new[] { 1 };
        CampaignController.campaignsData = Resources.Load<CampaignsData>("Configs/CampaignsData");
        var root = new GameObject("Campaign");
        var screen = new CampaignScreen { Self = Child(root, "Screen"), Chapters = 3 };
        screen.ProgressFiller = Add<UnityEngine.UI.Image>(screen.Self, "Progress");
        var chapters = Enumerable.Range(0, 3).Select(i => Child(screen.Self, "Chapter" + i).transform).ToArray();
        // The start button is passed inactive, as a template the map copies into the current
        // chapter.
        var startButton = Add<CampaignChapterButton>(root, "StartChapterButton", false).gameObject;
        var map = Wire(Add<OpenedCampaign>(root, "Map"), ("_campaignScreens", new[] { screen }), ("_chaptersBaseObjects", chapters),
            ("_startChapterButtonPrefab", startButton));

        map.Initialize(() => true);

        Assert.Null(chapters[0].GetComponentInChildren<CampaignChapterButton>(true)); // done
        Assert.Equal(1, chapters[1].GetComponentInChildren<CampaignChapterButton>(true).buttonId); // the current one starts
        Assert.Null(chapters[2].GetComponentInChildren<CampaignChapterButton>(true));
        Assert.Equal(0.45f, screen.ProgressFiller.fillAmount, 3); // one of three chapters: 0.9 / 2 * 1
    }

    /// <summary>
    /// In the collection as the scene lays it out, a card of the tile view that a finger presses, moves sideways and
    /// releases over deck slot N takes that slot: the slot's card leaves the deck and the dragged one shows there. A press
    /// on another tile while the card still moves into the slot changes nothing of that.
    /// </summary>
    [Fact]
    public void ACardDraggedByTouchOntoDeckSlotNReplacesThatSlotsCard()
    {
        TestHost.FreshInstall();
        PlayerProfile.Instance.profileData.currentTutorialStep = 1000; // past the tutorial
        new GameObject("TutorialLogic").AddComponent<TutorialLogic>().assetName = "Configs/Tutorial";
        new GameObject("AudioManagerSpawner").AddComponent<AudioManagerSpawner>();
        new GameObject("BuildVersionsConfig").AddComponent<BuildVersionsConfig>();
        new Cards.Networking.CardsController();
        var deck = PlayerProfile.Instance.CurrentHero.deck;
        CardCollection.RemoveUnitCard(deck, 0); // two cards of the pool out of the deck
        CardCollection.RemoveUnitCard(deck, 0);
        Player.MenuScenes.CardsCollection();
        EngineLoop.RunFrame();
        var panel = Object.FindObjectOfType<CollectionCardsPanel>();
        var slot = ((CardViewItem[])Get(panel, "_unitSlots"))[5];
        int replaced = slot.Id;
        // These are unit tiles whose cards are not in the deck. There are at least two, because
        // two units were removed above.
        var tiles = ((CardsTileView)Get(panel, "_cardsTileView")).GetComponentsInChildren<CardViewItem>()
            .Where(t => t.Card.cardType == CardType.Unit && !CardCollection.Contain(deck, t.Id)).ToArray();
        var tile = tiles[0];
        int dragged = tile.Id;
        // The tile and the slot are turned into screen points, where the touches below act.
        Vector2 from = Camera.main.WorldToScreenPoint(tile.transform.position), to = Camera.main.WorldToScreenPoint(slot.transform.position);

        // The press marks the tile. Then four frames each feed one touch: it begins, moves 60
        // pixels sideways, moves over the slot and ends there.
        tile.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = from });
        foreach (var (at, phase) in new[] { (from, TouchPhase.Began), (from + new Vector2(60f, 0f), TouchPhase.Moved), (to, TouchPhase.Moved), (to, TouchPhase.Ended) })
        {
            Input.touches = new[] { new Touch { position = at, phase = phase } };
            EngineLoop.RunFrame();
        }
        // Clearing the touches makes the frames that follow see no finger.
        Input.touches = new Touch[0];
        // A second tile is pressed while the dragged card is still moving into the slot.
        tiles[1].OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = from });
        EngineLoop.RunFrames(10); // the card's move into the slot

        // The slot shows the dragged card, which joins the deck, while the slot's former card and
        // the second pressed tile stay out.
        Assert.Equal(dragged, slot.Id);
        Assert.True(CardCollection.Contain(deck, dragged));
        Assert.False(CardCollection.Contain(deck, replaced));
        Assert.False(CardCollection.Contain(deck, tiles[1].Id));
    }

    /// <summary>
    /// When the chest of the first of two battle chest slots leaves the profile, the chests move up a slot; a tap on the
    /// slot left empty opens no chest window.
    /// </summary>
    [Fact]
    public void ATapOnAnEmptiedBattleChestSlotOpensNothing()
    {
        TestHost.FreshInstall();
        var data = PlayerProfile.Instance.profileData;
        // Two battle chests, ids 4 and 5, fill the two slots.
        data.activeChests = new[] { 4, 5 }.Select(id => new Chest { chestId = id, chestType = ChestType.Battle }).ToArray();
        var root = new GameObject("Lobby");
        root.SetActive(false);
        var panel = Add<ChestsPanel>(root, "ChestsPanel");
        var skin = Add<ChestSkinChooser>(root, "ChestSkin");
        skin.gameObject.AddComponent<UnityEngine.UI.Image>();
        var slots = Enumerable.Range(0, 2).Select(i => Wire(Add<BattleChestController>(root, "BattleChest" + i),
            ("_chestsPanel", panel), ("_circles", new Sprite[2]), ("_skinChooser", skin))).ToArray();
        Wire(panel, ("_battleChestControllers", slots));
        // The window starts inactive, so its state at the end shows whether the tap opened it.
        var window = Wire(Add<ChestSettingsPanel>(root, "ChestSettingsPanel", false));
        root.AddComponent<WindowsManager>();
        root.SetActive(true);
        EngineLoop.RunFrame();

        // Dropping chest 4 and refreshing moves chest 5 into slot 0 and leaves slot 1 empty; slot
        // 1 is then tapped.
        data.activeChests = data.activeChests.Skip(1).ToArray();
        panel.RefreshOpenChestButtons();
        slots[1].OnClick();

        Assert.Equal(5, slots[0].Id);
        Assert.False(window.gameObject.activeSelf);
    }
}
