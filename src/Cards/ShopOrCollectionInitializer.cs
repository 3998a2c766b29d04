/*
 * Carries navigation state across a scene change. Each Open method keeps this object alive through
 * loading, records the active scene's name and asks ScreenFader to load the target scene. The
 * loaded scene then reads the stored tab or chest data, and calls GetPrevScene last, because that
 * call destroys this object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Cards.UI;
using Cards.Model;

namespace Cards
{
    public class ShopOrCollectionInitializer : MonoBehaviour
    {
        private int _shopTab = 0;
        private string _prevScene;
        private SpecialOffersInitializer _initializer;
        private int _chestSettings;
        private ChestData _chestData;

        public void OpenShop(int tab)
        {
            DontDestroyOnLoad(gameObject);
            _shopTab = tab;
            _prevScene = SceneManager.GetActiveScene().name;
            ScreenFader.Instance.LoadScene("Shop");
        }

        public void ChangeTab(int tab)
        {
            _shopTab = tab;
        }

        public void InitShop(ShopPanel shopPanel)
        {
            shopPanel.Show(_shopTab, this);
        }

        public void OpenCardsCollection()
        {
            // Unlike OpenShop this leaves _shopTab unchanged, so a tab set earlier survives.
            DontDestroyOnLoad(gameObject);
            _prevScene = SceneManager.GetActiveScene().name;
            ScreenFader.Instance.LoadScene("CardsCollection");
        }

        public void OpenTestCardsCollection()
        {
            DontDestroyOnLoad(gameObject);
            _prevScene = SceneManager.GetActiveScene().name;
            ScreenFader.Instance.LoadScene("_test_415_fonts");
        }

        public void OpenSpecialOffers(ChestData chestData)
        {
            // Goes ahead only when the chest has exactly one settings entry, whose value
            // GetChestSettings later resolves through the balance data.
            if (chestData.settings.Count != 1)
                return;
            DontDestroyOnLoad(gameObject);
            _chestSettings = chestData.settings[0];
            _chestData = chestData;
            _prevScene = SceneManager.GetActiveScene().name;
            ScreenFader.Instance.LoadScene("SpecialOffer");
        }

        public string GetPrevScene()
        {
            // Unity defers Destroy to the end of the frame, so the stored name is still returned
            // after the call.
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
