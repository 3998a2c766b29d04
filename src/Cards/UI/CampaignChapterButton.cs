/*
 * Starts a campaign chapter battle when clicked. Only a buttonId of zero or more acts: it chooses
 * the battle config for this campaign and chapter, then loads the Battle scene.
 */
using System.Collections.Generic;
using Fabric.Answers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Cards.UI
{
    public class CampaignChapterButton : MonoBehaviour, IPointerClickHandler
    {
        private const int BUTTON_ID_MOVE_RIGHT = -1;
        private const int BUTTON_ID_MOVE_LEFT = -2;
        private const int BUTTON_ID_CLOSE = -3;

        public int campaignId;
        public int buttonId;
        public OpenedCampaign openedCampaign;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (buttonId >= 0)
            {
                if (campaignId == 0)
                {
                    Debug.Log("Campaign battle starts. Chapter: " + buttonId);
                    // For campaign 0 only, the analytics chapter counts from 1, so buttonId 0 logs
                    // Chapter 1.
                    Answers.LogCustom("CampaignBattle", new Dictionary<string, object>() { { "Chapter", buttonId + 1 } });
                }
                BattleConfig.ChooseConfig(false, string.Empty, false, true, false, campaignId, buttonId);
                ScreenFader.Instance.LoadScene("Battle");
            }
        }
    }
}
