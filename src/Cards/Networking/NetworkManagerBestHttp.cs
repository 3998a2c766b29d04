/*
 * Sends game API calls one at a time through BestHTTP, using a FIFO queue so that at most one
 * request is in flight. SendGameRequest enqueues, ProcessRequestQueue starts the next request only
 * when nothing is active, on hold or kept for repeating, and PerformGameRequest numbers it with
 * requestSeq, signs it and sends it. Each completion callback clears the active request, routes
 * failures to the error, update or reconnect events, checks response headers for version changes,
 * and then pulls the next queued request. On a timeout, Reconnect pings the server and compares
 * its last handled sequence number with the local one to decide whether to resend.
 */
using BestHTTP;
using SimpleJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Cards.Networking
{
    public class NetworkManagerBestHttp
    {
        private static NetworkManagerBestHttp _instance = null;
        /// <summary>
        /// Created on first access; the private constructor makes this the only way to get an
        /// instance.
        /// </summary>
        public static NetworkManagerBestHttp Instance
        {
            get
            {
                return _instance ?? (_instance = new NetworkManagerBestHttp());
            }
        }

        public delegate void ServerError(string data, int statusCode, int errorCode);
        public delegate void Callback();
        public delegate void ReconnectCallback(bool inProgress);

        public static event ServerError OnServerError;
        public static event Callback OnNeedRestart;
        public static event Callback OnNeedUpdate;
        public static event ReconnectCallback OnReconnectCallback;

        private Semver.SemVersion _apiVersion;
        public Semver.SemVersion ApiVersion
        {
            get { return _apiVersion; }
            private set { _apiVersion = value; }
        }

        public int ResourcesVersionClient = 0;
        public int ResourcesVersionServer = 0;

        /// <summary>
        /// Number of the next request to send. PerformGameRequest writes it into X-Req-Seq and then
        /// increments it, so after sending request N it holds N+1.
        /// </summary>
        public int requestSeq = 0;

        private Queue<GameRequest> _requestsQueue = new Queue<GameRequest>();
        private NetworkManagerBestHttp()
        {
        }

        private HTTPRequest _activeRequest;
        /// <summary>
        /// Request whose timeout started Reconnect; while set, Reconnect ignores further calls and
        /// the queue does not advance.
        /// </summary>
        private GameRequest _requestOnHold;
        /// <summary>
        /// Set when a 503 reply carries code 275; while set, ProcessRequestQueue does not dequeue,
        /// and only Reset clears it.
        /// </summary>
        private GameRequest _requestToRepeat;
        private bool _isBlocked = false;

        /// <summary>
        /// Empties the queue, aborts a request that has not reached a final state, and zeroes the
        /// sequence so the next request goes out as 0; ApiVersion is cleared so the next response
        /// records a new one.
        /// </summary>
        public void Reset()
        {
            _requestsQueue.Clear();

            if (_activeRequest != null && _activeRequest.State < HTTPRequestStates.Finished)
            {
                _activeRequest.Abort();
            }

            ApiVersion = null;
            _activeRequest = null;
            _requestOnHold = null;
            _requestToRepeat = null;
            requestSeq = 0;
            _isBlocked = false;
        }

        /// <summary>
        /// After Block, SendGameRequest still dequeues requests, but PerformGameRequest returns at
        /// once, so each one is dropped unsent until Reset is called.
        /// </summary>
        public void Block()
        {
            Reset();
            _isBlocked = true;
        }

        public void Update()
        {

        }

        /// <summary>
        /// Called when a game request times out. It holds that request, pauses game time and sends
        /// a ping whose xrs field gives the sequence number the server last handled.
        /// </summary>
        public void Reconnect(GameRequest gameRequest)
        {
            if (_requestOnHold != null)
                return;

            _requestOnHold = gameRequest;

            if (OnReconnectCallback != null)
                OnReconnectCallback(true);

            // Time scale goes back to 1 only when the ping finishes with status 200; the other
            // branches leave it at 0.
            Time.timeScale = 0;

            var apiPing = ApiPaths.ApiPathPing;
            var request = new HTTPRequest(new Uri(apiPing), (req, resp) =>
            {
                if (OnReconnectCallback != null)
                    OnReconnectCallback(false);

                if (req.State == HTTPRequestStates.Finished && resp.StatusCode == 200)
                {
                    Debug.Log(resp.DataAsText);

                    var jsonObject = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(resp.DataAsText);
                    var serverSeq = jsonObject.Get<int>("xrs");
                    Time.timeScale = 1;

                    // requestSeq already points past the held request. Example: the held request
                    // went out as 4, so requestSeq is 5 and localSeq is 4.
                    int localSeq = requestSeq - 1;

                    // The server handled the held request. With no callback there is nothing to
                    // deliver, so the queue moves on; with a callback its response is lost and is
                    // reported as a timeout.
                    if (localSeq == serverSeq)
                    {
                        if (_requestOnHold.callback == null)
                        {
                            _requestOnHold = null;
                            _activeRequest = null;
                            ProcessRequestQueue();
                        }
                        else
                        {
                            if (OnServerError != null)
                                OnServerError("connection timeout", -1, -1);
                        }
                    }
                    else
                    {
                        // Example: localSeq 4 and xrs 3 means request 4 never arrived, so
                        // requestSeq is set back to 4 and the held request is sent again under
                        // that number.
                        if (serverSeq < localSeq)
                        {
                            _activeRequest = null;
                            requestSeq = serverSeq + 1;
                            GameRequest hold = _requestOnHold;
                            _requestOnHold = null;
                            PerformGameRequest(hold);
                        }
                        else
                        {
                            if (OnServerError != null)
                                OnServerError("connection timeout", -1, -1);
                        }
                    }
                }
                else
                {
                    if (OnServerError != null)
                        OnServerError("connection timeout", -1, -1);
                }
            });
            request.ConnectTimeout = TimeSpan.FromSeconds(30);
            request.Timeout = TimeSpan.FromSeconds(30);
            request.SetHeader("X-Platform-Version", BuildVersionsConfig.Instance.GetPlatformVersion());
            request.SetHeader("X-Unicorn", PlayerAccount.Instance.unicorn);
            request.Send();
        }

        /// <summary>
        /// Returns without doing anything while a request is active, the queue is empty, a request
        /// is held for Reconnect or one is kept for repeating; otherwise it sends the oldest queued
        /// request.
        /// </summary>
        void ProcessRequestQueue()
        {
            if (_activeRequest != null)
                return;

            if (_requestsQueue.Count <= 0)
                return;

            if (_requestOnHold != null) return;

            if (_requestToRepeat != null) return;

            var currentGameRequest = _requestsQueue.Dequeue();

            PerformGameRequest(currentGameRequest);
        }

        public void SendGameRequest(GameRequest gameRequest)
        {
            _requestsQueue.Enqueue(gameRequest);
            ProcessRequestQueue();
        }

        private void PerformGameRequest(GameRequest gameRequest)
        {
            if (_isBlocked) return;

            var request = gameRequest.CreateRequest();

            // The signed text is the path and query, the POST body, the sequence number, the
            // X-Unicorn value when present and the GetHmacKey value, in that order. Example: POST
            // /a?b=1 with body {} as request 7 hashes "/a?b=1{}7" followed by the unicorn and the
            // key.
            StringBuilder sb = new StringBuilder();
            sb.Append(request.Uri.PathAndQuery);

            if (request.MethodType == HTTPMethods.Post)
                sb.Append(gameRequest.bodyData);

            request.SetHeader("X-Req-Seq", requestSeq.ToString());
            sb.Append(requestSeq);
            // Incremented as soon as the number is used, so a failed request still consumes it
            // unless an error code below steps it back.
            requestSeq++;

            if (!string.IsNullOrEmpty(PlayerAccount.Instance.unicorn))
            {
                request.SetHeader("X-Unicorn", PlayerAccount.Instance.unicorn);
                sb.Append(PlayerAccount.Instance.unicorn);
            }
            sb.Append(BuildVersionsConfig.Instance.GetHmacKey());
            request.SetHeader("X-Request-Sign", GameHelper.sha256_hash(sb.ToString()));
            request.SetHeader("X-Platform-Version", BuildVersionsConfig.Instance.GetPlatformVersion());

            var timeSendRequest = DateTime.UtcNow;

            // Runs when BestHTTP finishes the request in any state. Only a 200 reply reaches the
            // caller directly; an abort counts as neither success nor failure and falls through to
            // the header check and the next queued request.
            request.Callback += ( req, resp ) =>
            {
                Debug.Log($"<~~ {req.Uri} - {DateTime.UtcNow.Subtract(timeSendRequest).TotalMilliseconds} ms");
                bool failed = false;

                switch (req.State)
                {
                    // request is finished, without any error
                    case HTTPRequestStates.Finished:

                        if (resp.StatusCode == 200)
                        { 
                            gameRequest.callback?.Invoke(new GameRequestResponse(resp.DataAsText, resp.StatusCode));
                        }
                        else
                        {
                            failed = true;
                        }
                        break;

                    case HTTPRequestStates.Aborted:
                        break;

                    case HTTPRequestStates.ConnectionTimedOut:
                        failed = true;
                        break;

                    // A timeout hands over to Reconnect and returns before _activeRequest is
                    // cleared, which keeps the queue stopped until the ping result is handled.
                    case HTTPRequestStates.TimedOut:
                        Reconnect(gameRequest);
                        return;

                    default:
                        failed = true;
                        break;
                }

                _activeRequest = null;

                if (failed)
                {
                    // Shared error handling applies when there is no response or the status is 500
                    // or 401; otherwise a request with a callback gets the failed response itself.
                    bool allowAutoReconnect = resp == null ||
                        resp.StatusCode == 500 ||
                        resp.StatusCode == 401;

                    Debug.LogWarning("GameRequest Failed!");
                    Debug.LogWarning("url: " + request.Uri + " : " + (resp != null ? resp.StatusCode : -1));
                    Debug.Log("response: " + (resp != null ? resp.DataAsText : "null"));

                    string response = resp?.DataAsText;

                    // Code 862 in a 400 reply raises OnNeedUpdate and stops further handling; code
                    // 979 steps requestSeq back so the next request reuses the number just spent.
                    if (response != null && resp.StatusCode == 400)
                    {
                        int errCode;
                        try
                        {
                            var jsonObject =
                                SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
                            errCode = jsonObject.Get<int>("code");
                        }
                        catch
                        {
                            errCode = -1;
                        }

                        if (errCode == 862 && OnNeedUpdate != null)
                        {
                            OnNeedUpdate();

                            return;
                        }

                        if (errCode == 979)
                        {
                            requestSeq -= 1;
                        }
                    }

                    // In a 503 reply, code 275 keeps the request in _requestToRepeat and returns,
                    // which stalls the queue; code 937 steps requestSeq back by one.
                    if (response != null && resp.StatusCode == 503)
                    {
                        int errCode;
                        try
                        {
                            var jsonObject =
                                SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
                            errCode = jsonObject.Get<int>("code");
                        }
                        catch
                        {
                            errCode = -1;
                        }

                        if (errCode == 275)
                        {
                            _requestToRepeat = gameRequest;
                            return;
                        }

                        if (errCode == 937)
                        {
                            requestSeq -= 1;
                        }
                    }

                    // Requests without a callback also report through OnServerError, as nothing
                    // else would be notified. Code 937 is reported with the raw response before
                    // the error logging below.
                    if (allowAutoReconnect || gameRequest.callback == null)
                    {
                        int statusCode = resp != null ? resp.StatusCode : -1;
                        int errCode = -1;

                        if (response != null)
                        {
                            try
                            {
                                var jsonObject =
                                    SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
                                errCode = jsonObject.Get<int>("code");
                            }
                            catch
                            {
                                errCode = -1;
                            }

                            if (errCode == 937 && OnServerError != null)
                            {
                                OnServerError(response, statusCode, errCode);

                                return;
                            }
                        }

                        Debug.LogError("request state: " + req.State);
                        Debug.LogError("request exception: " + (req.Exception != null ? req.Exception.ToString() : "null"));

                        if (OnServerError != null)
                            OnServerError(response, statusCode, errCode);

                        return;
                    }

                    // Reached only with a response, because a null response makes
                    // allowAutoReconnect true.
                    gameRequest.callback(new GameRequestResponse(response, resp.StatusCode));
                }

                if (resp != null)
                    CheckNeedRestart(resp);

                // Every return above skips both the header check and this call, so the queue then
                // waits for the next SendGameRequest.
                ProcessRequestQueue();
            };

            // Marked active before Send so that ProcessRequestQueue calls made meanwhile do not
            // start a second request.
            _activeRequest = request;

            _activeRequest.Send();
            Debug.Log($"~~> {_activeRequest.Uri} : #{request.GetFirstHeaderValue("X-Req-Seq")}");
        }

        /// <summary>
        /// The balance version header is read only while no game is active, and any difference from
        /// ResourcesVersionClient asks for a restart. The first parsed X-API-Version is stored;
        /// later ones ask for a restart only when major or minor differs, so 1.2.3 to 1.2.9 is
        /// ignored but 1.2.3 to 1.3.0 is not.
        /// </summary>
        public void CheckNeedRestart(HTTPResponse resp)
        {
            int resourcesVersion = -1;
            bool restartNeeded = false;

            if ((GameController.Instance == null || !GameController.Instance.GameActive) && int.TryParse(resp.GetFirstHeaderValue("X-Balance-Version"), out resourcesVersion))
            {
                ResourcesVersionServer = resourcesVersion;
                restartNeeded = !(ResourcesVersionServer == ResourcesVersionClient);
            }

            if (ApiVersion == null)
            {
                // If the header does not parse, _apiVersion stays null and the next response tries
                // again.
                Semver.SemVersion.TryParse(resp.GetFirstHeaderValue("X-API-Version"), out _apiVersion);

                Debug.Log("api version: " + resp.GetFirstHeaderValue("X-API-Version"));
            }
            else
            {
                Semver.SemVersion apiVersionServer;

                if (Semver.SemVersion.TryParse(resp.GetFirstHeaderValue("X-API-Version"), out apiVersionServer)
                    && apiVersionServer != ApiVersion)
                {
                    restartNeeded |= apiVersionServer.Major != ApiVersion.Major || apiVersionServer.Minor != ApiVersion.Minor;
                }
            }

            if (restartNeeded)
            {
                if (OnNeedRestart != null)
                    OnNeedRestart();
            }
        }
    }
}
