/*
 * Holds the account credentials and the session value unicorn as a lazily created singleton. A new
 * instance reads gClientId and gClientSecret from PlayerPrefs under keys prefixed with
 * GeneralGonfig.CurrentServer, so each server keeps its own pair; unicorn is not read back and
 * starts empty. FromJson swaps in the server's account and saves its credentials under the same
 * keys. ToBytes and FromBytes convert the credentials to and from a colon-separated string.
 */
using System;
using UnityEngine;

namespace Cards
{
    [Serializable]
    public class PlayerAccount
    {
        public string gClientId = string.Empty;
        public string gClientSecret = string.Empty;
        public string unicorn = string.Empty;
        private static PlayerAccount _instance = null;

        public static PlayerAccount Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PlayerAccount();
                }

                return _instance;
            }
        }

        private PlayerAccount()
        {
            gClientId = PlayerPrefs.GetString(GeneralGonfig.CurrentServer + "Server.PlayerAccount.gClientId");
            gClientSecret = PlayerPrefs.GetString(GeneralGonfig.CurrentServer + "Server.PlayerAccount.gClientSecret");
        }

        /// <summary>
        /// Any exception gives false; if JsonUtility throws, the existing instance is kept.
        /// </summary>
        public static bool FromJson(string json)
        {
            try
            {
                _instance = JsonUtility.FromJson<PlayerAccount>(json);
                PlayerPrefs.SetString(GeneralGonfig.CurrentServer + "Server.PlayerAccount.gClientId", _instance.gClientId);
                PlayerPrefs.SetString(GeneralGonfig.CurrentServer + "Server.PlayerAccount.gClientSecret", _instance.gClientSecret);
                PlayerPrefs.Save();
            }
            catch
            {
                return false;
            }

            return true;
        }

        private static string GetString()
        {
            return string.Format("gClientId:{0}:gClientSecret:{1}", Instance.gClientId, Instance.gClientSecret);
        }

        public static byte[] ToBytes()
        {
            return System.Text.Encoding.Default.GetBytes(GetString());
        }

        /// <summary>
        /// Tokens are read as key/value pairs, so neither value may contain ':'. Unknown keys are
        /// skipped, a lone trailing token is ignored, and a field absent from the data keeps its
        /// current value.
        /// </summary>
        public static void FromBytes(byte[] data)
        {
            string[] splitData = System.Text.Encoding.Default.GetString(data).Split(':');
            _instance = Instance;
            for (int iter = 0; iter < splitData.Length - 1; iter += 2)
            {
                if (splitData[iter] == "gClientId")
                {
                    _instance.gClientId = splitData[iter + 1];
                }
                else if (splitData[iter] == "gClientSecret")
                {
                    _instance.gClientSecret = splitData[iter + 1];
                }
            }

            PlayerPrefs.SetString(GeneralGonfig.CurrentServer + "Server.PlayerAccount.gClientId", _instance.gClientId);
            PlayerPrefs.SetString(GeneralGonfig.CurrentServer + "Server.PlayerAccount.gClientSecret", _instance.gClientSecret);
            PlayerPrefs.Save();
        }
    }
}
