/*
 * Builds a JSON error log: a subject plus a body holding the web request, the web response, error
 * messages and a verification response. WebRequest and WebResponse parse raw body text into
 * JsonObjects when constructed, and fall back to null on empty or unparseable text. Each
 * ToJsonObject returns a nested object for its parent to embed. Each ToString builds the same
 * shape and serializes it, so calling ShortLog.ToString walks the whole tree.
 */
using System;
using System.Collections.Generic;

namespace Cards
{
    [Serializable]
    public class ShortLog
    {
        public string errorMessageSubject;
        public ErrorMessageBody errorMessageBody;

        public ShortLog()
        {
            // The body is created up front so that a log with only a subject still serializes a
            // full body: an empty request, and a response with code 0.
            errorMessageBody = new ErrorMessageBody();
        }

        public override string ToString()
        {
            var jObject = new SimpleJson.JsonObject();
            jObject.Add("errorMessageSubject", errorMessageSubject);
            // A null body is written as an explicit JSON null, not left out.
            jObject.Add("errorMessageBody", errorMessageBody == null ? null : errorMessageBody.ToJsonObject());
            return jObject.ToString();
        }

        [Serializable]
        public class ErrorMessageBody
        {
            public WebRequest webReq;
            public WebResponse webResp;
            public string[] errorMessages;
            public SimpleJson.JsonObject verificationResp;

            public ErrorMessageBody()
            {
                // Defaults from the parameterless constructors serialize as url null, reqBody
                // null, code 0 and resp null.
                webReq = new WebRequest();
                webResp = new WebResponse();
            }

            public override string ToString()
            {
                var jObject = new SimpleJson.JsonObject();
                jObject.Add("webReq", webReq == null ? null : webReq.ToJsonObject());
                jObject.Add("webResp", webResp == null ? null : webResp.ToJsonObject());

                var jErrorMessages = new SimpleJson.JsonArray();
                // The errorMessages key is left out entirely when the array is null or empty,
                // while the other keys are written as null. For example, new string[0] produces no
                // errorMessages key.
                if (errorMessages != null && errorMessages.Length > 0)
                {
                    // The cast relies on array covariance: a string[] is usable as an
                    // IEnumerable<object>.
                    jErrorMessages.AddRange((IEnumerable<object>)errorMessages);
                    jObject.Add("errorMessages", jErrorMessages);
                }

                jObject.Add("verificationResp", verificationResp);
                return jObject.ToString();
            }

            /// <summary>
            /// Same content as ToString, but it returns the object itself so that ShortLog.ToString
            /// can nest real JSON rather than an escaped string.
            /// </summary>
            public SimpleJson.JsonObject ToJsonObject()
            {
                var jObject = new SimpleJson.JsonObject();
                jObject.Add("webReq", webReq == null ? null : webReq.ToJsonObject());
                jObject.Add("webResp", webResp == null ? null : webResp.ToJsonObject());

                var jErrorMessages = new SimpleJson.JsonArray();
                if (errorMessages != null && errorMessages.Length > 0)
                {
                    jErrorMessages.AddRange((IEnumerable<object>)errorMessages);
                    jObject.Add("errorMessages", jErrorMessages);
                }

                jObject.Add("verificationResp", verificationResp);
                return jObject;
            }

            [Serializable]
            public class WebRequest
            {
                public string url;
                public SimpleJson.JsonObject reqBody;

                public WebRequest()
                {
                }

                /// <summary>
                /// Parses the request body into a JsonObject; a null or empty body gives null.
                /// </summary>
                public WebRequest(string url, string body)
                {
                    this.url = url;
                    try
                    {
                        if (!string.IsNullOrEmpty(body))
                        {
                            reqBody = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(body);
                        }
                        else
                        {
                            reqBody = null;
                        }
                    }
                    catch
                    {
                        reqBody = null;
                    }
                }

                public override string ToString()
                {
                    var jObject = new SimpleJson.JsonObject();
                    jObject.Add("url", url);
                    jObject.Add("reqBody", reqBody);
                    return jObject.ToString();
                }

                public SimpleJson.JsonObject ToJsonObject()
                {
                    return new SimpleJson.JsonObject {{"url", url}, {"reqBody", reqBody}};
                }
            }

            [Serializable]
            public class WebResponse
            {
                public long code;
                public SimpleJson.JsonObject resp;

                public WebResponse()
                {
                }

                /// <summary>
                /// Mirrors the WebRequest constructor: a failed or empty parse leaves resp null,
                /// while the status code is always kept.
                /// </summary>
                public WebResponse(long code, string resp)
                {
                    this.code = code;
                    try
                    {
                        if (!string.IsNullOrEmpty(resp))
                        {
                            this.resp = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(resp);
                        }
                        else
                        {
                            this.resp = null;
                        }
                    }
                    catch
                    {
                        this.resp = null;
                    }
                }

                public override string ToString()
                {
                    var jObject = new SimpleJson.JsonObject();
                    jObject.Add("code", code);
                    jObject.Add("resp", resp);
                    return jObject.ToString();
                }

                public SimpleJson.JsonObject ToJsonObject()
                {
                    return new SimpleJson.JsonObject {{"code", code}, {"resp", resp}};
                }
            }
        }
    }
}
