// Stands in for the game's web gateway (its HTTP server) and its server-list page: a plain in-process server,
// registered with WebHost. Two accounts, the signed-in player's (login_android, login_ios) and this device's
// guest (login_guest), each made at its first login and kept in gateway.json in the save folder
// (Application.persistentDataPath); each endpoint works its reply out of the form fields, the session's account
// and src/Resources/data tables. It does NOT: verify sign-in codes, serve other players or devices, keep sessions
// across Host.Reset, keep real rankings (a day's ranking is made up from the date), refill free draws over time,
// or apply rates/odds of the real game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.BZip2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Gateway
{
    /// <summary>
    /// Routes each gateway call by its path: the stat file is served on its own, login paths run
    /// without a session, and every other path needs a Cookie header containing a key from the
    /// sessions table, whose account then becomes Account before the endpoint runs. Endpoints read
    /// and change Account in place through Res, Inv and Cards. Each answers with copies of the keys
    /// it touched (State), or with an Err object, and any exception becomes errno 1300. After an
    /// endpoint runs, the whole accounts object is written back to gateway.json, and a login answer
    /// without errno gets a fresh T1SESSION cookie mapped to that account. Data tables are read
    /// from disk once and then cached.
    /// </summary>
    public static class Server
    {
        // From src: T1NetworkManager.GATEWAY_PREFIX, and the start of the host that UIMainMenu.QueryServer asks for the list.
        const string GATEWAY = "https://gateway.example";
        const string SERVER_LIST = "https://t1.";

        /// <summary>The address the server list names (the start may set it).</summary>
        public static string Address = "127.0.0.1";

        /// <summary>The entries the server-list page serves (the start may set them); null: one on Address, port 7778.</summary>
        public static string[] Servers;

        /// <summary>The current session's account (null before a login): UID, TOKEN, NAME, SEQ and the reply lists by their reply names.</summary>
        public static JObject Account;

        // "player" and "guest", read from the save folder at the first request after Host.Reset.
        static JObject accounts;
        static string AccountsFile { get { return Path.Combine(Application.persistentDataPath, "gateway.json"); } }
        static readonly Dictionary<string, JObject> sessions = new Dictionary<string, JObject>();
        static readonly System.Random rnd = new System.Random();
        static readonly int[] ENCHANT = { 0, 2, 2, 4, 4, 6, 6, 8, 8, 10, 10, 12 };
        static readonly int[] BONUS = { 0, 10, 20, 30, 50, 100 };
        static readonly Dictionary<string, int> Enums = new Dictionary<string, int>
        {
            { "S", 0 }, { "M", 1 }, { "L", 2 }, { "ALL", 10 },
            { "ARMOR", 0 }, { "SUSPENSION", 1 }, { "TURRET", 2 }, { "RELOADER", 3 }, { "PROMOTER", 10 },
            { "NA", 0 }, { "N", 1 }, { "R", 2 }, { "SR", 3 },
        };

        static readonly Dictionary<string, Func<Dictionary<string, string>, JObject>> Api =
            new Dictionary<string, Func<Dictionary<string, string>, JObject>>
        {
            { "/user/login_android.php", f => Login("player", f.GetValueOrDefault("userName")) },
            { "/user/login_guest.php", f => Login("guest", f.GetValueOrDefault("lastUserName")) },
            { "/user/login_ios.php", f => Login("player", f.GetValueOrDefault("USERNAME")) },
            { "/user/login_fast.php", LoginFast },
            { "/user/gacha.php", Gacha },
            { "/user/equip.php", Equip },
            { "/user/upgrade.php", Upgrade },
            { "/user/sell.php", Sell },
            { "/user/enchant.php", Enchant },
            { "/user/promote.php", Promote },
            { "/user/research.php", Research },
            { "/user/buy_gold.php", BuyGold },
            { "/user/claim.php", Claim },
            { "/user/roulette.php", Roulette },
            { "/user/result.php", Result },
            { "/user/cardshop_request.php", CardShop },
            { "/user/cardshop_buy.php", CardShopBuy },
            { "/ranking.php", f => { var r = Ranking(I(f, "day")); return new JObject { ["RANK"] = r.me, ["RANKING"] = r.list }; } },
        };

        static Server()
        {
            Host.OnReset += () => { Account = null; accounts = null; sessions.Clear(); };
        }

        public static void Register()
        {
            WebHost.Register(SERVER_LIST, c => new WebReply { Text = new JArray(Servers ?? new[] { "t1_44_" + Address + "_7778_DEV" }).ToString(Formatting.None) });
            WebHost.Register(GATEWAY, Handle);
        }

        static WebReply Handle(WebCall c)
        {
            string path = c.Url.Substring(GATEWAY.Length).Split('?')[0];
            if (path == "/data/stat.json.bz2")
                return Stat(c);
            if (!Api.TryGetValue(path, out var api))
                return new WebReply { Status = 404, Text = "" };

            bool login = path.StartsWith("/user/login_");
            string cookie;
            JObject reply, own = null;
            accounts ??= File.Exists(AccountsFile) ? JObject.Parse(File.ReadAllText(AccountsFile)) : new JObject();
            if (!login && (!c.Headers.TryGetValue("Cookie", out cookie) || (own = sessions.FirstOrDefault(s => cookie.Contains(s.Key)).Value) == null))
                reply = Err(1000, "login required");
            else
            {
                Account = own ?? Account;
                try { reply = api(c.Form); }
                catch (Exception e) { reply = Err(1300, "bad request: " + e.Message); }
                File.WriteAllText(AccountsFile, accounts.ToString(Formatting.None));
            }

            var web = new WebReply { Text = reply.ToString(Formatting.None) };
            if (login && reply["errno"] == null)
            {
                string session = "T1SESSION=" + Guid.NewGuid().ToString("N");
                sessions[session] = Account;
                web.Headers["Set-Cookie"] = session + "; path=/";
            }
            return web;
        }

        // ---- account ----

        static JObject Res { get { return (JObject)Account["RESOURCE"]; } }
        static JArray Inv { get { return (JArray)Account["INVENTORY"]; } }
        static JArray Cards { get { return (JArray)Account["CARDS"]; } }
        static int Const(string name) { return (int)Account["CONST"][name]; }
        static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
        static int I(Dictionary<string, string> f, string key) { return int.Parse(f[key]); }
        static JObject Err(int errno, string msg) { return new JObject { ["errno"] = errno, ["errmsg"] = msg }; }

        static JObject State(params string[] keys)
        {
            return new JObject(keys.Select(k => new JProperty(k, Account[k].DeepClone())));
        }

        static JObject Login(string kind, string name)
        {
            Account = (JObject)accounts[kind];
            if (Account == null)
            {
                string now = Now();
                accounts[kind] = Account = new JObject
                {
                    ["UID"] = kind == "player" ? "10001" : "10002",
                    ["TOKEN"] = Guid.NewGuid().ToString("N"),
                    ["NAME"] = name ?? kind,
                    ["SEQ"] = 0,
                    ["CARDS"] = new JArray(NewCard(100, 1)),
                    ["INVENTORY"] = new JArray(),
                    ["RESOURCE"] = JObject.FromObject(new { gold_balance = 50000, gem_balance = 500, freebox = 3, freebox_time = now, freecard = 3, freecard_time = now }),
                    ["CONST"] = JObject.FromObject(new
                    {
                        GACHA_GOLD = 1000, GACHA_GEM = 10, PROMOTE_GOLD = 1000, UPGRADE_GOLD = 500, RESEARCH_GOLD = 100,
                        RESEARCH_COEF = 10, CARDSHOP_TIME = 86400, FREEBOX_FILLTIME = 14400, FREEBOX_MAX = 3,
                    }),
                    ["CLAIM"] = new JArray(),
                    ["MAIL"] = new JArray(JObject.FromObject(new { seq = 1, contents = "Welcome, commander!", claim_gem = 10, claim_gold = 1000, rtime = now })),
                    ["CARDSHOP"] = new JArray(),
                };
            }
            return State("UID", "TOKEN", "CARDS", "INVENTORY", "RESOURCE", "CONST", "CLAIM", "MAIL", "CARDSHOP");
        }

        static JObject LoginFast(Dictionary<string, string> f)
        {
            var account = accounts.Properties().FirstOrDefault(a => f.GetValueOrDefault("uid") == (string)a.Value["UID"] && f.GetValueOrDefault("token") == (string)a.Value["TOKEN"]);
            if (account == null)
                return Err(1000, "unknown uid or token");
            return Login(account.Name, null);
        }

        /// <summary>Takes gold and gems, or answers the error without taking anything.</summary>
        static JObject Pay(int gold, int gem)
        {
            if ((int)Res["gold_balance"] < gold) return Err(1100, "not enough gold");
            if ((int)Res["gem_balance"] < gem) return Err(1101, "not enough gems");
            Res["gold_balance"] = (int)Res["gold_balance"] - gold;
            Res["gem_balance"] = (int)Res["gem_balance"] - gem;
            return null;
        }

        static JObject NewCard(int unitId, int count)
        {
            return new JObject { ["unit_id"] = unitId, ["count"] = count, ["enchant"] = 0, ["exp"] = 0, ["research"] = 0 };
        }

        static JObject CardOf(int unitId)
        {
            return Cards.Children<JObject>().FirstOrDefault(c => (int)c["unit_id"] == unitId);
        }

        static void AddCard(int unitId, int count)
        {
            var card = CardOf(unitId);
            if (card == null) Cards.Add(NewCard(unitId, count));
            else card["count"] = (int)card["count"] + count;
        }

        static int NextSeq()
        {
            int seq = (int)Account["SEQ"] + 1;
            Account["SEQ"] = seq;
            return seq;
        }

        /// <summary>Takes the unit's item of this type off.</summary>
        static void Unmount(int unitId, int type)
        {
            foreach (var other in Inv.Where(e => MountedIn(e, unitId) && Num(EquipOf((int)e["eid"])["type"]) == type))
                other["mounted_in"] = null;
        }

        static JObject NewItem(int eid, int? mountedIn)
        {
            var item = new JObject { ["seq"] = NextSeq(), ["eid"] = eid, ["mounted_in"] = mountedIn };
            Inv.Add(item);
            return item;
        }

        static JObject ItemOf(int seq)
        {
            return Inv.Children<JObject>().FirstOrDefault(e => (int)e["seq"] == seq);
        }

        static bool Free(JToken item) { return item["mounted_in"].Type != JTokenType.Integer; }
        static bool MountedIn(JToken item, int unitId) { return !Free(item) && (int)item["mounted_in"] == unitId; }

        // ---- data tables (src/Resources/data, beside the running program) ----

        static readonly Dictionary<string, List<JObject>> tables = new Dictionary<string, List<JObject>>();

        static List<JObject> Table(string name)
        {
            if (!tables.TryGetValue(name, out var rows))
            {
                string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "data", name + ".json"));
                tables[name] = rows = JObject.Parse(text)[name].Children<JObject>().ToList();
            }
            return rows;
        }

        static int Num(JToken t) { return t.Type == JTokenType.String ? Enums[(string)t] : (int)t; }
        static JObject EquipOf(int eid) { return Table("equip").FirstOrDefault(e => (int)e["id"] == eid); }
        static JObject UnitOf(int id) { return Table("stat").FirstOrDefault(u => (int)u["id"] == id); }
        static List<JObject> Units() { return Table("stat").Where(u => (int)u["id"] < 1000).ToList(); }
        static T Pick<T>(List<T> list) { return list[rnd.Next(list.Count)]; }

        // ---- endpoints ----

        /// <summary>type FREE|GOLD|GEM, count 1..10; kind "unit" (ReqGacha) draws unit cards, otherwise equipment.</summary>
        static JObject Gacha(Dictionary<string, string> f)
        {
            string type = f["type"];
            bool unit = f.GetValueOrDefault("kind") == "unit";
            int count = Math.Clamp(I(f, "count"), 1, 10);
            if (type != "FREE" && type != "GOLD" && type != "GEM") return Err(1300, "bad type");

            if (type == "FREE")
            {
                string free = unit ? "freecard" : "freebox";
                if ((int)Res[free] < 1) return Err(1102, "no free draw left");
                Res[free] = (int)Res[free] - 1;
                Res[free + "_time"] = Now();
                count = 1;
            }
            else if (Pay(type == "GOLD" ? Const("GACHA_GOLD") * count : 0, type == "GEM" ? Const("GACHA_GEM") * count : 0) is JObject e)
                return e;

            if (unit)
            {
                // The game adds each drawn card itself when its reward popup closes.
                var reply = State("RESOURCE");
                reply["UNITS"] = DrawUnits(Units().Where(u => type == "GEM" || Num(u["rarity"]) <= 2).ToList(), count);
                return reply;
            }

            var rows = Table("equip").Where(r => Num(r["type"]) < 4 && (int)r["stars"] <= (type == "GEM" ? 1 : 0)).ToList();
            var equips = new JArray();
            for (int i = 0; i < count; i++)
                equips.Add(NewItem((int)Pick(rows)["id"], null).DeepClone());
            var res = State("RESOURCE");
            res["EQUIPS"] = equips;
            return res;
        }

        /// <summary>Adds count cards picked from pool to the account; their unit ids.</summary>
        static JArray DrawUnits(List<JObject> pool, int count)
        {
            var units = new JArray();
            for (int i = 0; i < count; i++)
            {
                int id = (int)Pick(pool)["id"];
                AddCard(id, 1);
                units.Add(id);
            }
            return units;
        }

        /// <summary>Mounts the item on the card's unit; another item of its type there comes off.</summary>
        static JObject Equip(Dictionary<string, string> f)
        {
            int unitId = I(f, "card");
            var item = ItemOf(I(f, "seq"));
            if (item == null) return Err(1200, "unknown seq");
            Unmount(unitId, Num(EquipOf((int)item["eid"])["type"]));
            item["mounted_in"] = unitId;
            return State("INVENTORY");
        }

        /// <summary>Five unmounted copies of eid ("seq" from the inventory, "eid" from a slot) become one of the next star.</summary>
        static JObject Upgrade(Dictionary<string, string> f)
        {
            int eid = f.ContainsKey("eid") ? I(f, "eid") : I(f, "seq");
            int unitId = f.ContainsKey("card") ? I(f, "card") : 0;
            var desc = EquipOf(eid);
            if (desc == null) return Err(1200, "unknown equipment");
            var next = Table("equip").FirstOrDefault(e => Num(e["size"]) == Num(desc["size"]) && Num(e["type"]) == Num(desc["type"])
                && (int)e["stars"] == (int)desc["stars"] + 1);
            var copies = Inv.Where(e => (int)e["eid"] == eid && Free(e)).Take(5).ToList();
            if (next == null) return Err(1300, "no next star");
            if (copies.Count < 5) return Err(1102, "five unmounted copies needed");
            if (Pay((1 << (int)desc["stars"]) * Const("UPGRADE_GOLD"), 0) is JObject e) return e;

            foreach (var copy in copies) copy.Remove();
            if (unitId > 0)
                Unmount(unitId, Num(desc["type"]));
            NewItem((int)next["id"], unitId > 0 ? unitId : (int?)null);
            return State("INVENTORY", "RESOURCE");
        }

        static JObject Sell(Dictionary<string, string> f)
        {
            var item = ItemOf(I(f, "seq"));
            if (item == null) return Err(1200, "unknown seq");
            item.Remove();
            Res["gold_balance"] = (int)Res["gold_balance"] + 100 * ((int)EquipOf((int)item["eid"])["stars"] + 1);
            return State("INVENTORY", "RESOURCE");
        }

        /// <summary>Spends the level's cards and gems (GameConst.ENCHANT_REQUIRED_COUNT/GEM).</summary>
        static JObject Enchant(Dictionary<string, string> f)
        {
            var card = CardOf(I(f, "card"));
            int level = I(f, "level");
            if (card == null) return Err(1200, "unknown card");
            if (level != (int)card["enchant"] + 1 || level > 10) return Err(1300, "bad level");
            if ((int)card["count"] < ENCHANT[level]) return Err(1102, "not enough cards");
            if (Pay(0, ENCHANT[level]) is JObject e) return e;
            card["count"] = (int)card["count"] - ENCHANT[level];
            card["enchant"] = level;
            return State("CARDS", "RESOURCE");
        }

        /// <summary>Needs the four slot types mounted at the current level; mounts a promoter of the new level.</summary>
        static JObject Promote(Dictionary<string, string> f)
        {
            int unitId = I(f, "unit_id"), level = I(f, "level");
            var mounted = Inv.Where(x => MountedIn(x, unitId)).Select(x => new { item = x, desc = EquipOf((int)x["eid"]) }).ToList();
            var old = mounted.FirstOrDefault(m => Num(m.desc["type"]) == 10);
            int current = old == null ? 0 : (int)old.desc["stars"];
            var promoter = Table("equip").FirstOrDefault(x => Num(x["type"]) == 10 && (int)x["stars"] == level);
            if (level != current + 1 || promoter == null) return Err(1300, "bad level");
            for (int t = 0; t < 4; t++)
                if (!mounted.Any(m => Num(m.desc["type"]) == t && (int)m.desc["stars"] == current))
                    return Err(1102, "equipment missing");
            if (Pay((1 << current) * Const("PROMOTE_GOLD"), 0) is JObject e) return e;
            if (old != null) old.item.Remove();
            NewItem((int)promoter["id"], unitId);
            return State("INVENTORY", "RESOURCE");
        }

        /// <summary>The offered cards ("retual": {unitId: count}) give exp by rarity; levels carry over as PopupResearch shows.</summary>
        static JObject Research(Dictionary<string, string> f)
        {
            var card = CardOf(I(f, "target"));
            if (card == null) return Err(1200, "unknown card");
            var offer = JObject.Parse(f["retual"]).Properties().Select(p => new { card = CardOf(int.Parse(p.Name)), n = (int)p.Value }).ToList();
            if (offer.Any(o => o.card == null || o.n < 0 || (int)o.card["count"] < o.n)) return Err(1102, "not enough cards");
            int total = offer.Sum(o => o.n);
            if (Pay(Const("RESEARCH_GOLD") * total, 0) is JObject e) return e;

            int exp = (int)card["exp"], level = (int)card["research"];
            foreach (var o in offer)
            {
                int rarity = Num(UnitOf((int)o.card["unit_id"])["rarity"]);
                exp += o.n * (rarity == 3 ? 4000 : rarity == 2 ? 400 : 10);
                o.card["count"] = (int)o.card["count"] - o.n;
            }
            while (level < 15 && (int)Math.Pow(3, level) * Const("RESEARCH_COEF") <= exp)
                exp -= (int)Math.Pow(3, level++) * Const("RESEARCH_COEF");
            card["exp"] = exp;
            card["research"] = level;
            return State("CARDS", "RESOURCE");
        }

        /// <summary>100 gold per gem.</summary>
        static JObject BuyGold(Dictionary<string, string> f)
        {
            int gold = I(f, "GOLD");
            if (gold <= 0) return Err(1300, "bad amount");
            if (Pay(0, Math.Max(1, gold / 100)) is JObject e) return e;
            Res["gold_balance"] = (int)Res["gold_balance"] + gold;
            return State("RESOURCE");
        }

        /// <summary>MAIL_&lt;seq&gt; pays the mail; RANKING_yyyy-MM-dd pays that past day's rank reward in gems.</summary>
        static JObject Claim(Dictionary<string, string> f)
        {
            string id = f["id"];
            if (Account["CLAIM"].Any(c => (string)c["cid"] == id)) return Err(1300, "already claimed");
            int gold = 0, gem = 0;
            if (id.StartsWith("MAIL_"))
            {
                var mail = Account["MAIL"].FirstOrDefault(m => "MAIL_" + (long)m["seq"] == id);
                if (mail == null) return Err(1200, "unknown mail");
                gold = (int)mail["claim_gold"];
                gem = (int)mail["claim_gem"];
            }
            else if (id.StartsWith("RANKING_") && DateTime.TryParseExact(id.Substring(8), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                int day = (DateTime.UtcNow.Date - date).Days, rank = day >= 1 ? (int)Ranking(day).me["rank"] : 100;
                gem = rank == 1 ? 50 : rank == 2 ? 40 : rank == 3 ? 30 : rank <= 9 ? 20 : rank <= 50 ? 10 : rank <= 99 ? 5 : 0;
                if (gem == 0) return Err(1300, "nothing to claim");
            }
            else
                return Err(1200, "unknown claim");
            ((JArray)Account["CLAIM"]).Add(new JObject { ["cid"] = id });
            Pay(-gold, -gem);
            return State("CLAIM", "RESOURCE", "MAIL");
        }

        /// <summary>Six 60° slots: 1 and 4 gold, 0 and 3 gems, 2 and 5 nothing.</summary>
        static JObject Roulette(Dictionary<string, string> f)
        {
            int slot = rnd.Next(6);
            int[] gold = { 0, 500, 0, 0, 2000, 0 }, gem = { 5, 0, 0, 20, 0, 0 };
            Pay(-gold[slot], -gem[slot]);
            var reply = State("RESOURCE");
            reply["ROULETTE"] = slot;
            return reply;
        }

        /// <summary>resultInfo: a score, or JSON with "score"; gold = max(10, score / 10) plus a bonus from the result wheel,
        /// and a unit card for each full 10 of score.</summary>
        static JObject Result(Dictionary<string, string> f)
        {
            string info = f.GetValueOrDefault("resultInfo") ?? "";
            int score = 0;
            if (!int.TryParse(info, out score))
                try { score = (int?)JObject.Parse(info)["score"] ?? 0; } catch (Exception) { }
            int gain = Math.Max(10, score / 10), bonus = BONUS[rnd.Next(BONUS.Length)], final = gain + gain * bonus / 100;
            Pay(-final, 0);
            var reply = State("RESOURCE");
            reply["RESULT"] = new JObject { ["GAINGOLD"] = gain, ["BONUS"] = bonus, ["FINALGOLD"] = final };
            reply["UNITS"] = DrawUnits(Units(), score / 10);
            return reply;
        }

        /// <summary>Three offers, renewed once CARDSHOP_TIME has passed since they were made.</summary>
        static JObject CardShop(Dictionary<string, string> f)
        {
            var shop = (JArray)Account["CARDSHOP"];
            string now = Now();
            if (shop.Count == 0 || DateTime.Parse((string)shop[0]["rtime"], CultureInfo.InvariantCulture).AddSeconds(Const("CARDSHOP_TIME")) < DateTime.UtcNow)
            {
                shop.Clear();
                var units = Units();
                for (int i = 0; i < 3; i++)
                {
                    var u = Pick(units);
                    shop.Add(new JObject { ["seq"] = NextSeq(), ["unit_id"] = u["id"], ["price"] = 500 * (Num(u["rarity"]) + 1), ["count"] = 1, ["rtime"] = now });
                }
            }
            return State("CARDSHOP");
        }

        static JObject CardShopBuy(Dictionary<string, string> f)
        {
            var shop = (JArray)Account["CARDSHOP"];
            var offer = shop.FirstOrDefault(o => (string)o["seq"] == f["seq"]);
            if (offer == null) return Err(1200, "unknown seq");
            if (Pay((int)offer["price"], 0) is JObject e) return e;
            AddCard((int)offer["unit_id"], (int)offer["count"]);
            offer.Remove();
            return State("CARDS", "CARDSHOP", "RESOURCE");
        }

        /// <summary>Ten rows made up from the date (the account's own row among them), ordered by score.</summary>
        static (JArray list, JObject me) Ranking(int day)
        {
            var date = DateTime.UtcNow.Date.AddDays(-day);
            var r = new System.Random(date.Year * 1000 + date.DayOfYear);
            var units = Units();
            var card = Cards.Children<JObject>().OrderByDescending(c => (int)c["research"] + (int)c["enchant"]).FirstOrDefault();
            JObject me = null;
            var rows = new List<JObject>();
            for (int i = 0; i < 10; i++)
            {
                var u = i == 0 && card != null ? UnitOf((int)card["unit_id"]) : units[r.Next(units.Count)];
                string name = (string)u["name"] ?? "";
                if (i == 0 && card != null)
                    name += ((int)card["enchant"] > 0 ? "+" + card["enchant"] : "") + ((int)card["research"] > 0 ? "^" + card["research"] : "");
                var row = new JObject
                {
                    ["nickname"] = i == 0 ? (string)Account["NAME"] : "tanker" + r.Next(1000, 10000),
                    ["score"] = r.Next(100, 10000),
                    ["unitname"] = name,
                    ["stars"] = r.Next(0, 4),
                    ["country"] = (string)u["country"] ?? "UK",
                    ["region"] = "DEV",
                };
                if (i == 0) me = row;
                rows.Add(row);
            }
            rows = rows.OrderByDescending(x => (int)x["score"]).ToList();
            for (int i = 0; i < rows.Count; i++) rows[i]["rank"] = i + 1;
            return (new JArray(rows), (JObject)me.DeepClone());
        }

        /// <summary>The bundled stat table, bzip2-compressed; 304 when If-Modified-Since matches its Last-Modified.</summary>
        static WebReply Stat(WebCall c)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "data", "stat.json");
            string modified = File.GetLastWriteTimeUtc(path).ToString("r", CultureInfo.InvariantCulture);
            if (c.Headers.TryGetValue("If-Modified-Since", out var since) && since == modified)
                return new WebReply { Status = 304, Text = "" };
            var output = new MemoryStream();
            BZip2.Compress(File.OpenRead(path), output, true, 9);
            return new WebReply { Bytes = output.ToArray(), Headers = { ["Last-Modified"] = modified } };
        }
    }
}
