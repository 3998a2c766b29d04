/*
 * Sets up one purchasable chest button and buys the chest. Initialize records the chest id and
 * works out whether the chest is paid with an in-app purchase, gems or gold, then shows the
 * matching icon and price. OpenChest checks the balance for the currency kinds and asks the
 * network layer to open the chest.
 */
using Cards.Networking;
using Cards.UI;
using Lean.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.Metagame.Chests
{
    public class DonateChestController : MonoBehaviour
    {
        [SerializeField]
        private Image _currencyImage;
        [SerializeField]
        private Sprite _goldSprite;
        [SerializeField]
        private Sprite _gemSprite;
        [SerializeField]
        private Text _priceText;

        private DonateType _donateType;
        private string _iapId;
        private int _price;
        private int _chestId;

        public void Initialize(int chestId, int gemsPrice, int goldPrice, string iapId)
        {
            _chestId = chestId;

            if(!string.IsNullOrEmpty(iapId))
            {
                _donateType = DonateType.Iap;
                _iapId = iapId;
            }

            // Later checks overwrite earlier ones, so gold wins over gems and gems win over the
            // purchase id. For example, gems 50 and gold 100 give a gold price of 100.
            if (gemsPrice > 0)
            {
                _donateType = DonateType.Crystal;
                _price = gemsPrice;
            }

            if (goldPrice > 0)
            {
                _donateType = DonateType.Gold;
                _price = goldPrice;
            }

            // Purchase chests hide the currency icon and show a price of 0.
            if (_donateType == DonateType.Iap)
            {
                _currencyImage.gameObject.SetActive(false);
                _priceText.text = 0.ToString();
            }
            else
            {
                _currencyImage.gameObject.SetActive(true);
                _currencyImage.sprite = _donateType == DonateType.Gold ? _goldSprite : _gemSprite;
                _priceText.text = _price.ToString();
            }
        }

        public void OpenChest()
        {
            // Only gold and gem prices are checked against the profile; other kinds go straight to
            // the request.
            if (_donateType == DonateType.Gold && PlayerProfile.Instance.profileData.gold < _price)
            {
                WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("NoGold")??"NoGold", null);
                return;
            }
            if (_donateType == DonateType.Crystal && PlayerProfile.Instance.profileData.crystals < _price)
            {
                WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("NoCrystals")??"NoCrystals", null);
                return;
            }

            ChestController.Instance.OpenChest(NetworkManager.Instance.OpenDonateChest(ChestType.Donate, _chestId), ChestType.Donate, null);
        }
    }
}
