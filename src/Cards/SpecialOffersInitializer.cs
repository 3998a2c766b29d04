/*
 * Carries a one-chest offer into the special offer scene. It keeps itself alive across the scene
 * load and notes whether to return to the shop or the main scene. The next scene reads the chest
 * settings and purchase id from it. GetPrevScene destroys the object, so it must be the last call.
 */
using UnityEngine;
using Cards;
using Cards.Model;
using Cards.UI;

namespace Cards
{
    public class SpecialOffersInitializer : MonoBehaviour
    {
        private int _chestSettings;
        private ChestData _chestData;
        private string _prevScene;

        public void OpenSpecialOffers(ChestData chestData)
        {
            // Offers with anything other than exactly one settings entry are ignored.
            if (chestData.settings.Count != 1)
            {
                return;
            }
            DontDestroyOnLoad(gameObject);
            _chestSettings = chestData.settings[0];
            _chestData = chestData;
            ShopOrCollectionInitializer shopOrCollectionInitializer = FindObjectOfType<ShopOrCollectionInitializer>();
            if (shopOrCollectionInitializer != null)
            {
                _prevScene = "Shop";
            }
            else
            {
                _prevScene = "Main";
            }
            ScreenFader.Instance.LoadScene("SpecialOffer");
        }

        public string GetPrevScene()
        {
            Destroy(gameObject);
            return _prevScene;
        }

        public ChestSettings GetChestSettings()
        {
            return BalanceInfo.chestsBalanceData.GetChestSettings(_chestSettings);
        }

        public string GetIAppId()
        {
            return _chestData.iapId;
        }
    }
}
