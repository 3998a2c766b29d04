/*
 * Builds the shop grid once. Fixed special-offer slots are filled in order, and each regular offer
 * is cloned from a hidden template and placed four to a row by shifting anchors sideways and
 * offsets downward. Update forwards every frame to the special-offer items so their timers count
 * down. Show presses a tab and opens the window.
 */
namespace Cards.UI {
    using UnityEngine;
    using UnityEngine.UI;

    public class ShopMenu : MonoBehaviour {
        [SerializeField] Tab[] _tabs;
        [SerializeField] ShopItem[] _specialOffers;
        [SerializeField] ShopItem _exampleOffer;
        [SerializeField] RectTransform _content;
        private bool _setupDone = false;

        [SerializeField] Button _quit;
        [SerializeField] GameObject _mainWindow;

        float _offersHeight = -1f;

        private void Start() {
            _quit.onClick.AddListener(delegate { _mainWindow.SetActive(false); });
        }

        void Update() {
            // Only the special-offer slots are ticked; cloned regular offers are not.
            foreach (var offer in _specialOffers) {
                offer.PseudoUpdate();
            }
        }

        public void Setup(ShopItemData[] specialOffers, ShopItemData[] offers) {
            if(!_setupDone) {
                _setupDone = true;
                // The specialOffers argument needs at least as many entries as there are slots.
                for(int i=0; i<_specialOffers.Length; i++) {
                    _specialOffers[i].Setup(specialOffers[i]);
                }
                RectTransform exampleTransform = _exampleOffer.GetComponent<RectTransform>();
                // Row pitch is the template height scaled by screen height over 1080, plus a
                // 5-unit gap; a 200-high template on a 1080 screen gives 205.
                _offersHeight = 5f + exampleTransform.sizeDelta.y * Screen.currentResolution.height / 1080f;
                for(int i=0; i<offers.Length; i++) {
                    var offer = Instantiate<ShopItem>(_exampleOffer, _content.transform);
                    offer.Setup(offers[i]);
                    offer.transform.name = "offer_" + i;
                    RectTransform offerTransform = offer.GetComponent<RectTransform>();
                    // Column is i % 4 and row is i / 4. The sixth offer (i = 5) lands in column 1,
                    // row 1: shifted right by one template anchor width plus 0.006, and down by
                    // one row pitch.
                    float posDelta = (float)(i%4)*exampleTransform.anchorMax.x+0.006f;
                    offerTransform.anchorMin = new Vector2(exampleTransform.anchorMin.x + posDelta, exampleTransform.anchorMin.y);
                    offerTransform.anchorMax = new Vector2(exampleTransform.anchorMax.x + posDelta, exampleTransform.anchorMin.y);

                    int offsetLow =  i/4;
                    offerTransform.offsetMax = new Vector2(offerTransform.offsetMax.x, offerTransform.offsetMax.y - offsetLow * _offersHeight);
                    offerTransform.offsetMin = new Vector2(offerTransform.offsetMin.x, offerTransform.offsetMin.y - offsetLow * _offersHeight);
                }
                _exampleOffer.gameObject.SetActive(false);
                // Row count rounds up: 9 offers give 2 + 1 = 3 rows, so the content height becomes
                // 3 times (pitch + 5).
                int lowLinesCount = offers.Length/4;
                if(offers.Length % 4 > 0) { lowLinesCount++; }
                _content.sizeDelta = new Vector2(_content.sizeDelta.x, (float)lowLinesCount * (_offersHeight+5f));
            }
        }

        public void Show(int tabIndex) {
            _tabs[tabIndex].Press();
            _mainWindow.SetActive(true);
        }
    }
}
