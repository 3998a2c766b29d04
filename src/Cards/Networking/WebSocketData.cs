/*
 * Serializable data holding a host name and a booking key string.
 */
using UnityEngine;

namespace Cards.Networking
{
    [System.Serializable]
    public class WebSocketData
    {
        public string hostName;
        public string bookingKey;
    }
}
