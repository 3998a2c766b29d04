// Stand-in for BestHTTP's HTTPRequest (replacement over System.Net.Http.HttpClient): the request is sent on a
// worker, and its Callback runs on the main thread at the start of a frame (UnityEngine.EngineLoop.Post).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public enum HTTPMethods { Get, Post }

    /// <summary>The states before Finished are the ones of a request still in flight.</summary>
    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public class HTTPRequest
    {
        static readonly HttpRequestOptionsKey<HTTPRequest> RequestKey = new HttpRequestOptionsKey<HTTPRequest>("BestHTTP.HTTPRequest");

        static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false,
            ConnectCallback = ConnectAsync
        }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        static int s_InFlight;
        static readonly AutoResetEvent s_Replied = new AutoResetEvent(false);

        static HTTPRequest() { UnityEngine.EngineLoop.OnFrame += PaceFrames; }

        /// <summary>
        /// While requests are in flight and frames run unpaced (EngineLoop.Pace 0), a frame waits up to
        /// one frame's real time for a reply, so simulated time (and the timeouts counted in it) never
        /// runs ahead of the network.
        /// </summary>
        static void PaceFrames()
        {
            if (UnityEngine.EngineLoop.Pace <= 0 && Volatile.Read(ref s_InFlight) > 0)
                s_Replied.WaitOne(TimeSpan.FromSeconds(UnityEngine.Time.FrameSeconds));
        }

        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        CancellationTokenSource _cancel;
        bool _aborted;
        bool _connectTimedOut;

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public OnRequestFinishedDelegate Callback;
        public byte[] RawData { get; set; }
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, null) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public void SetHeader(string name, string value)
        {
            _headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            _headers.Add(new KeyValuePair<string, string>(name, value ?? string.Empty));
        }

        public string GetFirstHeaderValue(string name)
        {
            foreach (var h in _headers)
                if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase))
                    return h.Value;
            return null;
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            _cancel = new CancellationTokenSource();
            var message = BuildMessage();
            Interlocked.Increment(ref s_InFlight);
            Task.Run(() => Run(message, _cancel.Token));
            return this;
        }

        /// <summary>A request still in flight ends as Aborted; its Callback still runs, with no response.</summary>
        public void Abort()
        {
            if (State >= HTTPRequestStates.Finished) return;
            _aborted = true;
            if (_cancel != null) _cancel.Cancel();
            else Finish(HTTPRequestStates.Aborted, null, null);
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
            message.Options.Set(RequestKey, this);
            if (RawData != null)
                message.Content = new ByteArrayContent(RawData);
            foreach (var h in _headers)
            {
                if (message.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                if (message.Content == null) message.Content = new ByteArrayContent(new byte[0]);
                message.Content.Headers.Remove(h.Key);
                message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return message;
        }

        async Task Run(HttpRequestMessage message, CancellationToken aborted)
        {
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(aborted))
            {
                timeout.CancelAfter(Timeout);
                try
                {
                    using (var reply = await Client.SendAsync(message, timeout.Token))
                    {
                        var data = await reply.Content.ReadAsByteArrayAsync(timeout.Token);
                        Finish(HTTPRequestStates.Finished, new HTTPResponse(reply, data), null);
                    }
                }
                catch (Exception e)
                {
                    var state = _aborted ? HTTPRequestStates.Aborted
                        : _connectTimedOut ? HTTPRequestStates.ConnectionTimedOut
                        : timeout.IsCancellationRequested ? HTTPRequestStates.TimedOut
                        : HTTPRequestStates.Error;
                    Finish(state, null, state == HTTPRequestStates.Error ? e : null);
                }
                finally
                {
                    Interlocked.Decrement(ref s_InFlight);
                    s_Replied.Set();
                }
            }
        }

        void Finish(HTTPRequestStates state, HTTPResponse response, Exception exception)
        {
            UnityEngine.EngineLoop.Post(() =>
            {
                if (_aborted) { state = HTTPRequestStates.Aborted; response = null; }
                State = state;
                Response = response;
                Exception = exception;
                if (Callback != null) Callback(this, response);
            });
        }

        static async ValueTask<System.IO.Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken token)
        {
            HTTPRequest request;
            context.InitialRequestMessage.Options.TryGetValue(RequestKey, out request);
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            using (var connect = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                if (request != null) connect.CancelAfter(request.ConnectTimeout);
                try
                {
                    await socket.ConnectAsync(context.DnsEndPoint, connect.Token);
                    return new NetworkStream(socket, true);
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested && request != null)
                {
                    socket.Dispose();
                    request._connectTimedOut = true;
                    throw;
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            }
        }
    }
}
