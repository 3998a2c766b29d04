/*
 * Passes a pointer click on this object to GameController.Instance.ShowOpponentHeroInfo through
 * the Unity event system.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Cards
{
    public class CampaingOpponentHeroInfo : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            GameController.Instance.ShowOpponentHeroInfo();
        }
    }
}
