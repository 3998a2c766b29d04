/*
 * Fills one campaign entry in a menu from a Campaign record and the player's saved progress.
 * Initialize first makes sure the profile's campaignsProgress array has a slot for this campaign.
 * It then treats a negative slot value as locked and any other value as unlocked with that many
 * chapters passed. For an unlocked campaign it wires the open button to the supplied callback with
 * this campaign's id. It also shows a progress bar, a counter text and a chest sprite chosen by
 * whether every chapter is passed.
 */
using System;
using Cards.Metagame;
using Cards.Visualization;
using Lean.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    public class OneCampaignMenu : MonoBehaviour
    {
        [SerializeField] private GameObject availableObject;
        [SerializeField] private GameObject unavailableObject;
        [SerializeField] private Button openCampaignButton;
        [SerializeField] private TextMeshProUGUI campaignName;
        [SerializeField] private TextMeshProUGUI campaignDescription;
        [SerializeField] private Image passedImage;
        [SerializeField] private TextMeshProUGUI passedNumber;
        [SerializeField] private Button unlockCampaignButton;
        [SerializeField] private Image unlockCampaignCostImage;
        [SerializeField] private TextMeshProUGUI unlockCampaignCostNumber;
        [SerializeField] private Sprite[] campaignOpenButtonSprites;
        [SerializeField] private Image _prizeChestImage;

        /// <summary>
        /// Stays -1 until Initialize copies the campaign's id; the open button's listener reads
        /// this field at click time.
        /// </summary>
        private int campaignId = -1;

        public void Initialize(Campaign campaign, Func<int, bool> openCampaignFunction)
        {
            campaignId = campaign.campaignId;
            // When no translation is found the raw name is shown; the description uses the same
            // fallback.
            campaignName.text = LeanLocalization.GetTranslationText(campaign.campaignName) ?? campaign.campaignName;
            campaignDescription.text = LeanLocalization.GetTranslationText(campaign.description) ?? campaign.description;

            // Костыль для проверки наличия места для прохода компании

            if (PlayerProfile.Instance.profileData.campaignsProgress.Length <= campaign.campaignId)
            {
                // Grows the array to campaignId + 1 entries, keeping old values and zeroing new
                // slots: length 2 with campaignId 3 gives length 4, with slots 0 and 1 copied and
                // 2 and 3 set to 0, so the newly covered campaign counts as unlocked with no
                // progress.
                int[] oldDataArray = PlayerProfile.Instance.profileData.campaignsProgress;
                PlayerProfile.Instance.profileData.campaignsProgress = new int[campaign.campaignId + 1];
                for (int i = 0; i < campaign.campaignId + 1; i++)
                {
                    if (i < oldDataArray.Length)
                    {
                        PlayerProfile.Instance.profileData.campaignsProgress[i] = oldDataArray[i];
                    }
                    else
                    {
                        PlayerProfile.Instance.profileData.campaignsProgress[i] = 0;
                    }
                }
            }

            // Конец костыля

            if (PlayerProfile.Instance.profileData.campaignsProgress[campaign.campaignId] >= 0)
            {
                availableObject.SetActive(true);
                unavailableObject.SetActive(false);

                // Campaigns whose id lies beyond the sprite array keep the button's current
                // sprite.
                if (campaignOpenButtonSprites.Length > campaign.campaignId)
                {
                    openCampaignButton.GetComponent<Image>().sprite = campaignOpenButtonSprites[campaign.campaignId];
                }

                openCampaignButton.onClick.AddListener(() => openCampaignFunction(campaignId));
                int progress = PlayerProfile.Instance.profileData.campaignsProgress[campaign.campaignId];
                // For example 3 passed of 10 chapters gives a fill of 0.3 and the text 3/10;
                // casting both to float avoids integer division truncating the fill to 0.
                passedImage.fillAmount = (float) progress / (float) campaign.chapters.Length;
                passedNumber.text = progress + "/" + campaign.chapters.Length;
                // The last argument becomes true once progress reaches the chapter count, e.g. 10
                // of 10.
                _prizeChestImage.sprite = SpritesConfig.Instance.GetChest(Metagame.Chests.ChestType.Battle,
                    Model.CardRarity.Epic, progress >= campaign.chapters.Length);

                openCampaignButton.name = "OpenCampaignButton" + campaign.campaignId.ToString();
            }
            else
            {
                // A negative progress value shows only the unavailable object, and no click
                // listener is added.
                availableObject.SetActive(false);
                unavailableObject.SetActive(true);
            }
        }
    }
}
