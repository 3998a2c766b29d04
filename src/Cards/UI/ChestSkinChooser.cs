/*
 * Chooses the closed and opened chest sprites from the chest type and the rarity in its balance
 * settings, and fills whichever of the two images is assigned.
 */
using Cards.Metagame.Chests;
using Cards.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    public class ChestSkinChooser : MonoBehaviour
    {
        [SerializeField]
        private Image closedChestImage;
        [SerializeField]
        private Image openedChestImage;

        public void Initialize(ChestType chestType, int chestSettingsId = 0)
        {
            var settings = BalanceInfo.chestsBalanceData.GetChestSettings(chestSettingsId);
            // When no settings exist for the id, rarity falls back to enum value 0; the settings
            // rarity goes through an int cast to become a CardRarity.
            var rarity = (CardRarity)(settings == null ? 0 : (int)settings.rarity);
            SetImages(chestType, rarity);
        }

        private void SetImages(ChestType chestType, CardRarity rarity)
        {
            if (closedChestImage != null)
            {
                closedChestImage.sprite = SpritesConfig.Instance.GetChest(chestType, rarity);
            }

            if (openedChestImage)
            {
                openedChestImage.sprite = SpritesConfig.Instance.GetChest(chestType, rarity, true);
            }
        }
    }
}
