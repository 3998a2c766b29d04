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
[Collection("EngineLoop")]
public class ControllersTests : IDisposable
{
    readonly string _profilePath = Path.Combine(Path.GetTempPath(), "controllers-tests-" + Guid.NewGuid().ToString("N") + ".json");
    readonly IDisposable _server;
    readonly List<string> _log = new List<string>();

    public ControllersTests()
    {
        _server = GameServer.GameServerHost.Start(8000, _profilePath);
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        Application.logMessageReceived += OnLog;
        Player.Program.Start();
        if (!Wait(() => GlobalController.Instance != null && GlobalController.Instance.loadingFinished, 900))
        {
            Dispose();
            throw new TimeoutException("The start did not finish loading");
        }
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        _server.Dispose();
        EngineLoop.Pace = 0;
        EngineLoop.Reset();
        File.Delete(_profilePath);
    }

    void OnLog(string message, string stackTrace, LogType type) => _log.Add(message);

    static bool Wait(Func<bool> done, int frames = 300) => EngineLoop.RunUntil(done, frames);

    static ProfileData Data => PlayerProfile.Instance.profileData;

    /// <summary>The profile as the server stored it after its last answer.</summary>
    JObject Stored => (JObject)JObject.Parse(File.ReadAllText(_profilePath))["profile"]["profileData"];

    static T Window<T>() where T : BaseWindow => (T)WindowsManager.Instance.GetWindow<T>();

    static BattleChestController Slot(int i) => ((BattleChestController[])Get(ChestsPanel.Instance, "_battleChestControllers"))[i];

    Chest GenerateBattleChest()
    {
        int count = Data.activeChests.Length;
        UnityEngine.Object.FindObjectOfType<CheatsController>().GenerateBattleChest();
        Assert.True(Wait(() => Data.activeChests.Length == count + 1));
        ChestsPanel.Instance.RefreshOpenChestButtons();
        return Data.activeChests.Last();
    }

    /// <summary>
    /// A battle chest from the cheat, started from its slot's window, the ad that would shorten it (none loads), then
    /// opened at once: the server takes the gems the slot showed, and the open-chest window credits the content.
    /// </summary>
    [Fact]
    public void BattleChestStartsWaitsForNoAdAndOpensForTheGemsItShows()
    {
        var chest = GenerateBattleChest();
        Assert.Equal(State.Closed, Slot(0).CurrentState);

        Slot(0).OnClick();
        Window<ChestSettingsPanel>().StartOpen();
        Assert.True(Wait(() => Data.activeChests.Single(c => c.chestId == chest.chestId).startOpeningTime > 0));
        Assert.Equal(State.Opening, Slot(0).CurrentState);

        double started = Data.activeChests.Single(c => c.chestId == chest.chestId).startOpeningTime;
        Window<ChestSettingsPanel>().DecreaseTimeByVideo();
        EngineLoop.RunFrames(10);
        Assert.Contains(_log, m => m.Contains("HandleRewardBasedVideoFailedToLoad"));
        Assert.Equal(started, Data.activeChests.Single(c => c.chestId == chest.chestId).startOpeningTime);

        int shown = int.Parse(((TMPro.TMP_Text)Get(Slot(0), "_priceText")).text);
        int crystals = (int)Stored["crystals"], gold = Data.gold;
        Slot(0).OnClick();
        Window<ChestSettingsPanel>().StartOpen();
        Assert.True(Wait(() => Data.activeChests.All(c => c.chestId != chest.chestId)));
        Assert.Equal(State.Free, Slot(0).CurrentState);
        var content = Stored;
        Assert.InRange(crystals - (int)content["crystals"], shown - 1, shown);
        Assert.True(Data.gold > gold);
    }

    /// <summary>
    /// An opening chest's time: an ad's reward moves its start AdsTimeDecr earlier on both sides, and the price falls
    /// with it (one gem per MilisecondsForGem left, plus one).
    /// </summary>
    [Fact]
    public void AdRewardShortensTheOpeningAndItsPrice()
    {
        var chest = GenerateBattleChest();
        ChestController.Instance.StartOpeningBattleChest(chest.chestId);
        Assert.True(Wait(() => Data.activeChests.Single(c => c.chestId == chest.chestId).startOpeningTime > 0));
        ChestsPanel.Instance.UpdateChests();
        int before = int.Parse(((TMPro.TMP_Text)Get(Slot(0), "_priceText")).text);

        bool rewarded = false;
        ChestController.Instance.DecreaseOpeningTime(Data.activeChests.Single(c => c.chestId == chest.chestId), () => rewarded = true);
        Assert.True(Wait(() => rewarded));
        ChestsPanel.Instance.UpdateChests();

        var config = BalanceInfo.chestsBalanceData.ChestsConfig;
        int after = int.Parse(((TMPro.TMP_Text)Get(Slot(0), "_priceText")).text);
        Assert.Equal(1, Data.videoAdsWatchedToday);
        Assert.Equal((double)Stored["activeChests"].Single(c => (int)c["chestId"] == chest.chestId)["startOpeningTime"],
            Data.activeChests.Single(c => c.chestId == chest.chestId).startOpeningTime);
        Assert.InRange(before - after, (int)(config.adsTimeDecr / config.milisecondsForGem) - 1, (int)(config.adsTimeDecr / config.milisecondsForGem) + 1);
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

        UnityEngine.Object.FindObjectOfType<CheatsController>().WinBattles();
        Assert.True(Wait(() => Data.winsCount >= BalanceInfo.chestsBalanceData.ChestsConfig.winsToUnlock));
        ChestController.Instance.OpenChest(NetworkManager.Instance.OpenWinnerChest(), ChestType.Winner);
        Assert.True(Wait(() => Data.winsCount == 0 && Data.winnerChestResetTimestamp > 0));

        ChestController.Instance.GetSeasonChestTime();
        Assert.True(Wait(() => (double)Stored["lastOpenedSeasonChest"] > 0));
        Assert.True(ChestController.Instance.SeasonChestTime > 0);

        // The shop's gem chest: the server takes its price, the open-chest window credits the content.
        var donate = BalanceInfo.chestsBalanceData.GetChestData(ChestType.Donate, Data.currentLeague);
        int stored = (int)Stored["crystals"], client = Data.crystals;
        ChestController.Instance.OpenChest(NetworkManager.Instance.OpenDonateChest(ChestType.Donate, donate.chestID), ChestType.Donate);
        Assert.True(Wait(() => (int)Stored["crystals"] != stored || Data.gold != gold));
        EngineLoop.RunFrames(5);
        Assert.Equal(donate.crystalPrice, (stored - (int)Stored["crystals"]) - (client - Data.crystals));

        gold = Data.gold;
        ChestController.Instance.OpenChest(NetworkManager.Instance.GetCampaignChest(), ChestType.Campaign);
        EngineLoop.RunFrames(30);
        Assert.Equal(gold, Data.gold);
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

        CardsController.Instance.UpgradeCard(card.id, (id, level) => results.Add((id, level)));
        var heroes = new List<int>();
        CardsController.Instance.TryUpgradeHeros(heroes.Add);
        EngineLoop.RunFrames(30);
        Assert.Single(results);
        Assert.Empty(heroes);
        Assert.All(Data.heroes, h => Assert.Equal(1, h.level));
    }

    /// <summary>Nickname, tutorial step, rate-the-game and the gold-and-gems cheat: each answer lands in the profile.</summary>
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

        NetworkManager.Instance.SaveTutorialStep(5).Subscribe(_ => { });
        Assert.True(Wait(() => (int)Stored["currentTutorialStep"] == 5));

        var rate = RateTheGamePanel.Instance;
        rate.StarChoosen(5);
        rate.Close();
        Assert.True(Wait(() => Data.dontShowRateTheGameFrame));

        int gold = Data.gold, crystals = Data.crystals;
        UnityEngine.Object.FindObjectOfType<CheatsController>().GetGemsAndGold();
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
        Assert.True(Wait(() => _log.Any(m => m.Contains("OnPurchaseFailed"))));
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
