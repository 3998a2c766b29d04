using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Cards;
using Cards.Networking;
using UniRx;
using UnityEngine;
using Xunit;

/// <summary>
/// NetworkManagerBestHttp's rules against a scripted server on the address the code's own Local
/// setting names (127.0.0.1:8000): sequence numbers, signing and the failure branches.
/// </summary>
[Collection("EngineLoop")]
public class NetworkTests : IDisposable
{
    /// <summary>
    /// The same value is set as the Local HMAC key in the constructor, so tests can recompute
    /// signatures.
    /// </summary>
    const string Key = "test-hmac";
    readonly HttpListener _server = new HttpListener();
    /// <summary>
    /// The serving task and the test thread share this list, so every access takes its lock.
    /// </summary>
    readonly List<(string url, string seq, string sign, string body)> _received = new List<(string, string, string, string)>();
    readonly List<HttpListenerContext> _held = new List<HttpListenerContext>();
    readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    /// <summary>
    /// Gets the raw URL and n, the 1-based count of requests to that URL so far, this one included;
    /// the default answers 200 with "{}".
    /// </summary>
    Func<string, int, (int status, string body)> _answer = (url, n) => (200, "{}");

    public NetworkTests()
    {
        EngineLoop.Reset();
        GeneralGonfig.CurrentServer = Servers.Local;
        GeneralGonfig.UseHttp = true;
        // The config component supplies the version and the Local HMAC key.
        new GameObject("config").AddComponent<BuildVersionsConfig>().android =
            new AndroidConfig { version = "1.0.0", hmac = new HmacKeys { Local = Key } };
        PlayerAccount.Instance.unicorn = "u1";
        NetworkManagerBestHttp.Instance.Reset();
        _server.Prefixes.Add("http://127.0.0.1:8000/");
        TestHost.OnFreePort(_server.Start);
        // The loop runs on the thread pool and is not awaited; it ends when the listener is
        // closed.
        Task.Run(Serve);
    }

    public void Dispose()
    {
        // Subscriptions are disposed before the listener closes and the manager resets.
        _subscriptions.Dispose();
        _server.Close();
        NetworkManagerBestHttp.Instance.Reset();
        PlayerAccount.Instance.unicorn = string.Empty;
    }

    async Task Serve()
    {
        while (true)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once the listener is closed, which ends the loop.
            try { ctx = await _server.GetContextAsync(); } catch { return; }
            var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            int n;
            lock (_received)
            {
                _received.Add((ctx.Request.RawUrl, ctx.Request.Headers["X-Req-Seq"], ctx.Request.Headers["X-Request-Sign"], body));
                // For example, the second request to a URL gets n = 2.
                n = _received.Count(r => r.url == ctx.Request.RawUrl);
            }
            var (status, text) = _answer(ctx.Request.RawUrl, n);
            // With status 0 the context gets no response and is kept in _held.
            if (status == 0) { lock (_held) _held.Add(ctx); continue; }
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    static string Sha256(string text)
    {
        // Lowercase hex SHA-256 of the text's UTF-8 bytes.
        return string.Concat(SHA256.HashData(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
    }

    void Send(IObservable<GameRequestResponse> request, Action<GameRequestResponse> onReply)
    {
        // The subscription is kept so that Dispose ends it.
        _subscriptions.Add(request.Subscribe(onReply));
    }

    List<(string url, string seq, string sign, string body)> Received()
    {
        // Returns a copy taken under the lock, so callers can read it while the server adds to it.
        lock (_received) return _received.ToList();
    }

    [Fact]
    public void RequestsGoOutOneAtATimeNumberedAndSigned()
    {
        var replies = new List<int>();
        Send(NetworkManager.Instance.GetRating(), x => replies.Add(x.code));
        Send(NetworkManager.Instance.SaveTutorialStep(3), x => replies.Add(x.code));

        // Waits until both callbacks have fired, within a limit of 3000.
        Assert.True(EngineLoop.RunUntil(() => replies.Count == 2, 3000));
        var sent = Received();
        Assert.Equal(new[] { "/api/v0/profileAct.getRating", "/api/v0/profileAct.saveTutorialStep" }, sent.Select(r => r.url));
        // The two requests go out in order, numbered 0 and 1.
        Assert.Equal(new[] { "0", "1" }, sent.Select(r => r.seq));
        // Without a body, the signature hashes URL + sequence + unicorn + key; with a body
        // (below), the body follows the URL.
        Assert.Equal(Sha256("/api/v0/profileAct.getRating" + "0" + "u1" + Key), sent[0].sign);
        Assert.Equal(Sha256("/api/v0/profileAct.saveTutorialStep" + sent[1].body + "1" + "u1" + Key), sent[1].sign);
    }

    [Fact]
    public void ErrorStatusReachesTheCallerAndAServerErrorGoesToOnServerError()
    {
        // getRating answers 400 with code 979 and getBalance answers 500 with code 17; everything
        // else answers 200.
        _answer = (url, n) => url.EndsWith("getRating") ? (400, "{\"code\":979}")
            : url.EndsWith("getBalance") ? (500, "{\"code\":17}") : (200, "{}");
        var replies = new List<int>();
        var serverErrors = new List<(int status, int code)>();
        NetworkManagerBestHttp.ServerError onError = (data, status, code) => serverErrors.Add((status, code));
        // The handler is removed in finally, so a failed wait cannot leave it attached.
        NetworkManagerBestHttp.OnServerError += onError;
        try
        {
            Send(NetworkManager.Instance.GetRating(), x => replies.Add(x.code));
            Assert.True(EngineLoop.RunUntil(() => replies.Count == 1, 3000));
            Send(NetworkManager.Instance.RequestBalance(), x => replies.Add(x.code));
            // The 500 reply is awaited through OnServerError, not through the caller's callback.
            Assert.True(EngineLoop.RunUntil(() => serverErrors.Count == 1, 3000));
            Send(NetworkManager.Instance.GetServerTime(), x => replies.Add(x.code));
            // Only GetServerTime's reply makes the count 2, so the 500 never reached its caller.
            Assert.True(EngineLoop.RunUntil(() => replies.Count == 2, 3000));
        }
        finally { NetworkManagerBestHttp.OnServerError -= onError; }

        // 400 with code 979: the caller gets it and the number is handed back for the next request.
        Assert.Equal(new[] { 400, 200 }, replies);
        // Exactly one server error, carrying status 500 and code 17.
        Assert.Equal(new[] { (500, 17) }, serverErrors);
        // getRating takes 0 and gets 979, so getBalance reuses 0, and GetServerTime then gets 1.
        Assert.Equal(new[] { "0", "0", "1" }, Received().Select(r => r.seq));
    }

    [Fact]
    public void ReconnectResendsTheHeldRequestUnderTheServersNextNumberBeforeTheQueue()
    {
        // The first try of "hang" gets no answer; the ping says the server handled up to #0.
        _answer = (url, n) => url.EndsWith("utils.ping") ? (200, "{\"xrs\":0}")
            : url.EndsWith("hang") && n == 1 ? (0, null) : (200, "{}");
        var replies = new List<string>();
        Send(NetworkManager.Instance.GetRating(), x => replies.Add("rating"));
        Assert.True(EngineLoop.RunUntil(() => replies.Count == 1, 3000));

        // A raw GameRequest with the full URL, sent straight to the manager.
        var held = new GameRequest { url = "http://127.0.0.1:8000/api/v0/profileAct.hang", callback = x => replies.Add("hang") };
        NetworkManagerBestHttp.Instance.SendGameRequest(held);
        // Waits until the server holds the first try of "hang", numbered 1.
        Assert.True(EngineLoop.RunUntil(() => Received().Count == 2, 3000));
        Send(NetworkManager.Instance.GetServerTime(), x => replies.Add("time"));
        // What the TimedOut branch does for the request in flight.
        NetworkManagerBestHttp.Instance.Reconnect(held);

        Assert.True(EngineLoop.RunUntil(() => replies.Count == 3, 3000));
        Assert.Equal(new[] { "rating", "hang", "time" }, replies);
        // rating 0, hang 1, the ping with no number, hang again as 1 (xrs 0 + 1), then time 2.
        Assert.Equal(new[] { "0", "1", null, "1", "2" }, Received().Select(r => r.seq));
        // The time scale is back at 1 after the reconnect.
        Assert.Equal(1f, Time.timeScale);

        // The abandoned first try is ended here, so that its late reply lands in this test.
        int errors = 0;
        NetworkManagerBestHttp.ServerError onError = (data, status, code) => errors++;
        NetworkManagerBestHttp.OnServerError += onError;
        // The held first try is answered 500, and exactly one server error must follow.
        lock (_held) _held.ForEach(c => { c.Response.StatusCode = 500; c.Response.Close(); });
        Assert.True(EngineLoop.RunUntil(() => errors == 1, 3000));
        NetworkManagerBestHttp.OnServerError -= onError;
    }

    [Fact]
    public void ARequestTheServerAsksToRepeatHoldsTheQueueUntilAReset()
    {
        // getRating answers 503 with code 275.
        _answer = (url, n) => url.EndsWith("getRating") ? (503, "{\"code\":275}") : (200, "{}");
        var replies = new List<string>();
        Send(NetworkManager.Instance.GetRating(), x => replies.Add("rating"));
        Assert.True(EngineLoop.RunUntil(() => Received().Count == 1, 3000));
        // Once the 503 reply is in, the queue stays stopped.
        System.Threading.Thread.Sleep(300);
        EngineLoop.RunFrames(3);
        Send(NetworkManager.Instance.GetServerTime(), x => replies.Add("time"));
        EngineLoop.RunFrames(3);
        // GetServerTime stayed queued: the server still has only the rating request.
        Assert.Single(Received());

        // Reset restarts the queue, and a new GetServerTime goes through.
        NetworkManagerBestHttp.Instance.Reset();
        Send(NetworkManager.Instance.GetServerTime(), x => replies.Add("time"));
        Assert.True(EngineLoop.RunUntil(() => replies.Count == 1, 3000));
        // When the first callback fires, it is the new time request's; the rating callback has not
        // fired.
        Assert.Equal(new[] { "time" }, replies);
    }
}
