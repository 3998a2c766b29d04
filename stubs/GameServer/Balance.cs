// Part of the game server's stand-in: reads the project's balance file (the one the client loads from
// the server) for the chest, upgrade and card rules. Keys are those that src/Cards/Model/*BalanceData.cs read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class Balance
    {
        public static readonly string[] ChestTypes = { "Simple", "Battle", "BattleSuper", "Winner", "Donate", "Season", "SimplyGold", "SimplyCrystals", "Campaign", "SpecialOffer" };
        public static readonly string[] Rarities = { "Common", "Rare", "Epic", "Legendary", "NotACard" };
        public static readonly string[] Races = { "Order", "Chaos", "Nature", "Other" };

        public readonly string Path;
        DateTime _stamp;
        string _text;
        JObject _json = new JObject();

        public Balance(string path)
        {
            Path = path;
        }

        /// <summary>src/Assets/Resources/Configs/Balance.json, found walking up from the current and the program's folder.</summary>
        public static string FindDefault()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = System.IO.Path.Combine(dir.FullName, "src", "Assets", "Resources", "Configs", "Balance.json");
                    if (File.Exists(candidate)) return candidate;
                }
            }
            return null;
        }

        /// <summary>The file's text as it is now (re-read when it changes); null when there is none.</summary>
        public string Text
        {
            get { Reload(); return _text; }
        }

        public JObject Json
        {
            get { Reload(); return _json; }
        }

        void Reload()
        {
            if (Path == null || !File.Exists(Path))
            {
                _text = null;
                _json = new JObject();
                return;
            }
            var stamp = File.GetLastWriteTimeUtc(Path);
            if (_text != null && stamp == _stamp) return;
            _stamp = stamp;
            _text = File.ReadAllText(Path);
            try { _json = JObject.Parse(_text); }
            catch { _json = new JObject(); }
        }

        public static int EnumIndex(JToken token, string[] names, int fallback)
        {
            if (token == null) return fallback;
            if (token.Type == JTokenType.Integer) return (int)token;
            string s = (string)token;
            int i = Array.FindIndex(names, n => string.Equals(n, s, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) return i;
            return int.TryParse(s, out int v) ? v : fallback;
        }

        public static int Num(JToken owner, string key, int fallback = 0)
        {
            var t = owner?[key];
            if (t == null || t.Type == JTokenType.Null) return fallback;
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) return (int)(double)t;
            return double.TryParse((string)t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? (int)v : fallback;
        }

        public static double Dbl(JToken owner, string key, double fallback = 0)
        {
            var t = owner?[key];
            if (t == null || t.Type == JTokenType.Null) return fallback;
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) return (double)t;
            return double.TryParse((string)t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : fallback;
        }

        /// <summary>An int list written as a JSON array or as a string holding one ("[1,2]").</summary>
        public static List<int> Ints(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return new List<int>();
            if (t.Type == JTokenType.String)
            {
                try { t = JToken.Parse((string)t); }
                catch { return new List<int>(); }
            }
            return t is JArray a ? a.Select(x => (int)(double)x).ToList() : new List<int> { (int)(double)t };
        }

        public sealed class CardInfo
        {
            public int Id, Race, Rarity, Type;
            public string Name;
        }

        /// <summary>Every card of unitBalanceData (type 0) and spellBalanceData (type 1) whose rarity is not NotACard.</summary>
        public List<CardInfo> Cards()
        {
            var list = new List<CardInfo>();
            Add(list, Json["unitBalanceData"] as JArray, "UnitId", "UnitName", 0);
            Add(list, Json["spellBalanceData"] as JArray, "SpellId", "SpellName", 1);
            return list;
        }

        static void Add(List<CardInfo> list, JArray items, string idKey, string nameKey, int type)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                int rarity = EnumIndex(item["Rarity"], Rarities, 0);
                if (rarity == 4) continue;
                list.Add(new CardInfo { Id = Num(item, idKey), Name = (string)item[nameKey], Rarity = rarity, Race = EnumIndex(item["Race"], Races, 0), Type = type });
            }
        }

        public JObject Config => Json["chestsConfigBalanceData"] as JObject ?? new JObject();

        public JObject Settings(int settingsId)
        {
            return (Json["lootBoxesSettings"] as JArray)?.OfType<JObject>().FirstOrDefault(s => Num(s, "SettingsID", -1) == settingsId);
        }

        IEnumerable<JObject> ChestsOfType(int chestType)
        {
            return (Json["chestsBalanceData"] as JArray)?.OfType<JObject>().Where(c => EnumIndex(c["ChestType"], ChestTypes, 0) == chestType) ?? Enumerable.Empty<JObject>();
        }

        /// <summary>
        /// The chest of a type for a league, as ChestsBalanceData.GetChestData finds it: the config maps the
        /// league (Leagues[i]) to a level key (ChestLevels[i]) and the chest's key is its Level - 1. Falls back
        /// to the type's lowest level.
        /// </summary>
        public JObject ChestData(int chestType, int league)
        {
            var chests = ChestsOfType(chestType).OrderBy(c => Num(c, "Level")).ToList();
            List<int> leagues = Ints(Config["Leagues"]), levels = Ints(Config["ChestLevels"]);
            int i = leagues.IndexOf(league);
            if (i >= 0 && i < levels.Count)
            {
                var match = chests.FirstOrDefault(c => Num(c, "Level") - 1 == levels[i]);
                if (match != null) return match;
            }
            return chests.FirstOrDefault();
        }

        public JObject ChestDataById(int chestId, int chestType)
        {
            var all = (Json["chestsBalanceData"] as JArray)?.OfType<JObject>().Where(c => Num(c, "ChestID", -1) == chestId).ToList() ?? new List<JObject>();
            return all.FirstOrDefault(c => EnumIndex(c["ChestType"], ChestTypes, 0) == chestType) ?? all.FirstOrDefault();
        }

        /// <summary>The upgradeCostBalanceData row ("Units", "Spells" or "Hero") for a level, or null.</summary>
        public JObject UpgradeRow(string table, int level)
        {
            return ((Json["upgradeCostBalanceData"] as JObject)?[table] as JArray)?.OfType<JObject>().FirstOrDefault(r => Num(r, "Level", -1) == level);
        }
    }
}
