// Part of the game server's stand-in: the account, the one stored profile (PlayerProfile's JSON shape,
// enums as numbers as JsonUtility writes them) and every action, each answered with the fields its
// caller in src/ reads. A refused action answers 400 with the same shape plus "error" (its callers act on 200 only),
// but a refused name: NicknamePanel reads a 200 without "name" as the refusal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class GameRules
    {
        const int Battle = 1, BattleSuper = 2, Winner = 3, Season = 5, SimplyCrystals = 7, Campaign = 8, Simple = 0;
        const int FullDeckSize = 8, MaxHeroLevel = 15, HeroHpPerLevel = 5;
        const string Invalid = "Invalid action";

        public readonly string ProfilePath;
        public readonly Balance Balance;
        readonly Random _random = new Random();
        readonly JObject _state;

        public GameRules(string profilePath, string balancePath)
        {
            ProfilePath = profilePath;
            Balance = new Balance(balancePath);
            _state = File.Exists(profilePath) ? JObject.Parse(File.ReadAllText(profilePath)) : new JObject();
        }

        JObject Account => _state["account"] as JObject;
        JObject Profile => _state["profile"] as JObject;
        JObject PD => Profile["profileData"] as JObject;
        JArray Heroes => (JArray)PD["heroes"];
        JArray Active => (JArray)PD["activeChests"];
        JObject Pool => (JObject)PD["cardPool"];
        JObject CurrentHero => (JObject)Heroes[(int)PD["currentHeroNum"]];

        public static double Now() => Math.Floor((DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds);

        public void Save()
        {
            if (Profile != null)
            {
                int rating = (int)PD["selfRating"];
                PD["currentLeague"] = League(rating);
                Profile["rating"] = rating;
                Profile["publicProfileData"] = new JObject { ["name"] = PD["name"], ["level"] = PD["level"], ["currentHero"] = CurrentHero.DeepClone() };
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(ProfilePath));
            Directory.CreateDirectory(dir);
            File.WriteAllText(ProfilePath, _state.ToString());
        }

        public bool IsSession(string unicorn) => !string.IsNullOrEmpty(unicorn) && Account != null && (string)Account["unicorn"] == unicorn;

        public int LastSeq(string unicorn) => IsSession(unicorn) ? (int?)_state["lastSeq"] ?? -1 : -1;

        public void SetLastSeq(int seq) => _state["lastSeq"] = seq;

        /// <summary>The known id with its secret opens a new session; an empty id makes a new account (with no profile yet); any other id is refused.</summary>
        public (int, string) GetAccount(string id, string secret)
        {
            var account = Account;
            if (!string.IsNullOrEmpty(id))
            {
                // GlobalController starts over with a fresh account on this answer.
                if (account == null || id != (string)account["gClientId"] || secret != (string)account["gClientSecret"])
                    return (400, GameServerHost.Error(400, "Invalid gClientId and/or gClientSecret"));
            }
            else
            {
                account = new JObject { ["gClientId"] = NewId(), ["gClientSecret"] = NewId() };
                _state["account"] = account;
                _state["profile"] = null;
                _state["battle"] = null;
                _state["campaignChest"] = null;
            }
            account["unicorn"] = NewId();
            _state["lastSeq"] = -1;
            return (200, account.ToString(Formatting.None));
        }

        static string NewId() => Guid.NewGuid().ToString("N");

        public (int, string) Act(string action, Args a)
        {
            if (action == "profile.createProfile" || action == "profileAct.createNewProfileData" || action == "profileAct.cheatCode_resetProfile")
            {
                CreateProfile();
                return Ok(Profile);
            }
            if (Profile == null)
            {
                // GlobalController asks for a new account and creates the profile on this answer.
                if (action == "profile.getProfile") return (400, GameServerHost.Error(400, "You do not have a profile"));
                CreateProfile();
            }

            switch (action)
            {
                case "profile.getProfile": return Ok(Profile);
                case "profileAct.doReadProfile": CloseBattleByLastModel(); return Ok(Profile);
                case "profile.getPublicProfile": return Ok(new JObject { ["humanId"] = Profile["humanId"], ["publicProfileData"] = Profile["publicProfileData"] });
                case "profileAct.getRating": return Ok(new JObject { ["rating"] = PD["selfRating"] });
                case "profileAct.setZeroRating": if ((int)PD["selfRating"] < 0) PD["selfRating"] = 0; return Ok(new JObject { ["rating"] = PD["selfRating"] });
                case "profileAct.cheatCode_setRating": PD["selfRating"] = a.Int("rating"); MaxRating(); return Ok(new JObject { ["rating"] = PD["selfRating"] });

                case "profileAct.startOpeningBattleChest": return StartOpening(a.Int("chestId"));
                case "profileAct.decreaseOpeningTime": return DecreaseOpeningTime(a.Int("chestId"));
                case "profileAct.openBattleChest": return OpenBattleChest(a.Int("chestId"), false);
                case "profileAct.openBattleChestInstantly": return OpenBattleChest(a.Int("chestId"), true);
                case "profileAct.openWinnerChest": return OpenWinnerChest();
                case "profileAct.openSeasonChest": return OpenSeasonChest();
                case "profileAct.getSeasonChestTime": return Ok(new JObject { ["time"] = SeasonStart() - Balance.Dbl(Balance.Config, "OffsetSeasonChest") + Balance.Dbl(Balance.Config, "ReloadSeasonChest") });
                case "profileAct.openDonateChest": return OpenDonateChest(a.Int("chestId", -1), Balance.EnumIndex(a.Get("chestType"), Balance.ChestTypes, 4));
                case "profileAct.openSimpleChest": return OpenSimpleChest();
                case "profileAct.getLastCampaignChest": return GetCampaignChest();
                case "profileAct.buyChestSlot": return BuyChestSlot();
                case "profileAct.clearAllChests": PD["activeChests"] = new JArray(Active.Where(c => (int)c["chestType"] == Simple)); return Ok(new JObject { ["activeChests"] = Active });
                case "profileAct.validateIAPReceipt": return Ok(new JObject { ["isValid"] = false });

                case "profileAct.changeHero": return ChangeHero(a.Int("heroNum", -1));
                case "profileAct.moveCardToDeck": return MoveCardToDeck(a.Int("cardId", -1));
                case "profileAct.moveCardFromDeck": return MoveCardFromDeck(a.Int("cardId", -1));
                case "profileAct.upgradeCard": return UpgradeCard(a.Int("cardId", -1));
                case "profileAct.tryUpgradeHeros": return TryUpgradeHeroes();
                case "profileAct.saveTutorialStep":
                    PD["currentTutorialStep"] = Math.Max((int)PD["currentTutorialStep"], a.Int("step"));
                    return Ok(new JObject { ["currentTutorialStep"] = PD["currentTutorialStep"] });
                case "profileAct.setNewName": return SetNewName(a.Str("name"));
                case "profileAct.disableBeginnerOffer": PD["beginnerOfferBought"] = true; return Ok(new JObject { ["beginnerOfferBought"] = true });
                case "profileAct.disableRateTheGameFrame":
                    bool fully = a.Bool("rated") || a.Bool("fully");
                    if (fully) PD["dontShowRateTheGameFrame"] = true;
                    else PD["rateTheGameFrameHiddenTs"] = Now();
                    return Ok(new JObject { ["fully"] = fully, ["now"] = Now() });

                case "profileAct.cheatCode_generateBattleChest":
                    var chest = NewChest(Balance.EnumIndex(a.Get("chestType"), Balance.ChestTypes, Battle) == BattleSuper ? BattleSuper : Battle);
                    Active.Add(chest);
                    return Ok(new JObject { ["chest"] = chest });
                case "profileAct.cheatCode_winBattles":
                    PD["winsCount"] = (int)PD["winsCount"] + 10;
                    Profile["battles"] = (int)Profile["battles"] + 10;
                    PD["selfRating"] = (int)PD["selfRating"] + 10;
                    MaxRating();
                    return Ok(new JObject { ["winsCount"] = PD["winsCount"], ["selfRating"] = PD["selfRating"] });
                case "profileAct.cheatCode_addGemsAndGold":
                    PD["gold"] = (int)PD["gold"] + 1000;
                    PD["crystals"] = (int)PD["crystals"] + 100;
                    return Ok(new JObject { ["gold"] = 1000, ["crystals"] = 100 });

                case "profileAct.getTestOpponent": return GetTestOpponent(a);
                case "profileAct.sendTestCommand":
                    if (OpenBattle == null) return Ok(new JObject { ["error"] = "No PVE battling" });
                    OpenBattle["commands"] = (int)OpenBattle["commands"] + 1;
                    return Ok(new JObject { ["result"] = "Command successfully processed" });
                case "profileAct.requestModelVerificationTest": return VerifyModel(a.Body);
                case "profileAct.surrenderTest":
                case "surrender":
                case "profileAct.autoWinTest":
                    if (OpenBattle == null) return Ok(new JObject { ["error"] = "No PVE battling" });
                    bool win = action == "profileAct.autoWinTest" || a.Bool("autoWin");
                    RecordBattle(win);
                    return Ok(new JObject { ["result"] = win ? "Autowin accepted" : "Autodefeat accepted" });
            }
            return (404, GameServerHost.Error(404, "Unknown action " + action));
        }

        static (int, string) Ok(JToken json) => (200, json.ToString(Formatting.None));

        static (int, string) Refuse(JObject shape, string why = Invalid)
        {
            shape["error"] = why;
            return (400, shape.ToString(Formatting.None));
        }

        #region profile

        // The client's own starting profile (PlayerProfile.SetDefault): the two tutorial heroes and the tutorial deck.
        static readonly (string name, int id, int race, int rarity, int type)[] StartCards =
        {
            ("OrderKnight", 14, 0, 1, 0), ("OrderNun", 18, 0, 0, 0), ("OrderStandardBearer", 17, 0, 0, 0), ("OrderCommanderGirl", 16, 0, 1, 0),
            ("ChaosSoldier", 4, 1, 0, 0), ("ChaosBerserker", 3, 1, 1, 0), ("ChaosCrossbowman", 15, 1, 0, 0), ("NatureScout", 20, 2, 1, 0),
            ("WaveOfLight", 10001, 0, 2, 1), ("Fireball", 10018, 1, 2, 1), ("SummonArcher", 10019, 0, 1, 1),
        };

        static JObject NewCard(string name, int id, int race, int rarity, int type, int level, int count)
        {
            return new JObject { ["name"] = name, ["id"] = id, ["cardRace"] = race, ["rarity"] = rarity, ["level"] = level, ["cardCount"] = count, ["cardType"] = type };
        }

        static JObject Collection(IEnumerable<JObject> cards)
        {
            var list = cards.ToList();
            return new JObject
            {
                ["UnitCards"] = new JArray(list.Where(c => (int)c["cardType"] == 0)),
                ["SpellCards"] = new JArray(list.Where(c => (int)c["cardType"] == 1)),
                ["lastUnitCardId"] = -1, ["secondLastUnitCardId"] = -1, ["thirdLastUnitCardId"] = -1, ["lastSpellCardId"] = -1,
            };
        }

        static JObject NewHero(string name, int id, int hp, int race, JObject deck)
        {
            return new JObject
            {
                ["name"] = name, ["isUnit"] = false, ["id"] = id, ["baseHp"] = hp, ["deck"] = deck, ["hand"] = Collection(new JObject[0]),
                ["currentHp"] = hp, ["spellCount"] = 0, ["race"] = race, ["level"] = 1, ["abilities"] = new JArray(),
            };
        }

        static JObject BlankChest() => new JObject { ["chestId"] = 0, ["settingsId"] = 0, ["league"] = 0, ["chestType"] = 0, ["startOpeningTime"] = 0 };

        void CreateProfile()
        {
            IEnumerable<JObject> Cards(params int[] except) => StartCards.Where(c => !except.Contains(c.id)).Select(c => NewCard(c.name, c.id, c.race, c.rarity, c.type, 1, 1));
            int humanId = ((int?)_state["nextHumanId"] ?? 1);
            _state["nextHumanId"] = humanId + 1;
            var pd = new JObject
            {
                ["name"] = "DefaultHero", ["level"] = 1, ["experience"] = 0,
                ["heroes"] = new JArray(NewHero("HeroOrder", 1, 45, 0, Collection(Cards(10018))), NewHero("HeroChaos", 2, 45, 0, Collection(Cards(10001)))),
                ["currentHeroNum"] = 0, ["gold"] = 1000, ["crystals"] = 100, ["chestsSlotsCount"] = 4,
                ["lastChest"] = BlankChest(), ["activeChests"] = new JArray(), ["cardPool"] = Collection(Cards()),
                ["winnerChestResetTimestamp"] = 0.0, ["lastOpenedSeasonChest"] = 0.0, ["winsCount"] = 0, ["currentLeague"] = League(0),
                ["campaignsProgress"] = new JArray(), ["selfRating"] = 0, ["currentTutorialStep"] = 0, ["beginnerOfferBought"] = false,
                ["firstCrystalsPurchaseBought"] = false, ["maxSelfRating"] = 0, ["videoAdsWatchedToday"] = 0, ["videoAdsResetTimestamp"] = 0.0,
                ["dontShowRateTheGameFrame"] = false, ["rateTheGameFrameHiddenTs"] = 0.0, ["currentSessionWinsCount"] = 0,
            };
            _state["profile"] = new JObject
            {
                ["humanId"] = humanId, ["battles"] = 0, ["clan"] = 0, ["mmr"] = 0, ["rating"] = 0, ["ver"] = 0, ["fb"] = 0, ["vk"] = 0,
                ["profileData"] = pd, ["publicProfileData"] = null,
            };
            _state["battle"] = null;
            _state["campaignChest"] = null;
            // Two simple chests, ready at once (SimpleChestController counts the ready ones).
            Active.Add(NewChest(Simple));
            Active.Add(NewChest(Simple));
            Save();
        }

        /// <summary>MetagameHelper.GetLeague: 4 rating points a league in the 6 lowest leagues, 6 above.</summary>
        public static int League(int selfRating) => 6 * 4 > selfRating ? 25 - selfRating / 4 : 25 - (selfRating + 12) / 6;

        void MaxRating() => PD["maxSelfRating"] = Math.Max((int)PD["maxSelfRating"], (int)PD["selfRating"]);

        (int, string) ChangeHero(int heroNum)
        {
            if (heroNum < 0 || heroNum >= Heroes.Count) return Refuse(new JObject { ["currentHeroNum"] = PD["currentHeroNum"] });
            PD["currentHeroNum"] = heroNum;
            return Ok(new JObject { ["currentHeroNum"] = heroNum });
        }

        (int, string) SetNewName(string name)
        {
            name = name?.Trim();
            if (string.IsNullOrEmpty(name) || name.Length <= 3 || name.Length > 20) return Ok(new JObject { ["error"] = "Wrong name" });
            PD["name"] = name;
            // NicknamePanel gives every hero the player's name too.
            foreach (var hero in Heroes) hero["name"] = name;
            return Ok(new JObject { ["name"] = name });
        }

        #endregion

        #region cards

        static JObject Find(JObject collection, int cardId)
        {
            return ((JArray)collection["UnitCards"]).Concat((JArray)collection["SpellCards"]).OfType<JObject>().FirstOrDefault(c => (int)c["id"] == cardId);
        }

        /// <summary>As OpenChestPanel credits a chest: the pool gets the copies (a new card at level 1), and so does each hero deck already holding the card.</summary>
        void AddCopies(int cardId, int count)
        {
            var card = Find(Pool, cardId);
            if (card == null)
            {
                var info = Balance.Cards().FirstOrDefault(c => c.Id == cardId);
                if (info == null) return;
                card = NewCard(info.Name, info.Id, info.Race, info.Rarity, info.Type, 1, 0);
                ((JArray)Pool[info.Type == 0 ? "UnitCards" : "SpellCards"]).Add(card);
            }
            card["cardCount"] = (int)card["cardCount"] + count;
            foreach (var hero in Heroes)
            {
                var deckCard = Find((JObject)hero["deck"], cardId);
                if (deckCard != null) deckCard["cardCount"] = (int)deckCard["cardCount"] + count;
            }
        }

        /// <summary>Spells a deck may hold: 2 while the best league reached is above 20, 3 above 15, else 4 (CollectionCardsPanel).</summary>
        int SpellLimit()
        {
            int maxLeague = League((int)PD["maxSelfRating"]);
            return maxLeague > 20 ? 2 : maxLeague > 15 ? 3 : 4;
        }

        (int, string) MoveCardToDeck(int cardId)
        {
            var deck = (JObject)CurrentHero["deck"];
            var card = Find(Pool, cardId);
            if (card == null || Find(deck, cardId) != null) return Refuse(new JObject { ["deck"] = deck });
            bool unit = (int)card["cardType"] == 0;
            var list = (JArray)deck[unit ? "UnitCards" : "SpellCards"];
            if (list.Count >= (unit ? FullDeckSize : SpellLimit())) return Refuse(new JObject { ["deck"] = deck });
            list.Add(card.DeepClone());
            return Ok(new JObject { ["deck"] = deck });
        }

        (int, string) MoveCardFromDeck(int cardId)
        {
            var deck = (JObject)CurrentHero["deck"];
            var card = Find(deck, cardId);
            if (card == null) return Refuse(new JObject { ["deck"] = deck });
            card.Remove();
            return Ok(new JObject { ["deck"] = deck });
        }

        /// <summary>
        /// One level up: the upgradeCostBalanceData row of the next level ("Units" or "Spells") gives, by rarity,
        /// the copies spent (Count) and the gold paid (Price), as UpgradeCardPanel reads them. The hero decks'
        /// copies of the card change the same way.
        /// </summary>
        (int, string) UpgradeCard(int cardId)
        {
            var card = Find(Pool, cardId);
            if (card == null) return Refuse(new JObject());
            int level = (int)card["level"] + 1, rarity = (int)card["rarity"];
            var row = Balance.UpgradeRow((int)card["cardType"] == 0 ? "Units" : "Spells", level);
            var prices = Balance.Ints(row?["Price"]);
            var counts = Balance.Ints(row?["Count"]);
            if (row == null || rarity >= prices.Count || rarity >= counts.Count) return Refuse(new JObject { ["card"] = card });
            int price = prices[rarity], count = counts[rarity];
            if ((int)card["cardCount"] < count || (int)PD["gold"] < price) return Refuse(new JObject { ["card"] = card });

            PD["gold"] = (int)PD["gold"] - price;
            foreach (var copy in new[] { card }.Concat(Heroes.Select(h => Find((JObject)h["deck"], cardId)).Where(c => c != null)))
            {
                copy["cardCount"] = (int)copy["cardCount"] - count;
                copy["level"] = level;
            }
            return Ok(new JObject { ["card"] = card, ["gold"] = -price });
        }

        /// <summary>
        /// Each hero rises a level while the "Hero" row of the next level asks for no more card upgrades (Count)
        /// than the pool holds (the sum of its cards' levels above 1), up to level 15; each level adds 5 hp
        /// (as CampaignController's heroes do). Answers the heroes that rose.
        /// </summary>
        (int, string) TryUpgradeHeroes()
        {
            int upgrades = ((JArray)Pool["UnitCards"]).Concat((JArray)Pool["SpellCards"]).Sum(c => (int)c["level"] - 1);
            var risen = new JArray();
            for (int i = 0; i < Heroes.Count; i++)
            {
                var hero = Heroes[i];
                bool rose = false;
                while ((int)hero["level"] < MaxHeroLevel)
                {
                    var row = Balance.UpgradeRow("Hero", (int)hero["level"] + 1);
                    if (row == null || Balance.Num(row, "Count") > upgrades) break;
                    hero["level"] = (int)hero["level"] + 1;
                    hero["baseHp"] = (int)hero["baseHp"] + HeroHpPerLevel;
                    hero["currentHp"] = hero["baseHp"];
                    rose = true;
                }
                if (rose) risen.Add(new JObject { ["heroNum"] = i, ["heroLevel"] = hero["level"], ["heroHp"] = hero["baseHp"] });
            }
            return Ok(risen);
        }

        #endregion

        #region chests

        int Rand(JToken owner, string min, string max)
        {
            int lo = Balance.Num(owner, min), hi = Balance.Num(owner, max);
            return hi <= lo ? lo : _random.Next(lo, hi + 1);
        }

        /// <summary>One of a chest's Settings ids, weighted by each setting's Probability (all equal when none has one).</summary>
        int PickSetting(JObject chestData)
        {
            var ids = Balance.Ints(chestData?["Settings"]);
            if (ids.Count == 0) return 0;
            var weights = ids.Select(id => Math.Max(0, Balance.Dbl(Balance.Settings(id), "Probability"))).ToList();
            double sum = weights.Sum();
            if (sum <= 0) return ids[_random.Next(ids.Count)];
            double roll = _random.NextDouble() * sum;
            for (int i = 0; i < ids.Count; i++)
            {
                roll -= weights[i];
                if (roll < 0) return ids[i];
            }
            return ids[ids.Count - 1];
        }

        JObject NewChest(int chestType)
        {
            int id = (int?)_state["nextChestId"] ?? 1;
            _state["nextChestId"] = id + 1;
            int league = League((int)PD["selfRating"]);
            return new JObject
            {
                ["chestId"] = id, ["settingsId"] = PickSetting(Balance.ChestData(chestType, league)), ["league"] = league,
                ["chestType"] = chestType, ["startOpeningTime"] = 0.0,
            };
        }

        static readonly string[] CountKeys = { "Common", "Rare", "Epic", "Legend" };

        /// <summary>
        /// A lootbox's content: gold and gems within their ranges; per rarity, CountMin..CountMax different cards of
        /// that rarity with CardMin..CardMax copies each; the special cards with their ranges; each lootbox of
        /// LootboxesId rolled in with its own Probability. cardsLevels holds the copies (OpenChestPanel reads it so).
        /// </summary>
        JObject Content(int settingsId)
        {
            int gold = 0, crystals = 0;
            var cards = new Dictionary<int, int>();
            var all = Balance.Cards();
            void Roll(JObject s, int depth)
            {
                if (s == null || depth > 3) return;
                gold += Rand(s, "GoldMin", "GoldMax");
                crystals += Rand(s, "GemsMin", "GemsMax");
                for (int rarity = 0; rarity < CountKeys.Length; rarity++)
                {
                    string k = CountKeys[rarity];
                    var pick = all.Where(c => c.Rarity == rarity).OrderBy(_ => _random.Next()).Take(Rand(s, k + "CountMin", k + "CountMax"));
                    foreach (var c in pick)
                        cards[c.Id] = cards.GetValueOrDefault(c.Id) + Math.Max(1, Rand(s, "Card" + k + "Min", "Card" + k + "Max"));
                }
                var special = Balance.Ints(s["SpecialCardsId"]);
                var mins = Balance.Ints(s["SpecialCardsMin"]);
                var maxs = Balance.Ints(s["SpecialCardsMax"]);
                for (int j = 0; j < special.Count && j < mins.Count && j < maxs.Count; j++)
                {
                    int copies = maxs[j] <= mins[j] ? mins[j] : _random.Next(mins[j], maxs[j] + 1);
                    if (copies > 0) cards[special[j]] = cards.GetValueOrDefault(special[j]) + copies;
                }
                foreach (int nested in Balance.Ints(s["LootboxesId"]))
                {
                    var n = Balance.Settings(nested);
                    if (n != null && n != s && _random.NextDouble() < Balance.Dbl(n, "Probability")) Roll(n, depth + 1);
                }
            }
            Roll(Balance.Settings(settingsId), 0);
            return new JObject { ["gold"] = gold, ["crystals"] = crystals, ["cards"] = new JArray(cards.Keys), ["cardsLevels"] = new JArray(cards.Values) };
        }

        JObject Credit(JObject content)
        {
            PD["gold"] = (int)PD["gold"] + (int)content["gold"];
            PD["crystals"] = (int)PD["crystals"] + (int)content["crystals"];
            var ids = (JArray)content["cards"];
            var counts = (JArray)content["cardsLevels"];
            for (int i = 0; i < ids.Count; i++) AddCopies((int)ids[i], (int)counts[i]);
            return content;
        }

        double OpenTime(JObject chest) => Balance.Dbl(Balance.Settings((int)chest["settingsId"]), "OpenTime");

        bool IsBattleChest(JToken chest) => (int)chest["chestType"] == Battle || (int)chest["chestType"] == BattleSuper;

        JObject ActiveChest(int chestId) => Active.OfType<JObject>().FirstOrDefault(c => (int)c["chestId"] == chestId);

        /// <summary>One battle chest unlocks at a time: the timer starts only when no other battle chest has started.</summary>
        (int, string) StartOpening(int chestId)
        {
            var chest = ActiveChest(chestId);
            if (chest == null) return Refuse(new JObject { ["chest"] = new JObject { ["chestId"] = -1 } });
            if (!IsBattleChest(chest) || (double)chest["startOpeningTime"] > 0 ||
                Active.Any(c => c != chest && IsBattleChest(c) && (double)c["startOpeningTime"] > 0))
                return Refuse(new JObject { ["chest"] = chest });
            chest["startOpeningTime"] = Now();
            return Ok(new JObject { ["chest"] = chest });
        }

        /// <summary>An ad watched: an unlocking chest's start moves AdsTimeDecr ms earlier; the day's ad count resets at UTC midnight.</summary>
        (int, string) DecreaseOpeningTime(int chestId)
        {
            var chest = ActiveChest(chestId);
            bool ok = chest != null && IsBattleChest(chest) && (double)chest["startOpeningTime"] > 0 &&
                      (double)chest["startOpeningTime"] + OpenTime(chest) > Now();
            if (ok)
            {
                if ((double)PD["videoAdsResetTimestamp"] <= Now())
                {
                    PD["videoAdsWatchedToday"] = 0;
                    PD["videoAdsResetTimestamp"] = (DateTime.UtcNow.Date.AddDays(1) - DateTime.UnixEpoch).TotalMilliseconds;
                }
                PD["videoAdsWatchedToday"] = (int)PD["videoAdsWatchedToday"] + 1;
                chest["startOpeningTime"] = (double)chest["startOpeningTime"] - Balance.Num(Balance.Config, "AdsTimeDecr");
            }
            return Ok(new JObject { ["success"] = ok, ["videoAdsWatchedToday"] = PD["videoAdsWatchedToday"], ["videoAdsResetTimestamp"] = PD["videoAdsResetTimestamp"] });
        }

        /// <summary>
        /// The gems to open a battle chest now (ChestSettingsPanel's prices): not started, its whole OpenTime
        /// over MilisecondsForGem; unlocking, the time left over MilisecondsForGem plus one; unlocked, none.
        /// </summary>
        public static int InstantPrice(double startOpeningTime, double openTime, double msPerGem, double now)
        {
            if (msPerGem <= 0) return 0;
            if (startOpeningTime <= 0) return (int)(openTime / msPerGem);
            double left = startOpeningTime + openTime - now;
            return left > 0 ? (int)(left / msPerGem) + 1 : 0;
        }

        /// <summary>
        /// Opens a battle chest from the slots, or the last won chest that found no slot. Without "instantly"
        /// only an unlocked chest opens; with it the gems of InstantPrice are paid.
        /// </summary>
        (int, string) OpenBattleChest(int chestId, bool instantly)
        {
            var chest = ActiveChest(chestId);
            var last = (JObject)PD["lastChest"];
            bool fromLast = chest == null && last != null && (int)last["chestId"] == chestId && chestId > 0 && (int?)_state["openedLastChest"] != chestId;
            if (fromLast) chest = last;
            if (chest == null || !IsBattleChest(chest)) return Refuse(new JObject { ["chestContent"] = new JObject() });

            int price = InstantPrice((double)chest["startOpeningTime"], OpenTime(chest), Balance.Dbl(Balance.Config, "MilisecondsForGem"), Now());
            if ((!instantly && (price > 0 || (double)chest["startOpeningTime"] <= 0)) || price > (int)PD["crystals"])
                return Refuse(new JObject { ["chestContent"] = new JObject() });

            // ChestController reads only the content, and OpenChestPanel credits its gems: the price goes into them.
            var content = Content((int)chest["settingsId"]);
            content["crystals"] = (int)content["crystals"] - price;
            if (fromLast) _state["openedLastChest"] = chestId;
            else chest.Remove();
            return Ok(new JObject { ["chestContent"] = Credit(content) });
        }

        /// <summary>After WinsToUnlock wins, and once its reset time has passed, the winner chest opens; it then waits ReloadWinnerChest ms.</summary>
        (int, string) OpenWinnerChest()
        {
            var cfg = Balance.Config;
            if ((int)PD["winsCount"] < Balance.Num(cfg, "WinsToUnlock") || (double)PD["winnerChestResetTimestamp"] > Now())
                return Refuse(new JObject { ["chestContent"] = new JObject(), ["reset"] = PD["winnerChestResetTimestamp"] });
            var content = Credit(Content(PickSetting(Balance.ChestData(Winner, League((int)PD["selfRating"])))));
            PD["winsCount"] = 0;
            PD["winnerChestResetTimestamp"] = Now() + Balance.Dbl(cfg, "ReloadWinnerChest");
            return Ok(new JObject { ["chestContent"] = content, ["reset"] = PD["winnerChestResetTimestamp"] });
        }

        /// <summary>The start of the current season: seasons last ReloadSeasonChest ms, shifted by OffsetSeasonChest.</summary>
        double SeasonStart()
        {
            double reload = Balance.Dbl(Balance.Config, "ReloadSeasonChest"), offset = Balance.Dbl(Balance.Config, "OffsetSeasonChest");
            return reload <= 0 ? 0 : Math.Floor((Now() - offset) / reload) * reload + offset;
        }

        /// <summary>One season chest a season (ChestController.GetSeasonChestTime asks for it when the last was opened before the season began).</summary>
        (int, string) OpenSeasonChest()
        {
            if (Balance.Dbl(Balance.Config, "ReloadSeasonChest") <= 0 || (double)PD["lastOpenedSeasonChest"] > SeasonStart())
                return Refuse(new JObject { ["chestContent"] = new JObject(), ["profile"] = Profile });
            var content = Credit(Content(PickSetting(Balance.ChestData(Season, League((int)PD["selfRating"])))));
            PD["lastOpenedSeasonChest"] = Now();
            return Ok(new JObject { ["chestContent"] = content, ["profile"] = Profile });
        }

        /// <summary>A shop chest for its gold or gem price; one with an IAP id is sold only through the store, whose receipts are never valid here.</summary>
        (int, string) OpenDonateChest(int chestId, int chestType)
        {
            var data = Balance.ChestDataById(chestId, chestType);
            int gold = Balance.Num(data, "GoldPrice"), crystals = Balance.Num(data, "CrystalPrice");
            if (data == null || !string.IsNullOrEmpty((string)data["IAPId"]) || gold > (int)PD["gold"] || crystals > (int)PD["crystals"])
                return Refuse(new JObject { ["chestContent"] = new JObject(), ["firstCrystalsPurchase"] = false });
            bool first = Balance.EnumIndex(data["ChestType"], Balance.ChestTypes, 4) == SimplyCrystals && !(bool)PD["firstCrystalsPurchaseBought"];
            if (first) PD["firstCrystalsPurchaseBought"] = true;
            // As for a battle chest opened at once: the client credits only the content, so the price goes into it.
            var content = Content(PickSetting(data));
            content["gold"] = (int)content["gold"] - gold;
            content["crystals"] = (int)content["crystals"] - crystals;
            return Ok(new JObject { ["chestContent"] = Credit(content), ["firstCrystalsPurchase"] = first });
        }

        /// <summary>
        /// The simple chest ready longest (start + SimpleChestTime passed) opens and starts again; when none is
        /// ready the answer names the next one and carries no content.
        /// </summary>
        (int, string) OpenSimpleChest()
        {
            var simple = Active.OfType<JObject>().Where(c => (int)c["chestType"] == Simple).OrderBy(c => (double)c["startOpeningTime"]).ToList();
            if (simple.Count == 0)
            {
                simple.Add(NewChest(Simple));
                Active.Add(simple[0]);
            }
            var chest = simple[0];
            if ((double)chest["startOpeningTime"] + Balance.Dbl(Balance.Config, "SimpleChestTime") > Now())
                return Ok(new JObject { ["chestId"] = chest["chestId"], ["time"] = chest["startOpeningTime"] });
            int settingsId = Balance.Settings((int)chest["settingsId"]) != null ? (int)chest["settingsId"] : PickSetting(Balance.ChestData(Simple, League((int)PD["selfRating"])));
            chest["startOpeningTime"] = Now();
            return Ok(new JObject { ["chestId"] = chest["chestId"], ["time"] = chest["startOpeningTime"], ["chestContent"] = Credit(Content(settingsId)) });
        }

        (int, string) GetCampaignChest()
        {
            if (!(_state["campaignChest"] is JObject content)) return Refuse(new JObject { ["chestContent"] = new JObject() });
            _state["campaignChest"] = null;
            return Ok(new JObject { ["chestContent"] = Credit(content) });
        }

        /// <summary>A slot more for UnlockChestSlot gems; "crystals" is the change, as ChestController adds it.</summary>
        (int, string) BuyChestSlot()
        {
            int price = Balance.Num(Balance.Config, "UnlockChestSlot");
            if (price > (int)PD["crystals"]) return Refuse(new JObject { ["crystals"] = 0, ["chestsSlotsCount"] = PD["chestsSlotsCount"] });
            PD["crystals"] = (int)PD["crystals"] - price;
            PD["chestsSlotsCount"] = (int)PD["chestsSlotsCount"] + 1;
            return Ok(new JObject { ["crystals"] = -price, ["chestsSlotsCount"] = PD["chestsSlotsCount"] });
        }

        #endregion

        #region battles (the ladder test requests)

        JObject OpenBattle => _state["battle"] as JObject;

        /// <summary>
        /// Starts a battle: the player's current hero against the profile's next hero (the stand-in has no
        /// matchmaking), or in a campaign battle against the chapter's opponent. A battle still open counts as lost.
        /// </summary>
        (int, string) GetTestOpponent(Args a)
        {
            if (OpenBattle != null) RecordBattle(false);
            int n = Heroes.Count, current = (int)PD["currentHeroNum"];
            JObject Ready(JToken hero)
            {
                var h = (JObject)hero.DeepClone();
                h["hand"] = Collection(new JObject[0]);
                h["currentHp"] = h["baseHp"];
                h["spellCount"] = 0;
                h["abilities"] = new JArray();
                return h;
            }
            _state["battle"] = new JObject
            {
                ["opponentId"] = a.Int("opponentId"), ["ladderFight"] = a.Bool("ladderFight"), ["campaignBattle"] = a.Bool("campaignBattle"),
                ["campaignId"] = a.Int("campaignId"), ["chapterId"] = a.Int("chapterId"), ["commands"] = 0, ["lastModel"] = null,
            };
            var opponent = a.Bool("campaignBattle") ? CampaignOpponent(a.Int("campaignId"), a.Int("chapterId"), CurrentHero) : null;
            return Ok(new JObject { ["randomSeed"] = _random.Next(0, 1000), ["player1Hero"] = Ready(Heroes[current]), ["player2Hero"] = opponent ?? Ready(Heroes[(current + 1) % n]) });
        }

        /// <summary>
        /// The chapter's opponent of Configs/CampaignsData.json (beside the balance), built as CampaignController.GetOpponentForCampaign
        /// builds it: level round(autolevelSpeed * the player's hero level), 5 hp a level; every card at the deck's weighted
        /// average level (a spell counts twice) plus the truncated speed; the chapter's abilities with their values. Null when
        /// the file names no such chapter.
        /// </summary>
        JObject CampaignOpponent(int campaignId, int chapterId, JObject playerHero)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(Balance.Path ?? "."));
            string file = Path.Combine(dir, "CampaignsData.json");
            if (!File.Exists(file)) return null;
            var chapter = JObject.Parse(File.ReadAllText(file))["campaigns"]?.ElementAtOrDefault(campaignId)?["chapters"]?.ElementAtOrDefault(chapterId);
            var opponent = chapter?["opponent"];
            if (opponent == null) return null;

            float speed = (float)chapter["autolevelSpeed"];
            int heroLevelBonus = (int)Math.Round((double)(speed * (int)playerHero["level"]));
            var deck = (JObject)playerHero["deck"];
            var units = ((JArray)deck["UnitCards"]).Select(c => (int)c["level"]).ToList();
            var spells = ((JArray)deck["SpellCards"]).Select(c => (int)c["level"]).ToList();
            int weight = units.Count + 2 * spells.Count;
            int cardLevel = (weight == 0 ? 0 : (units.Sum() + 2 * spells.Sum()) / weight) + (int)speed;

            var infos = Balance.Cards();
            var cards = new List<JObject>();
            foreach (int id in opponent["cards"].Select(c => (int)c))
            {
                var info = infos.FirstOrDefault(c => c.Id == id);
                if (info != null) cards.Add(NewCard(info.Name, info.Id, info.Race, info.Rarity, info.Type, cardLevel, 0));
            }
            var hero = NewHero((string)opponent["name"], (int)opponent["id"], (int)opponent["hp"] + heroLevelBonus * 5, 3, Collection(cards));
            hero["isUnit"] = opponent["isUnit"];
            hero["level"] = heroLevelBonus;
            foreach (var data in opponent["heroAbilitiesData"] ?? new JArray())
            {
                var ability = Ability(dir, (int)data["abilityId"]);
                if (ability == null) continue;
                ability["numericValue"] = data["abilityValue"];
                if (ability["effect"] is JObject effect) effect["effectNumericValue"] = data["abilityValue"];
                ((JArray)hero["abilities"]).Add(ability);
            }
            return hero;
        }

        /// <summary>The basic ability of that id among the files that Configs/BasicBalanceData.json lists.</summary>
        static JObject Ability(string configsDir, int abilityId)
        {
            string basic = Path.Combine(configsDir, "BasicBalanceData.json");
            if (!File.Exists(basic)) return null;
            foreach (var path in JObject.Parse(File.ReadAllText(basic))["basicUnitAbilityInfoScriptables"] ?? new JArray())
            {
                string file = Path.Combine(configsDir, "..", (string)path + ".json");
                if (!File.Exists(file)) continue;
                var ability = JObject.Parse(File.ReadAllText(file));
                if ((int?)ability["abilityId"] == abilityId) return ability;
            }
            return null;
        }

        /// <summary>The stand-in does not replay the commands: it takes the client's model as right, and closes the battle when that model is over.</summary>
        (int, string) VerifyModel(JToken model)
        {
            if (OpenBattle == null) return Ok(new JObject { ["error"] = "No PVE battling" });
            if (model is JObject m)
            {
                OpenBattle["lastModel"] = new JObject
                {
                    ["isGameOver"] = m["isGameOver"], ["player1Wins"] = m["player1Wins"],
                    ["player1Hp"] = m["player1Hero"]?["currentHp"], ["player2Hp"] = m["player2Hero"]?["currentHp"],
                };
                if ((bool?)m["isGameOver"] == true) RecordBattle((bool?)m["player1Wins"] == true);
            }
            return Ok(new JObject { ["result"] = "Verification passed" });
        }

        /// <summary>
        /// The client reads its profile when a battle is over without telling who won; the stand-in closes it from
        /// the last model verified: won when the opponent's hero had less hp left than the player's.
        /// </summary>
        void CloseBattleByLastModel()
        {
            if (OpenBattle == null) return;
            var last = OpenBattle["lastModel"] as JObject;
            RecordBattle(last != null && ((bool?)last["isGameOver"] == true ? (bool?)last["player1Wins"] == true : (int?)last["player2Hp"] < (int?)last["player1Hp"]));
        }

        /// <summary>
        /// A ladder win: a star (+1 rating), a win towards the winner chest and a battle chest, in a free slot if
        /// there is one (else it stays the last chest, to open for gems). A ladder loss: -1 rating, not below 0.
        /// A campaign win moves the campaign on when it was the next chapter and leaves a campaign chest to take.
        /// </summary>
        void RecordBattle(bool win)
        {
            var b = OpenBattle;
            _state["battle"] = null;
            if (b == null) return;
            Profile["battles"] = (int)Profile["battles"] + 1;
            if ((bool)b["campaignBattle"])
            {
                if (!win) return;
                int campaign = (int)b["campaignId"], chapter = (int)b["chapterId"];
                var progress = (JArray)PD["campaignsProgress"];
                while (progress.Count <= campaign) progress.Add(0);
                if ((int)progress[campaign] == chapter) progress[campaign] = chapter + 1;
                _state["campaignChest"] = Content(PickSetting(Balance.ChestData(Campaign, League((int)PD["selfRating"]))));
                return;
            }
            if (!win)
            {
                PD["selfRating"] = Math.Max(0, (int)PD["selfRating"] - 1);
                return;
            }
            PD["selfRating"] = (int)PD["selfRating"] + 1;
            MaxRating();
            PD["winsCount"] = (int)PD["winsCount"] + 1;
            var chest = NewChest(Battle);
            PD["lastChest"] = chest;
            if (Active.Count(IsBattleChest) < (int)PD["chestsSlotsCount"]) Active.Add(chest.DeepClone());
        }

        #endregion
    }
}
