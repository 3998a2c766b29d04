/*
 * Holds the settings of one game API call and builds a BestHTTP request from them; only a POST
 * with a non-null bodyData gets a UTF-8 body and a JSON Content-Type header.
 */
using System;
using System.Text;
using BestHTTP;

namespace Cards.Networking
{
    public class GameRequest
    {
        public string url;
        public RequestCallback callback;
        public string bodyData;
        public DateTime repeatTime;
        public TimeSpan repeatDt = TimeSpan.FromMilliseconds(500);
        public HTTPMethods method;

        public HTTPRequest CreateRequest()
        {
            Uri uri = new Uri(url);
            HTTPRequest request = new HTTPRequest(uri, method);

            if (method == HTTPMethods.Post && bodyData != null)
            {
                request.SetHeader("Content-Type", "application/json; charset=UTF-8");
                request.RawData = Encoding.UTF8.GetBytes(bodyData);
            }

            return request;
        }
    }
}
