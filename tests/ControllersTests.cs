using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cards;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Model;
using Cards.Networking;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Player.SceneObjects;

/// <summary>
/// The profile's actions through the project's controllers and screens, against the server stand-in in this process,
/// after the Player's start has loaded the account, profile and balance.
/// </summary>
/// <summary>One start of the Player against the server stand-in in this process, shared by the tests of the class.</summary>
public sealed class ControllersSession : IDisposable
{
    readonly TestHost.Session _session = new TestHost.Session("controllers");
    public string ProfilePath => _session.ProfilePath;
    public readonly StringWriter Log = new StringWriter();
    readonly TextWriter _console = Console.Out;

    public ControllersSession()
    {
        Console.SetOut(Log);
        Player.MenuScenes.Register();
        Player.Program.Start();
        if (!EngineLoop.RunUntil(Player.Program.Targets["loading"], 900))
        {
            Dispose();
            throw new TimeoutException("The start did not finish loading");
        }
        // The tests play past the tutorial: its end is saved on the server as the last step.
        TutorialLogic.TerminateTutorial();
        EngineLoop.RunFrames(10);
        // The chests, their window and the cheats are the Lobby's, which the menu's Fight button opens.
        ((UnityEngine.UI.Button)Get(UnityEngine.Object.FindObjectOfType<Cards.UI.MainMenuCanvasFiller>(), "_fightButton")).onClick.Invoke();
        if (!EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<ChestsPanel>() != null, 900))
        {
            Dispose();
            throw new TimeoutException("The Lobby did not open");
        }
        EngineLoop.RunFrames(10);
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        // The next start in this process begins with no account, as a fresh install does.
        _session.Dispose();
    }
}

/// <summary>
/// The profile's actions through the project's controllers and screens, against the server stand-in in this process,
/// after the Player's start has loaded the account, profile and balance.
/// </summary>
[Collection("EngineLoop")]
public class ControllersTests : IClassFixture<ControllersSession>
{
    readonly ControllersSession _session;
    StringWriter _log => _session.Log;

    public ControllersTests(ControllersSession session)
    {
        _session = session;
    }

    static bool Wait(Func<bool> done, int frames = 300) => EngineLoop.RunUntil(done, frames);

    static ProfileData Data => PlayerProfile.Instance.profileData;

    /// <summary>The profile as the server stored it after its last answer.</summary>
    JObject Stored
    {
        get
        {
            // The server may be writing the file this moment.
            for (int i = 0; ; i++)
            {
                try { return (JObject)JObject.Parse(File.ReadAllText(_session.ProfilePath))["profile"]["profileData"]; }
                catch (Exception) when (i < 50) { System.Threading.Thread.Sleep(20); }
            }
        }
    }

    static T Window<T>() where T : BaseWindow => (T)WindowsManager.Instance.GetWindow<T>();

    static BattleChestController Slot(Chest chest) => ((BattleChestController[])Get(ChestsPanel.Instance, "_battleChestControllers")).Single(s => s.Id == chest.chestId);

    static int Price(Chest chest) => int.Parse(Text(Slot(chest), "_priceText"));

    Chest GenerateBattleChest()
    {
        int count = Data.activeChests.Length;
        UnityEngine.Object.FindObjectOfType<CheatsController>(true).GenerateBattleChest();
        Assert.True(Wait(() => Data.activeChests.Length == count + 1));
        ChestsPanel.Instance.RefreshOpenChestButtons();
        return Data.activeChests.Last();
    }

    /// <summary>A tap on the chest's slot opens the chest window; its buttons as a tap presses them.</summary>
    static void Tap(Chest chest) => Slot(chest).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

    static void Press(string button) => Player.ChestsObjects.Press(Window<ChestSettingsPanel>(), button);

    /// <summary>
    /// A battle chest from the cheat, started from its window; the ad that would shorten it never loads; the ad's
    /// reward moves its start AdsTimeDecr earlier on both sides and its price (a gem per MilisecondsForGem left, plus one)
    /// falls with it; opened at once, the server takes the gems the slot showed and the open-chest window credits the content
    /// and shows its cards one by one.
    /// </summary>
    [Fact]
    public void BattleChestStartsShortensByAdAndOpensForTheGemsItShows()
    {
        var chest = GenerateBattleChest();
        Assert.Equal(State.Closed, Slot(chest).CurrentState);

        Tap(chest);
        Press("_openButton");
        Assert.True(Wait(() => Data.activeChests.Single(c => c.chestId == chest.chestId).startOpeningTime > 0));
        chest = Data.activeChests.Single(c => c.chestId == chest.chestId);
        Assert.Equal(State.Opening, Slot(chest).CurrentState);

        double started = chest.startOpeningTime;
        Assert.True(Window<ChestSettingsPanel>().gameObject.activeSelf);
        Press("_videoButton");
        EngineLoop.RunFrames(10);
        Assert.False(GoogleMobileAds.Api.RewardBasedVideoAd.Instance.IsLoaded());
        Assert.Equal(started, chest.startOpeningTime);

        int before = Price(chest);
        bool rewarded = false;
        ChestController.Instance.DecreaseOpeningTime(chest, () => rewarded = true);
        Assert.True(Wait(() => rewarded));
        ChestsPanel.Instance.UpdateChests();
        var config = BalanceInfo.chestsBalanceData.ChestsConfig;
        int cut = (int)(config.adsTimeDecr / config.milisecondsForGem);
        Assert.InRange(before - Price(chest), cut - 1, cut + 1);
        Assert.Equal((double)Stored["activeChests"].Single(c => (int)c["chestId"] == chest.chestId)["startOpeningTime"], chest.startOpeningTime);
        Assert.True(Data.videoAdsWatchedToday >= 1);

        var storedBefore = Stored;
        int shown = Price(chest), crystals = (int)storedBefore["crystals"], gold = (int)storedBefore["gold"];
        int clientCrystals = Data.crystals, clientGold = Data.gold;
        Tap(chest);
        Press("_openButton");
        Assert.True(Wait(() => Data.activeChests.All(c => c.chestId != chest.chestId)));
        EngineLoop.RunFrames(5);
        var stored = Stored;
        // The client's gems follow the server's at once: both fall by the price the slot showed, less the chest's own gems.
        var settings = BalanceInfo.chestsBalanceData.GetChestSettings(chest.settingsId);
        Assert.Equal((int)stored["crystals"] - crystals, Data.crystals - clientCrystals);
        Assert.InRange(crystals - (int)stored["crystals"], shown - 1 - settings.crystalMax, shown - settings.crystalMin);
        Assert.Equal((int)stored["gold"] - gold, Data.gold - clientGold);
        Assert.True(Data.gold > clientGold);

        // Its first card opened (as the card's CardEvent tells) as soon as it shows: OK stays hidden, the next card shows.
        var open = Window<Cards.UI.OpenChestPanel>();
        var cards = (Transform[])Get(open, "_cardsTransforms");
        Assert.True(Wait(() => cards[0].gameObject.activeSelf));
        open.CardWasOpened();
        Assert.False(((GameObject)Get(open, "_okButton")).activeSelf);
        Assert.True(Wait(() => cards[1].gameObject.activeSelf, 30));
    }

    /// <summary>
    /// The other chests: a chest slot bought for gems, the simple chest, the winner chest after the cheat's wins, the
    /// season chest, a shop chest for gems and the campaign chest with nothing won; each lands in the profile.
    /// </summary>
    [Fact]
    public void SlotSimpleWinnerSeasonDonateAndCampaignChests()
    {
        int slots = Data.chestsSlotsCount, crystals = Data.crystals;
        bool unlocked = false;
        ChestController.Instance.BuyChestSlot(() => unlocked = true);
        Assert.True(Wait(() => unlocked));
        Assert.Equal(slots + 1, Data.chestsSlotsCount);
        Assert.Equal(crystals - BalanceInfo.chestsBalanceData.ChestsConfig.unlockChestSlot, Data.crystals);

        int gold = Data.gold;
        ChestController.Instance.OpenSimpleChest();
        Assert.True(Wait(() => Data.gold > gold));
        Assert.Contains(Data.activeChests, c => c.chestType == ChestType.Simple && c.startOpeningTime > 0);

        UnityEngine.Object.FindObjectOfType<CheatsController>(true).WinBattles();
        Assert.True(Wait(() => Data.winsCount >= BalanceInfo.chestsBalanceData.ChestsConfig.winsToUnlock));
        ChestController.Instance.OpenChest(NetworkManager.Instance.OpenWinnerChest(), ChestType.Winner);
        Assert.True(Wait(() => Data.winsCount == 0 && Data.winnerChestResetTimestamp > 0));

        ChestController.Instance.GetSeasonChestTime();
        Assert.True(Wait(() => (double)Stored["lastOpenedSeasonChest"] > 0));
        Assert.True(ChestController.Instance.SeasonChestTime > 0);

        // The shop's gem chest: the server takes its price, the open-chest window credits the content less it, so client
        // and server change by the same amount.
        var donate = BalanceInfo.chestsBalanceData.GetChestData(ChestType.Donate, Data.currentLeague);
        int stored = (int)Stored["crystals"], client = Data.crystals;
        ChestController.Instance.OpenChest(NetworkManager.Instance.OpenDonateChest(ChestType.Donate, donate.chestID), ChestType.Donate);
        Assert.True(Wait(() => Data.crystals != client));
        Assert.Equal(stored - (int)Stored["crystals"], client - Data.crystals);

        gold = Data.gold;
        ChestController.Instance.OpenChest(NetworkManager.Instance.GetCampaignChest(), ChestType.Campaign);
        EngineLoop.RunFrames(30);
        Assert.Equal(gold, Data.gold);
    }

    /// <summary>
    /// Gold for gems in the shop's chest window (as a tap on a shop item shows it), bought by its button: the client's
    /// gems end where the server's do.
    /// </summary>
    [Fact]
    public void ShopChestWindowBuysForGemsAsTheServerDoes()
    {
        int crystals = Data.crystals;
        UnityEngine.Object.FindObjectOfType<CheatsController>(true).GetGemsAndGold();
        Assert.True(Wait(() => Data.crystals > crystals));

        crystals = Data.crystals;
        WindowsManager.Instance.ShowWindow<ChestSettingsPanel>(BalanceInfo.chestsBalanceData.GetChestData(ChestType.SimplyGold, Data.currentLeague));
        Press("_openButton");
        Assert.True(Wait(() => Data.crystals < crystals));
        Assert.Equal((int)Stored["crystals"], Data.crystals);
    }

    /// <summary>
    /// The deck's limits (8 units; 2 spells below league 20), a card out of the deck and back in, the hero changed:
    /// the server's stored deck follows each move and refuses what the limits forbid.
    /// </summary>
    [Fact]
    public void DeckMovesKeepTheirLimits()
    {
        JArray Deck(string list) => (JArray)Stored["heroes"][(int)Stored["currentHeroNum"]]["deck"][list];
        var hero = PlayerProfile.Instance.CurrentHero;
        Assert.Equal(CardCollection.FULL_DECK_SIZE, hero.deck.UnitCards.Length);
        int spare = Data.cardPool.SpellCards.Select(c => c.id).First(id => hero.deck.SpellCards.All(c => c.id != id));

        CardsController.Instance.MoveCardToDeck(spare);
        CardsController.Instance.MoveCardToDeck(Data.cardPool.UnitCards.First().id);
        EngineLoop.RunFrames(30);
        Assert.Equal(hero.deck.SpellCards.Length, Deck("SpellCards").Count);
        Assert.Equal(CardCollection.FULL_DECK_SIZE, Deck("UnitCards").Count);

        int unit = hero.deck.UnitCards[0].id;
        CardsController.Instance.MoveCardFromDeck(unit);
        Assert.True(Wait(() => Deck("UnitCards").All(c => (int)c["id"] != unit)));
        CardsController.Instance.MoveCardToDeck(unit);
        Assert.True(Wait(() => Deck("UnitCards").Any(c => (int)c["id"] == unit)));

        Data.currentHeroNum = 1;
        NetworkManager.Instance.ChangeHero(1).Subscribe(_ => { });
        Assert.True(Wait(() => (int)Stored["currentHeroNum"] == 1));
    }

    /// <summary>
    /// A card upgraded is that card one level up for the balance's price of the next level; without the copies the
    /// next level needs the server refuses and the controller reports nothing; no hero rises without card upgrades.
    /// </summary>
    [Fact]
    public void UpgradeCardCostsTheNextLevelsPrice()
    {
        var card = Data.cardPool.SpellCards.First(c => c.rarity == CardRarity.Epic);
        int price = BalanceInfo.upgradeCostsBalanceData.GetPrice(card.level + 1, card.rarity, card.cardType);
        Assert.True(BalanceInfo.upgradeCostsBalanceData.GetCount(card.level + 1, card.rarity, card.cardType) <= card.cardCount);
        int gold = (int)Stored["gold"];
        var results = new List<(int id, int level)>();

        CardsController.Instance.UpgradeCard(card.id, (id, level) => results.Add((id, level)));
        Assert.True(Wait(() => results.Count == 1));
        Assert.Equal((card.id, card.level + 1), results[0]);
        Assert.Equal(gold - price, (int)Stored["gold"]);

        // The next level's copies: refused without them (the copies chests gave may cover them).
        var stored = Stored["cardPool"]["SpellCards"].Single(c => (int)c["id"] == card.id);
        bool enough = (int)stored["cardCount"] >= BalanceInfo.upgradeCostsBalanceData.GetCount(card.level + 2, card.rarity, card.cardType);
        CardsController.Instance.UpgradeCard(card.id, (id, level) => results.Add((id, level)));
        var heroes = new List<int>();
        CardsController.Instance.TryUpgradeHeros(heroes.Add);
        EngineLoop.RunFrames(30);
        Assert.Equal(enough ? 2 : 1, results.Count);
        Assert.Empty(heroes);
        Assert.All(Data.heroes, h => Assert.Equal(1, h.level));
    }

    /// <summary>Nickname, the tutorial's end saved (at the start), rate-the-game and the gold-and-gems cheat: each answer lands in the profile.</summary>
    [Fact]
    public void NicknameTutorialStepRatingAndCheatGold()
    {
        var nickname = Window<NicknamePanel>();
        WindowsManager.Instance.ShowWindow<NicknamePanel>();
        nickname.OnEndEdit("Tester");
        Assert.True(Wait(() => Data.name == "Tester"));
        Assert.All(Data.heroes, h => Assert.Equal("Tester", h.name));
        nickname.OnEndEdit("abc");
        Assert.Equal("Tester", (string)Stored["name"]);

        Assert.False(TutorialLogic.IsTutorial);
        Assert.Equal(Data.currentTutorialStep, (int)Stored["currentTutorialStep"]);

        var rate = RateTheGamePanel.Instance;
        rate.TryToShow(true);
        rate.StarChoosen(5);
        Assert.True(Wait(() => Data.dontShowRateTheGameFrame));

        int gold = Data.gold, crystals = Data.crystals;
        UnityEngine.Object.FindObjectOfType<CheatsController>(true).GetGemsAndGold();
        Assert.True(Wait(() => Data.gold > gold));
        Assert.Equal((int)Stored["gold"], Data.gold);
        Assert.Equal((int)Stored["crystals"], Data.crystals);
    }

    /// <summary>A store product bought ends unpaid, in the store's failure callback and the purchase-failed alert; the server never sells it for gems.</summary>
    [Fact]
    public void PurchaseEndsUnpaid()
    {
        Assert.True(Wait(() => Purchaser.Instance.IsInitialized()));
        var pack = BalanceInfo.chestsBalanceData.GetChestDataAll(ChestType.SimplyCrystals, Data.currentLeague).First(c => !string.IsNullOrEmpty(c.iapId));
        Assert.True(Purchaser.Instance.HasPurchase(pack.iapId));
        int crystals = (int)Stored["crystals"];

        Purchaser.Instance.BuyProductID(pack.iapId);
        Assert.True(Wait(() => _log.ToString().Contains("OnPurchaseFailed")));
        ChestController.Instance.OpenChest(NetworkManager.Instance.OpenDonateChest(ChestType.SimplyCrystals, pack.chestID), ChestType.SimplyCrystals);
        EngineLoop.RunFrames(30);
        Assert.Equal(crystals, (int)Stored["crystals"]);
        Assert.False(Data.firstCrystalsPurchaseBought);
    }

    /// <summary>Every chapter of the campaigns' data makes an opponent: its deck from the chapter's cards, its level and hp from the player's hero.</summary>
    [Fact]
    public void EveryCampaignChapterMakesAnOpponent()
    {
        CampaignController.campaignsData = Resources.Load<CampaignsData>("Configs/CampaignsData");
        var hero = PlayerProfile.Instance.CurrentHero;
        foreach (var campaign in CampaignController.campaignsData.campaigns)
        {
            for (int i = 0; i < campaign.chapters.Length; i++)
            {
                var chapter = campaign.chapters[i];
                var opponent = CampaignController.GetOpponentForCampaign(campaign.campaignId, i, hero.level, hero.deck);
                Assert.Equal(chapter.opponent.cards.Length, opponent.deck.UnitCards.Length + opponent.deck.SpellCards.Length);
                Assert.Equal(chapter.opponent.hp + opponent.level * 5, opponent.baseHp);
                Assert.Equal(chapter.opponent.heroAbilitiesData.Length, opponent.abilities.Count);
            }
        }
    }
}
