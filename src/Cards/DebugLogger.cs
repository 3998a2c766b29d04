/*
 * Collects two kinds of diagnostics in static state: a growing text log of lines, and a ShortLog
 * that gathers the latest web request, web response, short messages and a parsed verification
 * response. Web bodies and messages are checked against a 3000-character limit. An oversized body
 * is replaced by a placeholder text, and an oversized message drops the whole message set.
 * GetShortLog stamps the subject, hands over the current ShortLog and starts a fresh one, so each
 * call returns only what was recorded since the previous call.
 */
using System;
using System.Linq;
using System.Text;

namespace Cards
{
    /// <summary>The area a log line comes from (GoogleMobileAdsHelper logs its ad events as Ad).</summary>
    public enum DebugLogType { Gameplay, Ad }

    public static class DebugLogger
    {
        /// <summary>
        /// Shared by all callers; ClearLogs swaps in a new builder instead of emptying this one.
        /// </summary>
        static StringBuilder _logs = new StringBuilder();
        static ShortLog _shortLog = new ShortLog();

        const int MAX_MESSAGE_LENGTH = 3000;

        public static void Log(string log, int importanceLevel = 0)
        {
            // Only minute and second are appended, without padding: at 5 min 7 s the line reads
            // "message Time - 5:7".
            var date = " " + string.Format("Time - {0}:{1}", DateTime.Now.Minute, DateTime.Now.Second);
            _logs.AppendLine(log + date);
        }

        public static void Log(string log, DebugLogType type)
        {
            Log(log, (int)type);
        }

        public static void LogError(string logError, int importanceLevel = 0)
        {
            // Unlike Log, no time suffix is added.
            _logs.AppendLine(logError);
        }

        public static void ClearLogs()
        {
            _logs = new StringBuilder();
        }

        public static string LogsString { get { return _logs.ToString(); } }

        public static void LogWebRequest(string url, string body)
        {
            // Starting a new request clears the stored response, so a response from an earlier
            // request is not paired with this one.
            _shortLog.errorMessageBody.webReq = new ShortLog.ErrorMessageBody.WebRequest(url, body.Length < MAX_MESSAGE_LENGTH ? body : "Too long request body");
            _shortLog.errorMessageBody.webResp = null;
        }

        public static void LogWebResponse(long code, string resp)
        {
            _shortLog.errorMessageBody.webResp = new ShortLog.ErrorMessageBody.WebResponse(code, resp.Length < MAX_MESSAGE_LENGTH ? resp : "Too long response");
        }

        public static void LogShortMessages(params string[] messages)
        {
            // One message over the limit discards the whole set, not just that message.
            if (messages.Any(mes => mes.Length > MAX_MESSAGE_LENGTH))
            {
                _shortLog.errorMessageBody.errorMessages = null;
            }
            else
            {
                _shortLog.errorMessageBody.errorMessages = messages;
            }
        }

        public static void LogVerificationFailedResponse(string verificationFailedResponse)
        {
            // Single quotes become double quotes and the text is wrapped in braces, so a body like
            // 'a':1 parses as the JSON object {"a":1}.
            verificationFailedResponse = verificationFailedResponse.Replace('\'', '"');
            _shortLog.errorMessageBody.verificationResp = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>("{" + verificationFailedResponse + "}");
        }

        public static ShortLog GetShortLog(string logSubject)
        {
            _shortLog.errorMessageSubject = logSubject;
            var toReturn = _shortLog;
            _shortLog = new ShortLog();
            return toReturn;
        }
    }
}
