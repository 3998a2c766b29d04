/*
 * Drives one special-offer button on the main menu. Init hides the button if it is for the
 * beginner offer and that offer was already bought. Otherwise it shows the offer's icon and, on
 * press, asks the scene's ShopOrCollectionInitializer to open that offer.
 */
using Cards.Metagame;
using Cards.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    public class SpecialOfferMainMenu : MonoBehaviour
    {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Button _selfButton;
        
        private ChestData _data;

        
        private void OnValidate()
        {
            // In the editor, both references are filled from components on this same object.
            _icon = GetComponent<Image>();
            _selfButton = GetComponent<Button>();
        }

        public void Init(ChestData data)
        {
            if (data.iapId == "special_offer_beginners" && PlayerProfile.Instance.profileData.beginnerOfferBought)
            {
                gameObject.SetActive(false);
                return;
            }
            
            _data = data;
            _icon.sprite = SpritesConfig.Instance.GetSpecialOfferSprite(_data.chestID, false);
            // Each call to Init adds another Press listener.
            _selfButton.onClick.AddListener(Press);
        }

        private void Press()
        {
            ShopOrCollectionInitializer shopOrCollectionInitializer = FindObjectOfType<ShopOrCollectionInitializer>();
            if (shopOrCollectionInitializer != null)
            {
                shopOrCollectionInitializer.OpenSpecialOffers(_data);
            }
        }


    }
}
