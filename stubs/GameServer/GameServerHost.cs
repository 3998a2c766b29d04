// Stands in for the game's server: answers, on http://127.0.0.1:8000, the paths of
// src/Cards/Networking/ApiPaths.cs that NetworkManager calls, computed from the request and one stored
// profile (a JSON file), with the balance served from src/Assets/Resources/Configs/Balance.json.
// Wire: NetworkManagerBestHttp / GameRequest (X-Unicorn, X-Req-Seq, X-Request-Sign headers, JSON body on POST).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class Program
    {
        /// <summary>
        /// Args: --port N, --profile PATH, --balance PATH, --hmac KEY, --no-stdin (or the env vars
        /// GAMESERVER_PORT, GAMESERVER_PROFILE, GAMESERVER_BALANCE, GAMESERVER_HMAC, GAMESERVER_NO_STDIN).
        /// Stops on Ctrl+C, SIGTERM or when stdin closes (unless --no-stdin).
        /// </summary>
        public static int Main(string[] args)
        {
            int port = int.Parse(Option(args, "--port", "GAMESERVER_PORT") ?? "8000");
            string profile = Option(args, "--profile", "GAMESERVER_PROFILE") ?? "server-profile.json";
            string balance = Option(args, "--balance", "GAMESERVER_BALANCE");
            string hmac = Option(args, "--hmac", "GAMESERVER_HMAC");
            bool watchStdin = Array.IndexOf(args, "--no-stdin") < 0 && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAMESERVER_NO_STDIN"));

            var stop = new ManualResetEventSlim();
            using (var host = GameServerHost.Start(port, profile, balance, hmac))
            {
                Console.WriteLine($"GameServer listening on http://127.0.0.1:{port}/ profile={Path.GetFullPath(profile)} balance={host.BalancePath ?? "(not found)"}");
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
                if (watchStdin)
                    new Thread(() => { try { while (Console.In.ReadLine() != null) { } } catch { } stop.Set(); }) { IsBackground = true }.Start();
                stop.Wait();
            }
            Console.WriteLine("GameServer stopped");
            return 0;
        }

        static string Option(string[] args, string name, string env)
        {
            int i = Array.IndexOf(args, name);
            if (i >= 0 && i + 1 < args.Length) return args[i + 1];
            string v = Environment.GetEnvironmentVariable(env);
            return string.IsNullOrEmpty(v) ? null : v;
        }
    }

    /// <summary>
    /// The HTTP side: one HttpListener, requests handled one at a time against the stored state.
    /// </summary>
    public sealed class GameServerHost : IDisposable
    {
        public static Action<string> Log = Console.WriteLine;

        readonly HttpListener _listener = new HttpListener();
        readonly GameRules _rules;
        readonly string _hmacKey;
        readonly object _lock = new object();
        readonly Thread _thread;

        public int Port { get; }
        public string ProfilePath => _rules.ProfilePath;
        public string BalancePath => _rules.Balance.Path;

        GameServerHost(int port, string profilePath, string balancePath, string hmacKey)
        {
            Port = port;
            _hmacKey = hmacKey;
            _rules = new GameRules(profilePath, balancePath ?? Balance.FindDefault());
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
        }

        /// <summary>Starts listening on 127.0.0.1:port; dispose to stop. The profile file is created on first write.</summary>
        public static GameServerHost Start(int port = 8000, string profilePath = "server-profile.json", string balancePath = null, string hmacKey = null)
        {
            return new GameServerHost(port, profilePath, balancePath, hmacKey);
        }

        void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch { break; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            int code;
            string body;
            try
            {
                string reqBody;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    reqBody = reader.ReadToEnd();
                lock (_lock)
                    (code, body) = Answer(ctx.Request, reqBody);
            }
            catch (Exception e)
            {
                code = 500;
                body = Error(500, e.Message);
            }

            try
            {
                Log?.Invoke($"[GameServer] {ctx.Request.HttpMethod} {ctx.Request.RawUrl} -> {code}");
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                ctx.Response.StatusCode = code;
                ctx.Response.ContentType = "application/json; charset=UTF-8";
                ctx.Response.AddHeader("X-API-Version", "1.0.0");
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch
            {
                // The client went away.
            }
        }

        (int, string) Answer(HttpListenerRequest req, string reqBody)
        {
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
            if (path == "/Balance.json")
                return Served(_rules.Balance.Text);

            const string api = "/api/v0/";
            if (!path.StartsWith(api))
                return (404, Error(404, "Unknown path"));

            // The action is the last path segment; "profileAct.getTestOpponent&opponentId=5" carries its
            // arguments after '&' with no '?'.
            string action = path.Substring(path.LastIndexOf('/') + 1);
            var args = new JObject();
            string[] parts = action.Split('&');
            action = parts[0];
            for (int i = 1; i < parts.Length; i++) AddPair(args, parts[i]);
            foreach (string pair in req.Url.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
                AddPair(args, Uri.UnescapeDataString(pair));

            JToken body = null;
            if (!string.IsNullOrWhiteSpace(reqBody))
            {
                try { body = JToken.Parse(reqBody); }
                catch { body = new JValue(reqBody); }
            }

            string unicorn = req.Headers["X-Unicorn"] ?? string.Empty;
            string seq = req.Headers["X-Req-Seq"];
            bool hasSeq = int.TryParse(seq, out int seqNumber);
            switch (action)
            {
                case "accounts.getAccount":
                    var account = _rules.GetAccount((string)args["gclientid"], (string)args["gclientsecret"]);
                    if (account.Item1 == 200 && hasSeq) _rules.SetLastSeq(seqNumber);
                    _rules.Save();
                    return account;
                case "utils.getServerTime":
                    if (hasSeq && _rules.IsSession(unicorn)) _rules.SetLastSeq(seqNumber);
                    return (200, GameRules.Now().ToString("0"));
                case "utils.ping":
                    return (200, new JObject { ["xrs"] = _rules.LastSeq(unicorn) }.ToString(Newtonsoft.Json.Formatting.None));
                case "utils.logEvent":
                    Log?.Invoke("[GameServer] log event: " + reqBody);
                    return (200, new JObject { ["ok"] = true }.ToString(Newtonsoft.Json.Formatting.None));
                case "utils.purchaseValidation":
                    return (200, new JObject { ["isValid"] = false }.ToString(Newtonsoft.Json.Formatting.None));
                case "profileAct.getBalance":
                    if (hasSeq && _rules.IsSession(unicorn)) _rules.SetLastSeq(seqNumber);
                    return Served(_rules.Balance.Text);
            }

            if (!_rules.IsSession(unicorn))
                return (401, Error(401, "Unknown session"));

            if (_hmacKey != null)
            {
                string signed = req.RawUrl + (req.HttpMethod == "POST" ? reqBody : string.Empty) + seq + unicorn + _hmacKey;
                if (!string.Equals(req.Headers["X-Request-Sign"], Sha256Hex(signed), StringComparison.OrdinalIgnoreCase))
                    return (401, Error(401, "Wrong request sign"));
            }
            if (hasSeq)
                _rules.SetLastSeq(seqNumber);

            var result = _rules.Act(action, new Args(body, args));
            _rules.Save();
            return result;
        }

        (int, string) Served(string text)
        {
            return text == null ? (404, Error(404, "Balance.json not found")) : (200, text);
        }

        static void AddPair(JObject args, string pair)
        {
            int eq = pair.IndexOf('=');
            if (eq > 0) args[pair.Substring(0, eq)] = pair.Substring(eq + 1);
        }

        public static string Error(int code, string message)
        {
            return new JObject { ["code"] = code, ["message"] = message }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static string Sha256Hex(string text)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch { }
            _thread.Join(2000);
        }
    }

    /// <summary>
    /// A request's arguments: the JSON body merged with the URL's; a missing name falls back to a
    /// bare body value or the body's only property.
    /// </summary>
    public sealed class Args
    {
        public readonly JToken Body;
        readonly JObject _url;

        public Args(JToken body, JObject url)
        {
            Body = body;
            _url = url;
        }

        public JToken Get(string name)
        {
            if (Body is JObject o)
            {
                var p = o.GetValue(name, StringComparison.OrdinalIgnoreCase);
                if (p != null) return p;
            }
            var u = _url.GetValue(name, StringComparison.OrdinalIgnoreCase);
            if (u != null) return u;
            if (Body is JValue) return Body;
            if (Body is JObject one && one.Count == 1) return one.Properties().First().Value;
            return null;
        }

        public int Int(string name, int fallback = 0)
        {
            var t = Get(name);
            if (t == null) return fallback;
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) return (int)t;
            return int.TryParse((string)t, out int v) ? v : fallback;
        }

        public bool Bool(string name)
        {
            var t = Get(name);
            if (t == null) return false;
            if (t.Type == JTokenType.Boolean) return (bool)t;
            if (t.Type == JTokenType.Integer) return (int)t != 0;
            return bool.TryParse((string)t, out bool v) && v;
        }

        public string Str(string name)
        {
            var t = Get(name);
            return t == null || t.Type == JTokenType.Null ? null : (t.Type == JTokenType.String ? (string)t : t.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
