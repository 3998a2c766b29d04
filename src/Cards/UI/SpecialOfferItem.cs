/*
 * Shows one piece of a special offer's contents in world space: its count plus a currency icon, a
 * random card of some rarity, a unit model or a spell card. InitContent places the item
 * horizontally by its index among the total, then picks the visuals from the lot type.
 * DisactiveAll hides everything and clears the initialized flag so the controller can hand the
 * slot out again. Only unit and spell items enable the collider, and clicking one opens its card
 * info.
 */
using Cards.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Cards.UI
{
	public class SpecialOfferItem : MonoBehaviour, IPointerClickHandler
	{
		public LotType offerItemType;
		/// <summary>
		/// Set by InitContent and cleared by DisactiveAll. The controller uses it to find free
		/// slots.
		/// </summary>
		public bool initialized;

		[SerializeField]
		private BoxCollider2D _selfCollider;
		[SerializeField]
		private GameObject _main;
		[SerializeField]
		private TMP_Text _countText;
		[SerializeField]
		private SpriteRenderer _currencyIcon;

		//	Character Icon
		[SerializeField]
		private GameObject _characterObject;
		[SerializeField]
		private Transform _characterBase;
		[SerializeField]
		private SpriteRenderer _rarityCircle;

		//	Card Icon
		[SerializeField]
		private GameObject _cardObject;
		[SerializeField]
		private SpriteRenderer _cardIcon;
		[SerializeField]
		private SpriteRenderer _rarityBorder;

		//	Random Card Icon
		[SerializeField]
		private SpriteRenderer _randomCard;
		
		[SerializeField]
		private Sprite _crystalsSprite, _goldSprite;
		[SerializeField]
		private Sprite[] _rarityCircles, _rarityCards;

		private CardType _cardType;
		private int _cardId;
		private GameObject _characterIcon;

		/// <summary>
		/// The world-space distance between neighbouring items.
		/// </summary>
		private float _itemXSeparation = 4f;


		public void InitContent(ContentLot contentLot, int index, int maxIndex)
		{
			// With fewer than 5 items, they are centred on x = 0; for example, 3 items at spacing
			// 4 sit at -4, 0 and 4. With exactly 5, the first two shift right by 2 and the last
			// two shift left by 2 from their current position, and the middle one goes to the
			// origin. With more than 5, the position is left unchanged.
			if (maxIndex == 1 && index == 0)
			{
				transform.position = Vector3.zero;
			}
			else if (maxIndex < 5)
			{
				transform.position = new Vector3(-_itemXSeparation * (maxIndex - 1) / 2f + index * _itemXSeparation, 0, 0);
			}
			else if (maxIndex == 5)
			{
				if (index < 2)
				{
					transform.position += new Vector3(_itemXSeparation / 2f, 0, 0);
				}
				else if (index > 2)
				{
					transform.position -= new Vector3(_itemXSeparation / 2f, 0, 0);
				}
				else
				{
					transform.position = Vector3.zero;
				}
			}

			offerItemType = contentLot.lotType;
			// The count shows the lot's minimum amount.
			_countText.text = contentLot.min.ToString();

			switch (offerItemType)
			{
				case LotType.Crystal:
				case LotType.Gold:
					EnableCurrencyComponents(offerItemType);
					break;
				case LotType.Card:
					// Card lots show a random card back of the lot's rarity. SpecialCard lots show
					// a specific unit or spell.
					EnableCardOrUnitComponents(contentLot, true);
					break;
				case LotType.SpecialCard:
					EnableCardOrUnitComponents(contentLot, false);
					break;
            }

			_main.SetActive(true);
			initialized = true;
		}

		public void DisactiveAll()
		{
			_selfCollider.enabled = false;
			_main.SetActive(false);
			_currencyIcon.gameObject.SetActive(false);
			_characterObject.SetActive(false);
			_cardObject.SetActive(false);
			_randomCard.gameObject.SetActive(false);

			initialized = false;
		}

		private void EnableCardOrUnitComponents(ContentLot contentLot, bool unknown)
		{
			if (unknown)
			{
				_randomCard.gameObject.SetActive(true);
				// The rarity's enum value indexes the sprite arrays, so those arrays must be
				// ordered by rarity.
				_randomCard.sprite = _rarityCards[(int)contentLot.cardRarity];
			}
			else if (BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, contentLot.id) != null)
			{
				SetAsClickable(CardType.Unit, contentLot.id);

				if (_characterIcon != null)
				{
					// The previous model is destroyed so that a reused slot does not stack models.
					Destroy(_characterIcon);
				}
				// The prefab path uses the lot name twice: a name X loads "Units/X/XPrefab",
				// parented under the character base.
				GameObject characterIcon = Instantiate((GameObject)Resources.Load(string.Format("Units/{0}/{0}Prefab", contentLot.name)), _characterBase);
				_characterIcon = characterIcon;
				characterIcon.transform.localScale = new Vector3(1.235f, 1.235f, 1.235f);

				_rarityCircle.sprite = _rarityCircles[(int)contentLot.cardRarity];

				_characterObject.SetActive(true);
			}
			else if (BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, contentLot.id) != null)
			{
				SetAsClickable(CardType.Spell, contentLot.id);

				_cardIcon.sprite = SpritesConfig.Instance.GetCard(contentLot.name);
				_rarityBorder.sprite = SpritesConfig.Instance.GetSpellFrame(contentLot.cardRarity);

				_cardObject.SetActive(true);
			}
		}

		private void EnableCurrencyComponents(LotType currencyType)
		{
			_currencyIcon.sprite = (currencyType == LotType.Crystal) ? _crystalsSprite : _goldSprite;
			_currencyIcon.gameObject.SetActive(true);
		}

		private void SetAsClickable(CardType cardType, int id)
		{
			_selfCollider.enabled = true;

			_cardType = cardType;
			_cardId = id;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Uses the card type and id stored by SetAsClickable.
			FakeGameController.Instance.BattleCardInfo.ShowInstantly(_cardType, _cardId);
		}

	}
}
