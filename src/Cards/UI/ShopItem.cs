/*
 * Shows one shop offer: its value, an optional old value, a countdown, the price in gems or
 * dollars, and a hot marker. Setup binds the data only once. ShopMenu calls PseudoUpdate every
 * frame, which counts down the data's TimeLeft and redraws the timer.
 */
namespace Cards.UI {
    using UnityEngine;

    public class ShopItem : MonoBehaviour {
        [SerializeField] TMPro.TextMeshProUGUI _currentOffer;
        [SerializeField] TMPro.TextMeshProUGUI _oldOffer;
        [SerializeField] TMPro.TextMeshProUGUI _timer;
        [SerializeField] TMPro.TextMeshProUGUI _gemsPrice;
        [SerializeField] TMPro.TextMeshProUGUI _realMoneyPrice;
        [SerializeField] GameObject _hotImage;

        ShopItemData _data;
        bool _setupDone = false;

        public void Setup(ShopItemData data) {
            // Inactive data hides the item on every call, even after the first setup.
            if(!data.IsActive) {
                gameObject.SetActive(false);
                return;
            }

            // Later calls with active data are ignored, so the first active record stays bound.
            if(!_setupDone) {
                _setupDone = true;
                _data = data;
                _currentOffer.text = _data.OfferValue.ToString();
                if(_oldOffer != null) {
                    _oldOffer.gameObject.SetActive(_data.IsSpecialOffer);
                    _oldOffer.text = _data.OldOfferValue.ToString();
                }
                if(_timer != null) {
                    _timer.transform.parent.gameObject.SetActive(_data.HasTimer);
                    _timer.text = ReadableTime((int)_data.TimeLeft);
                }
                if(_data.Currency == ShopCurrency.Gems) {
                    _gemsPrice.gameObject.SetActive(true);
                    _realMoneyPrice.gameObject.SetActive(false);
                    _gemsPrice.text = _data.Price.ToString();
                }
                else {
                    _gemsPrice.gameObject.SetActive(false);
                    _realMoneyPrice.gameObject.SetActive(true);
                    // Shows any currency other than Gems as a dollar price.
                    _realMoneyPrice.text = _data.Price.ToString() + " $";
                }

                if(_hotImage != null) {
                    _hotImage.SetActive(_data.IsHot);
                }
            }
        }

        public void PseudoUpdate() {
            if(_data != null && _data.HasTimer) {
                if(_data.TimeLeft > 0) {
                    // Decrements TimeLeft on the data object itself, so the remaining time is held
                    // in the record.
                    _data.TimeLeft -= Time.deltaTime;
                    _timer.text = ReadableTime((int)_data.TimeLeft);
                }
            }
        }

        /// <summary>
        /// Formats whole seconds as hh:mm:ss with two-digit padding. For 3725 seconds: seconds = 5,
        /// minutes = 62 % 60 = 2, hours = 1, giving 01:02:05. Hours do not wrap, so 360000 gives
        /// 100:00:00, and negative input gives 00:00:00.
        /// </summary>
        string ReadableTime(int timeLeft) {
            if (timeLeft < 0) { return "00:00:00"; }
            
            int seconds = timeLeft%60;
            timeLeft /= 60;
            int min = timeLeft%60;
            timeLeft /= 60;
            string time = (timeLeft >9) ? timeLeft+":" : "0"+timeLeft+":";
            time += (min >9) ? min+":" : "0"+min+":";
            time += (seconds >9) ? seconds.ToString() : "0"+seconds;

            return time;
        }
    }
}
