/*
 * Scene singleton that sets up the shared UI at start. Awake publishes it as Instance, initialises
 * DOTween and turns off multi-touch. While the object is enabled, any server error raises an alert
 * whose button restarts the game. Start hands the balance asset to BalanceInfo.
 * GenerateUIElementsOnStart creates the card and chest controllers if they are missing and
 * refreshes the chests. The other public methods are UI button handlers.
 */
using System;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Model;
using Cards.Networking;
using DG.Tweening;
using UnityEngine;

namespace Cards.UI
{
    public class UIManager : MonoBehaviour
    {
        private static UIManager _instance;

        [SerializeField] private BasicBalanceData _basicBalanceData;
        [SerializeField] private Alert _alert;
        [SerializeField] private SimpleChestController _simpleChestController;
        [SerializeField] private GameObject _cheatsPanel;

        [NonSerialized] private ChestController _chestController;
        private CardsController _cardsController;

        public static UIManager Instance
        {
            get { return _instance; }
        }

        void Awake()
        {
            DOTween.Init();

            // Each Awake overwrites the static reference, so the last manager to awake is the one
            // returned.
            _instance = this;
            Input.multiTouchEnabled = false;
        }

        void OnEnable()
        {
            // Subscribing in OnEnable and unsubscribing in OnDisable keeps the static event from
            // calling a disabled or destroyed manager.
            NetworkManagerBestHttp.OnServerError += ShowNoConnection;
        }

        void OnDisable()
        {
            NetworkManagerBestHttp.OnServerError -= ShowNoConnection;
        }

        /// <summary>
        /// A request the server never answered (or answered 500 or 401): the alert's button runs the start-up again.
        /// </summary>
        private void ShowNoConnection(string data, int statusCode, int errorCode)
        {
            _alert.ShowWithCallback("No connection", () => NetworkManager.Instance.RestartGame());
        }

        void Start()
        {
            if (_basicBalanceData != null)
            {
                // Conversion runs before the asset is published, so later BalanceInfo readers get
                // the asset after ConvertScriptables.
                _basicBalanceData.ConvertScriptables();
                BalanceInfo.basicBalanceData = _basicBalanceData;
            }
        }

        public void GenerateUIElementsOnStart()
        {
            if (CardsController.Instance == null)
            {
                // The new objects aren't stored here. The lines below reach the chest controller
                // only through ChestController.Instance.
                new CardsController();
            }

            if (ChestController.Instance == null)
            {
                new ChestController();
            }

            ChestController.Instance.UpdateChests(_simpleChestController);
            ChestController.Instance.GetSeasonChestTime();
        }

        public void ShowChestContent(ChestContent chestContent)
        {
            // Only logs the content; nothing is shown on screen.
            Debug.Log("Chest content: " + chestContent.ToString());
        }

        public void OpenCollectionsPanel()
        {
            WindowsManager.Instance.ShowWindow<CollectionCardsPanel>();
        }

        public void OpenCampaignsMenu()
        {
            ScreenFader.Instance.LoadScene("Campaign");
        }

        public void DeleteAccountButtonClick()
        {
            // Clears the credentials both in memory and in PlayerPrefs, so the stored values are
            // also empty on the next launch.
            PlayerAccount.Instance.gClientId = string.Empty;
            PlayerAccount.Instance.gClientSecret = string.Empty;

            PlayerPrefs.SetString("LocalServer.PlayerAccount.gClientId", string.Empty);
            PlayerPrefs.SetString("LocalServer.PlayerAccount.gClientSecret", string.Empty);
        }

        public void OpenCheatsPanel()
        {
            if (_cheatsPanel != null)
            {
                _cheatsPanel.SetActive(true);
            }
        }
    }
}
