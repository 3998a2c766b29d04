/*
 * A button that opens the shop on a chosen tab and, on start, fills the shop with its serialized
 * offers. When _testOffers is above zero, the regular offers are replaced by that many copies of
 * the first one.
 */
namespace Cards.UI {
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Button))]
    public class ShopFiller : MonoBehaviour {
        [SerializeField] ShopMenu _shop;
        [SerializeField] Button _self;
        [SerializeField] Tabs _activeTab;
        [SerializeField] ShopItemData[] _specialOffers;
        [SerializeField] ShopItemData[] _offers;
        [SerializeField] int _testOffers;

        void OnValidate() {
            // Refreshes the button reference in the editor whenever serialized values change.
            _self = GetComponent<Button>();
        }

        private void Start() {
            _self.onClick.AddListener( delegate { _shop.Show((int)_activeTab); } );

            if(_testOffers > 0) {
                var list = new System.Collections.Generic.List<ShopItemData>();
                // Needs at least one entry in _offers.
                for(int i=0; i<_testOffers; i++) { list.Add(_offers[0]); }
                _shop.Setup(_specialOffers, list.ToArray());
            }
            else {
                _shop.Setup(_specialOffers, _offers);
            }
        }
    }
}
