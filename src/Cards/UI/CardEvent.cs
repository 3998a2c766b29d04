/*
 * Relays two public calls to serialized references: SetCardData notifies the chest panel before
 * the card view initializes its data, and AnimateCardStuff forwards to the card view.
 */
using UnityEngine;

namespace Cards.UI
{
    public class CardEvent : MonoBehaviour
    {
        [SerializeField]
        CardViewItem _cardViewItem;
        [SerializeField]
        OpenChestPanel _openChestPanel;

        public void SetCardData()
        {
            _openChestPanel.CardWasOpened();
            _cardViewItem.InitData();
        }

        public void AnimateCardStuff()
        {
            _cardViewItem.AnimateStuff();
        }
    }
}
