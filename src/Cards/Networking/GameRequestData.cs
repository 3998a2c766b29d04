/*
 * Describes one HTTP request with value equality over its six fields, so two requests with the
 * same settings compare and hash alike, and renders it as JSON text.
 */
using System;
using System.Collections.Generic;
using MadNetworking.Networking;
using UnityEngine;
using Cards.Metagame;
using Lean.Localization;
using Cards.UI;

namespace Cards.Networking
{
    [Serializable]
    public class GameRequestData
    {
        public string url;
        public string bodyData;
        public HTTPMethod method;
        public bool requestStaticResource;
        public float timeout;

        public bool refreshSequence;

        /// <summary>
        /// The timeout defaults to GeneralGonfig.REQUESTS_TIMEOUT, and both flags default to false.
        /// </summary>
        public GameRequestData(string url, string bodyData, HTTPMethod method, bool requestStaticResource = false, float timeout = GeneralGonfig.REQUESTS_TIMEOUT, bool refreshSequence = false)
        {
            this.url = url;
            this.bodyData = bodyData;
            this.method = method;
            this.requestStaticResource = requestStaticResource;
            this.timeout = timeout;
            this.refreshSequence = refreshSequence;
        }

        public override bool Equals(object obj)
        {
            // Equal only to another GameRequestData whose six fields all match; timeout is
            // compared exactly as a float.
            var data = obj as GameRequestData;

            return data != null &&
                   url == data.url &&
                   bodyData == data.bodyData &&
                   method == data.method &&
                   requestStaticResource == data.requestStaticResource &&
                   timeout == data.timeout &&
                   refreshSequence == data.refreshSequence;
        }

        public override int GetHashCode()
        {
            // Folds in the same six fields as Equals by multiply-and-add, so equal objects hash
            // equally. The arithmetic wraps on overflow in the default unchecked context.
            int hashCode = 510205736;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(url);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(bodyData);
            hashCode = hashCode * -1521134295 + method.GetHashCode();
            hashCode = hashCode * -1521134295 + requestStaticResource.GetHashCode();
            hashCode = hashCode * -1521134295 + timeout.GetHashCode();
            hashCode = hashCode * -1521134295 + refreshSequence.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // JsonUtility serializes the public fields.
            return JsonUtility.ToJson(this);
        }
    }
}
