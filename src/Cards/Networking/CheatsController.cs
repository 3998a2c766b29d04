/*
 * Debug actions on a MonoBehaviour, each sending one server request and, on a 200 response,
 * writing the returned data into the player profile or the UI. The chest generators append the
 * parsed chest to the profile's activeChests array. A battle win overwrites the win count and
 * raises the rating, and currency is added through the profile. Account deletion is local only: it
 * clears the in-memory client id and secret and blanks the stored copies under every server
 * prefix. Most handlers wrap their parsing in an empty catch, so a failure leaves no trace.
 */
using System;
using Cards.Metagame;
using Cards.Networking;
using Cards.UI;
using MadNetworking.Networking;
using SimpleJson;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Cards.Metagame.Chests;


namespace Cards.Networking
{
    public class CheatsController : MonoBehaviour
    {
        /// <summary>
        /// Collects every subscription this component starts.
        /// </summary>
        private CompositeDisposable _compositeDisposable = new CompositeDisposable();
        /// <summary>
        /// Assigned in the Inspector; its text feeds the log sent by SendDebugLogs.
        /// </summary>
        [SerializeField] private InputField debugLogsInputField;
        public void GenerateBattleChest()
        {
            _compositeDisposable.Add (NetworkManager.Instance.GenerateBattleChest(ChestType.Battle).Subscribe (x => {
                if(x.code == 200)
                {
                    try
                    {
                        JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(x.response);
                        Chest chest = Chest.FromJson(json["chest"].ToString());
                        // Array.Resize copies the array into one a slot longer and reassigns the
                        // profile field, and the new chest then fills the last slot. For example,
                        // 3 active chests become 4, with the new one at index 3. If parsing
                        // throws, the exception is caught before the resize and the array is left
                        // as it was.
                        Array.Resize<Chest > (ref PlayerProfile.Instance.profileData.activeChests, PlayerProfile.Instance.profileData.activeChests.Length + 1);
                        PlayerProfile.Instance.profileData.activeChests [PlayerProfile.Instance.profileData.activeChests.Length - 1] = chest;
                    }
                    catch (Exception) {
                    }
                }
            }));
        }

        public void GenerateSuperBattleChest()
        {
            // Same flow as GenerateBattleChest, using the BattleSuper chest type.
            _compositeDisposable.Add (NetworkManager.Instance.GenerateBattleChest(ChestType.BattleSuper).Subscribe (x => {
                if (x.code == 200) {
                    try
                    {
                        JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);
                        Chest chest = Chest.FromJson (json ["chest"].ToString ());
                        Array.Resize<Chest> (ref PlayerProfile.Instance.profileData.activeChests, PlayerProfile.Instance.profileData.activeChests.Length + 1);
                        PlayerProfile.Instance.profileData.activeChests [PlayerProfile.Instance.profileData.activeChests.Length - 1] = chest;
                    }
                    catch (Exception) {
                    }
                }
            }));
        }

        public void WinSeasonCheast()
        {
            _compositeDisposable.Add (NetworkManager.Instance.OpenSeasonChest().Subscribe (x => {
                if(x.code == 200)
                {
                    // Unlike the chest generators, parsing here is not wrapped in try/catch.
                    JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(x.response);
                    // The boolean result only decides whether to log; the chest content below is
                    // parsed and shown either way.
                    if (PlayerProfile.FromJson(json["profile"].ToString()))
                    {
                        Debug.Log ("Chest opened");
                    }

                    ChestContent chestContent = ChestContent.FromJson (json["chestContent"].ToString ());
                    if (chestContent != null) {
                        UIManager.Instance.ShowChestContent (chestContent);
                    }
                }
            }));
        }

        public void WinBattles()
        {
            _compositeDisposable.Add (NetworkManager.Instance.WinBattles().Subscribe (x => {
                if (x.code == 200) {
                    try {
                        Debug.Log ("Battles was aded: " + x.response);
                        JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);
                        // winsCount is replaced by the server value, while selfRating is raised
                        // locally by 10 on each call rather than read from the response.
                        PlayerProfile.Instance.profileData.winsCount = json.Get<int> ("winsCount");
                        PlayerProfile.Instance.profileData.selfRating += 10;
                    }
                    catch (Exception) {
                    }
                }
            }));
        }

        public void GetGemsAndGold()
        {
            _compositeDisposable.Add (NetworkManager.Instance.AddGemsAndGold().Subscribe (x => {
                if (x.code == 200) {
                    try
                    {
                        JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (x.response);
                        // The response values are passed as amounts to add, not as new totals.
                        PlayerProfile.Instance.AddGold (json.Get<int> ("gold"));
                        PlayerProfile.Instance.AddCrystals (json.Get<int> ("crystals"));
                    }
                    catch (Exception) {
                    }
                }
            }));
        }

        public void DeleteAccount()
        {
            // Clears the credentials without any server call.
            PlayerAccount.Instance.gClientId = string.Empty;
            PlayerAccount.Instance.gClientSecret = string.Empty;

            // Also removes the saved language choice.
            PlayerPrefs.DeleteKey ("DefaultLanguage");

            // Each server profile stores its own id and secret under a prefixed key. All six pairs
            // are set to empty strings rather than deleted.
            PlayerPrefs.SetString ("LocalServer.PlayerAccount.gClientId", string.Empty);
            PlayerPrefs.SetString ("LocalServer.PlayerAccount.gClientSecret", string.Empty);

            PlayerPrefs.SetString ("DevServer.PlayerAccount.gClientId", string.Empty);
            PlayerPrefs.SetString ("DevServer.PlayerAccount.gClientSecret", string.Empty);

            PlayerPrefs.SetString ("QAServer.PlayerAccount.gClientId", string.Empty);
            PlayerPrefs.SetString ("QAServer.PlayerAccount.gClientSecret", string.Empty);

            PlayerPrefs.SetString ("ProxyQAServer.PlayerAccount.gClientId", string.Empty);
            PlayerPrefs.SetString ("ProxyQAServer.PlayerAccount.gClientSecret", string.Empty);

            PlayerPrefs.SetString ("ProxyDevServer.PlayerAccount.gClientId", string.Empty);
            PlayerPrefs.SetString ("ProxyDevServer.PlayerAccount.gClientSecret", string.Empty);

            PlayerPrefs.SetString ("ProdServer.PlayerAccount.gClientId", string.Empty);
            PlayerPrefs.SetString ("ProdServer.PlayerAccount.gClientSecret", string.Empty);
        }

        public void SendDebugLogs()
        {
            // Sends the short log built from the input field's text. The returned value is neither
            // subscribed to nor added to the disposable.
            NetworkManager.Instance.SendDebugMailMessage (DebugLogger.GetShortLog (debugLogsInputField.text));
        }
    }
}
