/*
 * Carries a server reply's body text and HTTP status code, which handlers compare against 200.
 */
using UniRx;

namespace Cards.Networking
{
    public class GameRequestResponse
    {
        public string response;
        public int code;

        public GameRequestResponse(string response, int code)
        {
            this.response = response;
            this.code = code;
        }
    }
}
