/*
 * Sets up Unity IAP with the consumable products listed in the inspector, answers price and
 * description queries for them, starts purchases and restores, and turns validated receipts into
 * opened chests. Awake publishes the component as Instance and, while the shared static store
 * controller is still null, builds the product catalog and hands itself to
 * UnityPurchasing.Initialize. OnInitialized later fills the two static store references that the
 * buy and restore paths check. A purchase goes from BuyProductID through the store to
 * ProcessPurchase, which passes the product to ChestController for receipt validation. The success
 * callback opens each configured chest through NetworkManager and notifies
 * SpecialOffersController, while failures surface as alert windows.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;
using Cards.Metagame.Chests;
using UnityEngine.Events;
using Cards.UI;
using Fabric.Answers;
using Lean.Localization;
using Cards.Networking;

namespace Cards.Metagame
{

    public class Purchaser : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Static, so the store connection outlives any one Purchaser component; both references
        /// are set only by OnInitialized and stay null until the store has answered.
        /// </summary>
        private static UnityEngine.Purchasing.IStoreController m_StoreController;
        private static UnityEngine.Purchasing.IExtensionProvider m_StoreExtensionProvider;

        private static string kProductNameAppleSubscription = "com.unity3d.subscription.new";
        private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original";

        /// <summary>
        /// Set in Awake to the most recently woken component; Instance returns null before any
        /// Awake has run.
        /// </summary>
        private static Purchaser _instance;
        public static Purchaser Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Inspector catalog searched linearly by every lookup; entries with isEnabledAsIAP false
        /// are ignored everywhere, and ids are compared ignoring case in the current culture.
        /// </summary>
        [SerializeField]
        private Purchase[] purchases;

        private void Awake()
        {
            _instance = this;

            // The controller is only assigned in OnInitialized, so a second Purchaser that wakes
            // before the store has answered also calls InitializePurchasing.
            if (m_StoreController == null) // If we haven't set up the Unity Purchasing reference
            {
                InitializePurchasing();
            }
        }

        void Start()
        {

        }

        public void InitializePurchasing()
        {
            if (IsInitialized())
            {
                return;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Only entries that are both enabled and Consumable are registered; other enabled
            // entries still pass HasPurchase, but the store has no product for them, so the price
            // and description lookups return empty.
            for (int i = 0; i < purchases.Length; i++)
            {
                if (purchases[i].isEnabledAsIAP && purchases[i].productType == ProductType.Consumable)
                {
                    builder.AddProduct(purchases[i].id, purchases[i].productType);
                }
            }

            UnityPurchasing.Initialize(this, builder);
        }


        public bool IsInitialized()
        {
            // Both references are assigned together in OnInitialized, so this is false before
            // initialization finishes and after it has failed.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        public void BuyConsumable()
        {

        }

        public void BuyNonConsumable()
        {
        }

        public void BuySubscription()
        {

        }

        public bool HasPurchase(string productId)
        {
            for (int i = 0; i < purchases.Length; i++)
            {
                if (purchases[i].isEnabledAsIAP && string.Equals(productId, purchases[i].id, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns 0 when no enabled entry matches, which callers cannot tell apart from a free
        /// item.
        /// </summary>
        public float GetPurchaseDollarsCost(string productId)
        {
            for (int i = 0; i < purchases.Length; i++)
            {
                if (purchases[i].isEnabledAsIAP && string.Equals(productId, purchases[i].id, StringComparison.CurrentCultureIgnoreCase))
                {
                    return purchases[i].priceInDollars;
                }
            }

            return 0;
        }

        /// <summary>
        /// Prices come from the store's product metadata, so a price of 0.99 with currency code USD
        /// gives "0.99 USD". An unknown id, a disabled entry or a product the store marks
        /// unavailable all give an empty string.
        /// </summary>
        public string GetPurchaseLocalizedCost(string productId)
        {
            for (int i = 0; i < purchases.Length; i++)
            {
                if (purchases[i].isEnabledAsIAP && string.Equals(productId, purchases[i].id, StringComparison.CurrentCultureIgnoreCase))
                {
                    Product product = m_StoreController.products.WithID(productId);

                    if (product != null && product.availableToPurchase)
                    {
                        return product.metadata.localizedPrice + " " + product.metadata.isoCurrencyCode;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The text comes from the inspector entry, but it is returned only when the store also
        /// reports the product as available, so unavailable products show no description.
        /// </summary>
        public string GetPurchaseDescription(string productId)
        {
            for (int i = 0; i < purchases.Length; i++)
            {
                if (purchases[i].isEnabledAsIAP && string.Equals(productId, purchases[i].id, StringComparison.CurrentCultureIgnoreCase))
                {
                    Product product = m_StoreController.products.WithID(productId);

                    if (product != null && product.availableToPurchase)
                    {
                        return purchases[i].purchaseDescription;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Starts an asynchronous purchase whose outcome is reported later through ProcessPurchase
        /// or OnPurchaseFailed. When the store is not initialized the request is only logged and
        /// the player sees nothing.
        /// </summary>
        public void BuyProductID(string productId)
        {
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);

                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Purchase not initialized!") ?? "Purchase not initialized!");
                }
            }
            else
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }

        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // Restoring goes through the Apple extension only on iOS and macOS players. Restored
            // transactions come back through ProcessPurchase, so the callback here only logs
            // whether the request ran.
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                Debug.Log("RestorePurchases started ...");

                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

                apple.RestoreTransactions((bool result) =>
                {
                    Debug.Log("RestorePurchases continuing: " + result +
                        ". If no further messages, no purchases available to restore.");
                });
            }
            else
            {
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("OnInitialized: PASS");
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
        }


        /// <summary>
        /// Only logs, leaving the store references null so later buy and restore calls stop at
        /// their IsInitialized checks.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // Validation runs asynchronously in ChestController, but Complete is returned at once,
            // so the store treats the transaction as finished whatever the validation outcome;
            // rewards come only from ReceiptIsValidCallback.
            ChestController.Instance.ValidateIAPReceipt(args.purchasedProduct, ReceiptIsValidCallback, ReceiptIsNotValidCallback);

            return PurchaseProcessingResult.Complete;
        }

        private void ReceiptIsValidCallback(string productId)
        {
            // The loop has no break, so every enabled entry whose id matches grants its rewards.
            for (int i = 0; i < purchases.Length; i++)
            {
                if (purchases[i].isEnabledAsIAP && string.Equals(productId, purchases[i].id, StringComparison.CurrentCultureIgnoreCase))
                {
                    Debug.Log(string.Format("Purchase successful: "));
                    Debug.Log(JsonUtility.ToJson(purchases[i].purchaseResults));

                    // Each configured result opens one chest: with two entries in purchaseResults,
                    // the server is asked twice through OpenDonateChest and two
                    // DonateChestPurchased events are logged.
                    for (int j = 0; j < purchases[i].purchaseResults.Length; j++)
                    {
                        ChestType type = purchases[i].purchaseResults[j].chestType;
                        // The analytics chest name is the product id plus "Name", so an id of
                        // pack1 is logged as pack1Name.
                        string name = purchases[i].id + "Name";
                        Debug.Log("Donate chest purchased. ChestType: " + type + " ChestName: " + name);
                        Answers.LogCustom("DonateChestPurchased", new Dictionary<string, object>
                        {
                                { "ChestName", name }
                        });

                        ChestController.Instance.OpenChest(NetworkManager.Instance.OpenDonateChest(type, purchases[i].purchaseResults[j].chestId), type);
                    }

                    // Skipped when no SpecialOffersController instance is set; otherwise it gets
                    // the matched Purchase entry after all of its chests were requested.
                    if (SpecialOffersController.Instance != null)
                    {
                        SpecialOffersController.Instance.ProcessOfferAfterPurchase(purchases[i]);
                    }
                }
            }
        }

        private void ReceiptIsNotValidCallback()
        {
            WindowsManager.Instance.ShowWindow<Alert>("Receipt is not valid!");
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Purchase failed!") ?? "Purchase failed!");
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }

    }
}
