// Stand-in for BestHTTP's HTTPResponse: status, body and headers of a finished request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        public int StatusCode { get; private set; }
        /// <summary>
        /// Only 2xx codes count as success in this stub, while BestHTTP's HTTPResponse also treats
        /// 304 Not Modified as success.
        /// </summary>
        public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }
        public byte[] Data { get; private set; }
        public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
        public Dictionary<string, List<string>> Headers { get; private set; }

        internal HTTPResponse(HttpResponseMessage reply, byte[] data)
        {
            StatusCode = (int)reply.StatusCode;
            Data = data;
            Headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var h in reply.Headers.Concat(reply.Content.Headers))
                Headers[h.Key] = h.Value.ToList();
        }

        public string GetFirstHeaderValue(string name)
        {
            List<string> values;
            return Headers.TryGetValue(name, out values) && values.Count > 0 ? values[0] : null;
        }
    }
}
