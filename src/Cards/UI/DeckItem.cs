/*
 * A list row that shows one saved deck, with its number and its cards in slots; its buttons make
 * the deck current or delete it through the decks panel.
 */
using Cards.Metagame;
using Cards.Model;
using TMPro;
using UIWidgets;
using UnityEngine;

namespace Cards.UI
{
	public class DeckItem : ListViewItem
	{
		[SerializeField] private CardViewItem[] _cards;

		[SerializeField] private DecksPanel _decksPanel;
		[SerializeField] private CollectionCardsPanel _collectionCardsPanel;

		[SerializeField] private TMP_Text _deckText;

		private CardCollection _cardCollection;

		public void SetData(CardCollection cardCollection)
		{
			_cardCollection = cardCollection;

			// Index is the row's position, so row 0 is labeled "DECK: 1".
			_deckText.text = string.Format("DECK: {0}", Index + 1);

			// Spell cards fill the first slots, unit cards follow, and leftover slots are hidden.
			// For example, 2 spells and 3 units in 8 slots fill slots 0–4 and hide 5–7. The spell
			// and unit counts together must not exceed _cards.Length.
			int i = 0;
			for(; i < cardCollection.SpellCards.Length; i++)
			{
				_cards[i].SetData(cardCollection.SpellCards[i]);
				_cards[i].gameObject.SetActive(true);
			}

			int j = 0;
			for(; j < cardCollection.UnitCards.Length; i++)
			{
				_cards[i].SetData(cardCollection.UnitCards[j]);
				_cards[i].gameObject.SetActive(true);
				j++;
			}

			for(; i < _cards.Length; i++)
			{
				_cards[i].gameObject.SetActive(false);
			}
		}

		public void OnClick()
		{
			PlayerProfile.Instance.CurrentHero.deck = _cardCollection;
			_decksPanel.gameObject.SetActive(false);

			_collectionCardsPanel.SetDeck();
		}

		public void DeleteDeck()
		{
			_decksPanel.DeleteDeck(_cardCollection);
		}
	}
}
