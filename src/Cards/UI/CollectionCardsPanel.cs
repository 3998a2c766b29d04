/*
 * Drives a deck-building screen: a filterable tile list of every card in the player's pool beside
 * unit and spell deck slots for the current hero, with the hero's name, level and HP. Start fills
 * the tile view and the slots from PlayerProfile, and tab changes rebuild the tile list through
 * OnTabChaged. Each frame, Update turns touch input into a None/Began/Ended phase. Once SetCard
 * has stored a pressed card and view, Update decides whether the gesture is a tap that opens
 * UpgradeCardPanel, a steep scroll of the list, or a drag of a floating card copy. Drops go
 * through MoveCardFromDeck and MoveCardtoDeck, which edit the hero's deck, notify CardsController
 * and mostly end in FinishMoveCard, which clears the drag state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using Cards.Networking;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UIWidgets;
using Cards.Model;
using Cards.Metagame;
using Lean.Localization;
using UnityEngine.EventSystems;
using SimpleJson;
using UnityEngine.SceneManagement;

namespace Cards.UI
{
    /// <summary>
    /// Implements ITabChanged so the TabsController, which receives this panel in Start, can report
    /// filter changes through OnTabChaged.
    /// </summary>
    public class CollectionCardsPanel : BaseWindow, ITabChanged
    {
        [SerializeField]
        private CardsTileView _cardsTileView;
        [SerializeField]
        private TabsController _tabsController;
        [SerializeField]
        private RectTransform _deck;
        [SerializeField]
        private CardViewItem[] _spellSlots;
        [SerializeField]
        private CardViewItem[] _unitSlots;
        /// <summary>
        /// Floating card view that follows the pointer while a card is dragged. It also animates
        /// into a deck slot when a card is added.
        /// </summary>
        [SerializeField]
        private CardViewItem _movedCard;
        [SerializeField]
        private TMP_Text _nameText;
        [SerializeField]
        private TMP_Text _levelText;
        [SerializeField]
        private TMP_Text _hpText;
        [SerializeField]
        private BasicBalanceData _basicBalanceData;
        /// <summary>
        /// Scroll rect of the tile list. It is enabled only while there are at least
        /// CARDS_MIN_TOSCROLL cards, and it is switched off during a card drag so the list does not
        /// move with the finger.
        /// </summary>
        [SerializeField]
        private ScrollRect _tileViewScrollrect;
        [SerializeField]
        private Button _quit;
        [SerializeField]
        private TMP_Text _availableAtLeague20Text;
        [SerializeField]
        private TMP_Text _availableAtLeague15Text;
        [SerializeField]
        private Image _levelBar;
        [SerializeField]
        private GameObject _noSuchCardsText;
        [SerializeField]
        private Image _tileViewDarkScreen;
        [SerializeField]
        private Image _heroPanelDarkScreen;

        /// <summary>
        /// Per-frame input state built in Update. It is a struct held in a field, so Update writes
        /// into it in place.
        /// </summary>
        private SharedInputData _sharedInput;
        /// <summary>
        /// True from the moment a drag starts until FinishMoveCard runs or MoveCardtoDeck hands the
        /// card to its tween. While it is true and input drops to None, Update forces
        /// FinishMoveCard(-1).
        /// </summary>
        private bool _movedCardIsInit;
        /// <summary>
        /// True once a gesture on a tile card has been read as a list scroll. It blocks the
        /// tap-to-upgrade path and is reset on the first frame the input phase is None.
        /// </summary>
        private bool _scrollIsInit;
        /// <summary>
        /// Screen position passed to SetCard. Update measures the drag distance and direction from
        /// it.
        /// </summary>
        private Vector3 _clickPosition;
        /// <summary>
        /// Card under the pressed view, set by SetCard. It is cleared by DeleteCard, by
        /// FinishMoveCard and when a scroll starts, and Update does nothing with the gesture while
        /// it is null.
        /// </summary>
        private Card _card;
        private bool _isDraging;
        private CardViewItem _cardViewItem;
        /// <summary>
        /// Last filters received, kept so the list can be rebuilt with the same tabs after the deck
        /// changes.
        /// </summary>
        private Filters _filters;
        /// <summary>
        /// Tangent of 60 degrees, about 1.732. A drag whose |dy/dx| exceeds it, meaning steeper
        /// than 60 degrees from horizontal, counts as a scroll instead of a card drag.
        /// </summary>
        private float _maxTanToDisableScrollRect;
        private Color _darkScreensInactiveColor;
        private Color _darkScreensActiveColor;
        private Tween _tileViewDarkScreenTween;
        private Tween _heroPanelDarkScreenTween;

        /// <summary>
        /// Distance in screen pixels the pointer must move from the click position before a drag or
        /// scroll is chosen.
        /// </summary>
        private const float FIRST_DRAG_DELTA = 40f;
        private const float MOVE_TIME_CARD = 0.2f;
        private const float DELAY_BETWEEN_CARD_MOVES_FOR_SERVER = 0.4f;
        /// <summary>
        /// Minimum card count in the tile list for its scroll rect to be enabled.
        /// </summary>
        private const int CARDS_MIN_TOSCROLL = 13;
        private const float DARK_SCREEN_ENABLE_TIME = 1.5f;
        private const float DARK_SCREEN_DISABLE_TIME = 0.5f;

        public bool IsDraging
        {
            get { return _isDraging; }
        }

        // Use this for initialization
        void Start()
        {
            // Computed once so the per-frame angle test in Update compares ratios without calling
            // atan.
            _maxTanToDisableScrollRect = Mathf.Tan(Mathf.Deg2Rad * 60f);

            _darkScreensInactiveColor = new Color(0f, 0f, 0f, 0f);
            _darkScreensActiveColor = new Color(0f, 0f, 0f, 0.5f);

            ShopOrCollectionInitializer shopOrCollectionInitializer = FindObjectOfType<ShopOrCollectionInitializer>();

            // The quit button gets a listener only when a ShopOrCollectionInitializer exists in
            // the scene. It returns to the scene that object reports as the previous one.
            if(shopOrCollectionInitializer!= null)
                _quit.onClick.AddListener(() => ScreenFader.Instance.LoadScene(shopOrCollectionInitializer.GetPrevScene()));

            _nameText.text = PlayerProfile.Instance.CurrentHero.Name;
            // Shows the hero level as one above the stored level, using the localized format or
            // the raw key when no translation exists.
            _levelText.text = string.Format(LeanLocalization.GetTranslationText("LVL {0}") ?? "LVL {0}",
                PlayerProfile.Instance.CurrentHero.level + 1);
            // The float cast keeps the division from truncating. With level 4 and a MAX_HERO_LEVEL
            // of 10, the bar is 0.4 full.
            _levelBar.fillAmount = (float)PlayerProfile.Instance.CurrentHero.level / Hero.MAX_HERO_LEVEL;

            _hpText.text = PlayerProfile.Instance.CurrentHero.baseHp.ToString();

            // The tile view starts with all unit cards followed by all spell cards, unfiltered,
            // before the TabsController is initialized.
            List<Card> cards = PlayerProfile.Instance.profileData.cardPool.UnitCards.ToList();
            cards.AddRange(PlayerProfile.Instance.profileData.cardPool.SpellCards);
            _cardsTileView.DataSource = cards.ToObservableList();
            _tabsController.Initialization(this);
            SetDeck();
            // Each "available at league" label is active only when MaxLeague is strictly above its
            // number, so at exactly league 20 the first label stays hidden.
            _availableAtLeague20Text.gameObject.SetActive(PlayerProfile.Instance.MaxLeague > 20);
            _availableAtLeague15Text.gameObject.SetActive(PlayerProfile.Instance.MaxLeague > 15);

            TutorialLogic.CheckCondition(NodeType.Click);
        }

        /// <summary>
        /// Rebuilds both deck rows from the current hero's deck. Every slot is deactivated first,
        /// then the first N slots of each row are shown and filled in deck order. The deck's spell
        /// and unit counts must not exceed the slot array lengths, or the indexing throws.
        /// </summary>
        public void SetDeck()
        {
            CardCollection deck = PlayerProfile.Instance.CurrentHero.deck;
            UpdateHero();

            foreach (var slot in _spellSlots)
            {
                slot.Deactive();
            }

            for (int i = 0; i < deck.SpellCards.Length; i++)
            {
                _spellSlots[i].gameObject.SetActive(true);
                _spellSlots[i].SetData(deck.SpellCards[i]);
            }

            foreach (var slot in _unitSlots)
            {
                slot.Deactive();
            }

            for (int i = 0; i < deck.UnitCards.Length; i++)
            {
                _unitSlots[i].gameObject.SetActive(true);
                _unitSlots[i].SetData(deck.UnitCards[i]);
            }
        }

        /// <summary>
        /// Refreshes tile items and any deck slot showing a card with the same id as the given
        /// card. Slots are matched by id, not reference, so a changed copy replaces what the slot
        /// displays.
        /// </summary>
        public void UpdateCards(Card card)
        {
            _cardsTileView.UpdateItems();
                
            for (int i = 0; i < _spellSlots.Length; i++)
            {
                // The null check skips empty slots before their Id is compared.
                if (_spellSlots[i].Card != null && _spellSlots[i].Id == card.id)
                {
                    _spellSlots[i].SetData(card);
                }
            }

            for (int i = 0; i < _unitSlots.Length; i++)
            {
                if (_unitSlots[i].Card != null && _unitSlots[i].Id == card.id)
                {
                    _unitSlots[i].SetData(card);
                }
            }
        }
           
        /// <summary>
        /// Rewrites the hero header from PlayerProfile. When upgraded is true, it also shows a
        /// localized "Hero upgraded!" alert.
        /// </summary>
        public void UpdateHero(bool upgraded = false)
        {
            // The name text is switched off and on around the text change, so its object is
            // re-enabled with the new name.
            _nameText.gameObject.SetActive(false);
            _nameText.text = PlayerProfile.Instance.CurrentHero.Name;
            _nameText.gameObject.SetActive(true);
            _hpText.text = PlayerProfile.Instance.CurrentHero.baseHp.ToString();
            _levelText.text = string.Format(LeanLocalization.GetTranslationText("LVL {0}") ?? "LVL {0}",
                PlayerProfile.Instance.CurrentHero.level + 1);

            if (upgraded)
            {
                WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Hero upgraded!") ?? "Hero upgraded!");
            }

            _levelBar.fillAmount = (float)PlayerProfile.Instance.CurrentHero.level / Hero.MAX_HERO_LEVEL;
        }

        protected override void OnShow()
        {
            base.OnShow();
            // Moving to the last sibling makes this window draw above the other UI under the same
            // parent.
            transform.SetAsLastSibling();
        }

        protected override void OnHide()
        {
            // Hiding is routed to the windows manager under this panel's type; base.OnHide is not
            // called here.
            windowsManager.HideWindow<CollectionCardsPanel>();
        }

        #region Filters

        /// <summary>
        /// Rebuilds the tile list from the whole card pool by applying combat-type, rarity,
        /// card-type and the optional upgrade/use filters in that order. Each group with no flag
        /// set falls back to allowing every value of that group.
        /// </summary>
        public void OnTabChaged(Filters filters)
        {
            _filters = filters;

            List<Card> cards = new List<Card>();

            for (int i = 0; i < PlayerProfile.Instance.profileData.cardPool.UnitCards.Length; i++)
            {
                cards.Add(PlayerProfile.Instance.profileData.cardPool.UnitCards[i]);
            }

            for (int i = 0; i < PlayerProfile.Instance.profileData.cardPool.SpellCards.Length; i++)
            {
                cards.Add(PlayerProfile.Instance.profileData.cardPool.SpellCards[i]);
            }
                  
            // Collects the selected combat types. With none of Melee, Ranged or Building set, all
            // three are allowed.
            List<UnitCombatType> unitCombatTypesToShow = new List<UnitCombatType>();

            if ((_filters & Filters.Melee) == Filters.Melee)
            {
                unitCombatTypesToShow.Add(UnitCombatType.Melee);
            }

            if ((_filters & Filters.Ranged) == Filters.Ranged)
            {
                unitCombatTypesToShow.Add(UnitCombatType.Ranged);
            }

            if ((_filters & Filters.Building) == Filters.Building)
            {
                unitCombatTypesToShow.Add(UnitCombatType.Building);
            }

            if ((_filters & Filters.Melee) != Filters.Melee 
                && (_filters & Filters.Ranged) != Filters.Ranged 
                && (_filters & Filters.Building) != Filters.Building)
            {
                unitCombatTypesToShow.Add(UnitCombatType.Melee);
                unitCombatTypesToShow.Add(UnitCombatType.Ranged);
                unitCombatTypesToShow.Add(UnitCombatType.Building);
            }                            

            cards = GameHelper.FilterCardListByCombatType(cards, unitCombatTypesToShow.ToArray());

            // EpicAndLegend maps to both Epic and Legendary. With no rarity flag set, all four
            // rarities pass.
            List<CardRarity> cardRaritiesToShow = new List<CardRarity>();

            if ((filters & Filters.Common) == Filters.Common)
            {
                cardRaritiesToShow.Add(CardRarity.Common);
            }

            if ((filters & Filters.Rare) == Filters.Rare)
            {
                cardRaritiesToShow.Add(CardRarity.Rare); 
            }

            if ((filters & Filters.EpicAndLegend) == Filters.EpicAndLegend)
            {
                cardRaritiesToShow.Add(CardRarity.Epic);
                cardRaritiesToShow.Add(CardRarity.Legendary);
            }

            if ((filters & Filters.Common) == 0
                && (filters & Filters.Rare) == 0
                && (filters & Filters.EpicAndLegend) == 0)
            {
                cardRaritiesToShow.Add(CardRarity.Common);
                cardRaritiesToShow.Add(CardRarity.Rare);
                cardRaritiesToShow.Add(CardRarity.Epic);
                cardRaritiesToShow.Add(CardRarity.Legendary);
            }                       

            cards = GameHelper.FilterCardListByRarity(cards, cardRaritiesToShow.ToArray());

            // Unit is allowed when Units is set or when neither Units nor Spells is set. Spell is
            // allowed when Spells is set or when no combat-type flag is set. Worked case: only
            // Melee set gives combat [Melee], all rarities and types [Unit], so only unit cards
            // remain. With no flags at all, both units and spells remain.
            List<CardType> cardTypesToShow = new List<CardType>();

            if ((filters & Filters.Units) == Filters.Units)
            {
                cardTypesToShow.Add(CardType.Unit);
            }

            if ((filters & Filters.Spells) == Filters.Spells)
            {
                cardTypesToShow.Add(CardType.Spell);
            }

            if ((filters & Filters.Units) == 0 && (filters & Filters.Spells) == 0)
            {
                cardTypesToShow.Add(CardType.Unit);
            }

            if ((_filters & Filters.Melee) == 0 && (_filters & Filters.Ranged) == 0 && (_filters & Filters.Building) == 0)
            {
                cardTypesToShow.Add(CardType.Spell);
            }            

            cards = GameHelper.FilterCardListByCardType(cards, cardTypesToShow.ToArray());

            // These two filters only narrow the list further; they are applied only when their
            // flags are set.
            if ((filters & Filters.CanUpgrade) == Filters.CanUpgrade)
            {
                cards = GameHelper.FilterCardListCanBeUpgraded(cards);
            }

            if ((filters & Filters.CanUse) == Filters.CanUse)
            {
                cards = GameHelper.FilterCardListCanBeUsed(cards);
            }

            _cardsTileView.DataSource = cards.ToObservableList();
                       
            // Scrolling is enabled with 13 or more cards. With 12 or fewer, the list stays fixed.
            _tileViewScrollrect.enabled = cards.Count() >= CARDS_MIN_TOSCROLL;
            Debug.Log("After OnTabChaged _tileViewScrollrect.enabled: " + _tileViewScrollrect.enabled);

            // The "no such cards" message appears only when the filters leave nothing.
            _noSuchCardsText.SetActive(cards.Count == 0);
        }
        #endregion

        /// <summary>
        /// Records the press that may start a tap, scroll or drag. Update needs both card and view
        /// set before it reacts to input.
        /// </summary>
        public void SetCard(Vector2 position, Card card, CardViewItem cardViewItem)
        {
            _clickPosition = new Vector3(position.x, position.y);
            _card = card;
            _cardViewItem = cardViewItem;
        }

        public void DeleteCard()
        {
            _card = null;
        }

        /// <summary>
        /// Runs the gesture state machine. It normalizes touches into a phase, then, for a stored
        /// card, chooses a tap, a scroll or a drag, and on release places, swaps or removes the
        /// card.
        /// </summary>
        private void Update()
        {
            // With exactly one touch, every active touch phase maps to Began and release or cancel
            // maps to Ended.
            if (Input.touchCount == 1)
            {
                var touch = Input.touches[0];

                switch (touch.phase)
                {
                    case TouchPhase.Began:
                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:
                        _sharedInput.inputPhase = SharedInputPhase.Began;
                        break;

                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        _sharedInput.inputPhase = SharedInputPhase.Ended;
                        break;
                }

                _sharedInput.inputPos = touch.position;
            }
            else
            {
                // With zero or several touches, the phase steps down one stage per frame, from
                // Began to Ended and then to None. A touch that vanishes without an Ended phase
                // still yields one Ended frame before None.
                switch (_sharedInput.inputPhase)
                {
                    case SharedInputPhase.Began:
                        _sharedInput.inputPhase = SharedInputPhase.Ended;
                        break;
                    case SharedInputPhase.Ended:
                        _sharedInput.inputPhase = SharedInputPhase.None;
                        break;
                }

                if (Input.touchCount > 1)
                {
                    _sharedInput.inputPos = Input.touches[0].position;
                }
                else
                {
                    _sharedInput.inputPos = new Vector3(99, 99, 0);
                }
            }

            // Points from the current input back to the click position. Only its length and its
            // y/x ratio are used.
            Vector3 dragDelta = _clickPosition - _sharedInput.inputPos;

            // The first None frame after a scroll only clears the scroll flag, so a finished
            // scroll never reaches the forced-finish branch.
            if (_sharedInput.inputPhase == SharedInputPhase.None && _scrollIsInit)
            {
                _scrollIsInit = false;
                return;
            }
                
            if (_card == null)
            {
                return;
            }

            if (_cardViewItem == null)
            {
                return;
            }

            // Either finger does not touch the screen or drag finished?
            if (_sharedInput.inputPhase == SharedInputPhase.None)
            {
                Debug.Log("FinishMoveCard forced");
                if (_movedCardIsInit)
                {
                    FinishMoveCard(-1);
                }
                return;
            }
            else
            {
                RectTransform interfaceImage = (RectTransform)_movedCard.transform;

                //if ((mouse up) && (card was not draged) && (scroll was not started)) show upgrade panel
                if (_sharedInput.inputPhase == SharedInputPhase.Ended && !_isDraging && !_scrollIsInit)
                {
                    WindowsManager.Instance.ShowWindow<UpgradeCardPanel>(_card);
                    DeleteCard();

                    _tileViewScrollrect.enabled = _cardsTileView.DataSource.Count() >= CARDS_MIN_TOSCROLL;
                    Debug.Log("When SharedInputPhase.Ended _tileViewScrollrect.enabled: " + _tileViewScrollrect.enabled);

                    return;
                }

                // Depth 2 places the floating card two units in front of the main camera at the
                // pointer's screen position.
                _movedCard.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 2));

                // True when the pressed view is one of the deck's own slots for this card's type,
                // meaning the drag starts from the deck rather than from the tile list.
                bool isSpellPanel = _card.cardType == CardType.Spell ? _spellSlots.Contains(_cardViewItem) : _unitSlots.Contains(_cardViewItem);
                // Both flags below are computed every frame. They gate dragging from the list and
                // later decide which alert blocks a drop.
                bool cardIsAlreadyInTheDeck = CardCollection.Contain(PlayerProfile.Instance.CurrentHero.deck, _card.id);
                // True for an Epic or Legendary card whose race differs from the current hero's
                // race; such a card is refused for the deck.
                bool cardMatchTheRace = (_card.rarity == CardRarity.Epic || _card.rarity == CardRarity.Legendary)
                                        && _card.cardRace != PlayerProfile.Instance.CurrentHero.race;

                // The choice is made once per gesture, when neither a drag nor a scroll has begun
                // and the pointer has moved more than 40 pixels. Worked case: a delta of (20, 50)
                // has a length of about 53.9 and a ratio of 2.5, above 1.732, so with enough list
                // cards it becomes a scroll.
                if (!_movedCardIsInit && !_scrollIsInit && dragDelta.magnitude > FIRST_DRAG_DELTA)
                {         
                    //scroll by tileView list
                    if (_maxTanToDisableScrollRect < Mathf.Abs(dragDelta.y / dragDelta.x) && _cardsTileView.DataSource.Count() >= CARDS_MIN_TOSCROLL && !isSpellPanel)
                    {
                        Debug.Log("When deginning scroll at card _tileViewScrollrect.enabled: " + _tileViewScrollrect.enabled);
                        _tileViewScrollrect.enabled = true;
                        _scrollIsInit = true;
                        _card = null;
                        _cardViewItem = null;
                    }                        
                    //drag a card
                    else if((isSpellPanel || !cardIsAlreadyInTheDeck && !cardMatchTheRace))
                    {
                        if (!isSpellPanel)
                        {
                            _cardViewItem.SetDarkness(true);
                        }

                        Debug.Log("When beginning dragging card _tileViewScrollrect.enabled: " + _tileViewScrollrect.enabled);
                        _tileViewScrollrect.enabled = false;

                        _isDraging = true;
                        _movedCard.gameObject.SetActive(true);
                        _movedCard.SetData(_card);
                        _movedCardIsInit = true;
                        if (isSpellPanel)
                        {
                            _cardViewItem.gameObject.SetActive(false);
                        }
                    }
                }

                // Drop handling, run once on the Ended frame of a live drag.
                if (_sharedInput.inputPhase == SharedInputPhase.Ended && _isDraging)
                {
                    _isDraging = false;

                    CardCollection deck = PlayerProfile.Instance.CurrentHero.deck;

                    List<CardViewItem> slotsToPutCard = new List<CardViewItem>();
                    Card cardToReplace = null;
                    CardViewItem cardViewItemToReplace = null;

                    //overlap with deck
                    if (!isSpellPanel && RectOverlaps(interfaceImage, _deck, 0.25f, 1f))
                    {
                        Debug.Log("Put into deck");
                        //unit
                        if (_card.cardType == CardType.Unit)
                        {
                            // Slots overlapping the full-size floating card are candidates. If
                            // none overlap, every hidden slot of that row becomes a candidate
                            // instead.
                            foreach (var cardViewItem in _unitSlots)
                            {
                                RectTransform cardViewItemImage = (RectTransform)cardViewItem.transform;

                                //overlap with any slots
                                if (RectOverlaps(interfaceImage, cardViewItemImage, 1f, 1f))
                                {
                                    slotsToPutCard.Add(cardViewItem);
                                }
                            }

                            //no overlap with slots but slots exist
                            if (slotsToPutCard.Count == 0)
                            {
                                foreach (var cardViewItem in _unitSlots)
                                {
                                    if (!cardViewItem.gameObject.activeInHierarchy)
                                    {
                                        slotsToPutCard.Add(cardViewItem);
                                    }
                                }
                            }
                        }
                        //spell
                        else
                        {
                            foreach (var cardViewItem in _spellSlots)
                            {
                                RectTransform cardViewItemImage = (RectTransform)cardViewItem.transform;

                                //overlap with any slots
                                if (RectOverlaps(interfaceImage, cardViewItemImage, 1f, 1f))
                                {
                                    slotsToPutCard.Add(cardViewItem);
                                }
                            }

                            //no overlap with slots but slots exist
                            if (slotsToPutCard.Count == 0)
                            {
                                foreach (var cardViewItem in _spellSlots)
                                {
                                    if (!cardViewItem.gameObject.activeInHierarchy)
                                    {
                                        slotsToPutCard.Add(cardViewItem);
                                    }
                                }
                            }
                        }

                          //unit or spell not placed derictly to the deck
                        if (slotsToPutCard.Count == 0)
                        {
                            WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Not enough space for the card!") ?? "Not enough space for the card!");
                        }
                    }

                    // Find the nearest slot to the moved card and Take replaced card from there
                    float minMag = float.MaxValue;
                    foreach (var cardViewItem in slotsToPutCard)
                    {
                        float mag = (cardViewItem.transform.position - interfaceImage.position).magnitude;

                        if (mag < minMag)
                        {
                            cardViewItemToReplace = cardViewItem;

                            if (cardViewItem.gameObject.activeInHierarchy)
                            {
                                cardToReplace = cardViewItem.Card;
                            }
                            else
                            {
                                cardToReplace = null;
                            }

                            minMag = mag;
                        }
                    }

                    Debug.Log("Is there a card to replace: " + (cardViewItemToReplace != null));
                    if (cardToReplace != null)
                    {
                        Debug.Log("Its name is: " + cardToReplace.name);
                    }
                    //card dragged to tileView
					if (isSpellPanel)
                    {
                        if (RectOverlaps(interfaceImage, (RectTransform)_tileViewScrollrect.gameObject.transform, 0.05f, 1f))
                        {
                            MoveCardFromDeck();
                        }
                        else
                        {
                            _cardViewItem.gameObject.SetActive(true);
                            return;
                        }
                    }
                    else if (cardViewItemToReplace != null)
                    {
                        // Dropping a duplicate or a race-refused card onto a slot shows an alert
                        // and abandons the move.
                        if (cardIsAlreadyInTheDeck)
                        {
                            WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("You already have this card in the deck!") ?? "You already have this card in the deck!");
                            FinishMoveCard(-1);
                            return;
                        }
                        else if (cardMatchTheRace)
                        {
                            WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("You are not allowed to put this card in your deck!") ?? "You are not allowed to put this card in your deck!");
                            FinishMoveCard(-1);
                            return;
                        }

                        // MoveCardFromDeck ends in FinishMoveCard, which clears _card, so the
                        // dragged card is saved here and restored for the add that follows.
                        Card movedCardCopy = _card;

                        // Swapping first removes the slot's current card from the deck and server,
                        // which frees the slot that MoveCardtoDeck then fills.
                        if(cardToReplace != null)
                        {
                            MoveCardFromDeck(cardToReplace);
                        }

                        if(_card == null)
                        {
                            _card = movedCardCopy;
                        }

                        if (_card.cardType == CardType.Unit)
                        {
                            MoveCardtoDeck();
                        }
                        else
                        {
                            // Spell count limits by league: with two or more spells and MaxLeague
                            // above 20, or three or more and MaxLeague above 15, the drop is
                            // refused with a localized alert and the source card is un-darkened.
                            if (PlayerProfile.Instance.CurrentHero.deck.SpellCards.Length
                                >= 2
                                && PlayerProfile.Instance.MaxLeague > 20)
                            {
                                WindowsManager.Instance.ShowWindow<Alert>(
                                    LeanLocalization.GetTranslationText("You will be able to put three spells in your deck at league 20!") ?? "You will be able to put three spells in your deck at league 20!");
                                _cardViewItem.SetDarkness(false);
                                FinishMoveCard(-1);
                                return;
                            }
                            else if (PlayerProfile.Instance.CurrentHero.deck.SpellCards.Length
                                     >= 3
                                     && PlayerProfile.Instance.MaxLeague > 15)
                            {
                                WindowsManager.Instance.ShowWindow<Alert>(
                                    LeanLocalization.GetTranslationText("You will be able to put four spells in your deck at league 15!") ?? "You will be able to put four spells in your deck at league 15!");
                                _cardViewItem.SetDarkness(false);
                                FinishMoveCard(-1);
                                return;
                            }
                           
                            MoveCardtoDeck();
                        }
                    }
                    else
                    {
                        // A drop outside the deck and any slot simply restores the list card's
                        // brightness. The floating card is cleared later by the forced finish.
                        _cardViewItem.SetDarkness(false);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a card from the hero's deck, tells CardsController, and fades or hides its slot.
        /// Without an argument it removes the dragged card and deactivates the dragged view; with
        /// one it removes that card as part of a swap. It finishes the move and refreshes the list
        /// with the saved filters.
        /// </summary>
        private void MoveCardFromDeck(Card cardToMove = null)
        {
            AudioManager.Instance.RunCardSwipeSound();

            bool removesDraggedCard = cardToMove == null;
            cardToMove = cardToMove ?? _card;

            if (cardToMove.cardType == CardType.Unit)
            {
                // The deck index is found by id. If no card matches, the index stays 0 and
                // RemoveUnitCard receives 0.
                int unitCardIndex = 0;

                for (int i = 0; i < PlayerProfile.Instance.CurrentHero.deck.UnitCards.Length; i++)
                {
                    if (PlayerProfile.Instance.CurrentHero.deck.UnitCards[i].id == cardToMove.id)
                    {
                        unitCardIndex = i;
                        break;
                    }
                }

                CardCollection.RemoveUnitCard(PlayerProfile.Instance.CurrentHero.deck, unitCardIndex);

                CardsController.Instance.MoveCardFromDeck(cardToMove.id);

                foreach (var cardViewItem in _unitSlots)
                {
                    if (cardViewItem.gameObject.activeInHierarchy
                        && cardViewItem.Card != null
                        && cardViewItem.Card.id == cardToMove.id)
                    {
                        // A slot with a SimpleFader fades out and is made non-pointable, so it
                        // cannot be pressed while fading. A slot without one is hidden at once.
                        var fader = cardViewItem.GetComponent<SimpleFader>();

						if (fader != null) 
                        {                           
                            fader.StartFading();
                            cardViewItem.Pointable = false;
                        } 
                        else 
                        {
                            cardViewItem.gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                int spellCardIndex = 0;

                for (int i = 0; i < PlayerProfile.Instance.CurrentHero.deck.SpellCards.Length; i++)
                {
                    if (PlayerProfile.Instance.CurrentHero.deck.SpellCards[i].id == cardToMove.id)
                    {
                        spellCardIndex = i;
                        break;
                    }
                }

                CardCollection.RemoveSpellCard(PlayerProfile.Instance.CurrentHero.deck, spellCardIndex);

                CardsController.Instance.MoveCardFromDeck(cardToMove.id);

                foreach (var cardViewItem in _spellSlots)
                {
                    if (cardViewItem.gameObject.activeInHierarchy && cardViewItem.Card != null && cardViewItem.Card.id == cardToMove.id)
                    {
                        var fader = cardViewItem.GetComponent<SimpleFader>();

                        if (fader != null) 
                        {
                            fader.StartFading();
                            cardViewItem.Pointable = false;
                        } 
                        else 
                        {
                            cardViewItem.gameObject.SetActive(false);
                        }
                    }
                }
            }

            if (removesDraggedCard)
            {
                _cardViewItem.Deactive();
            }

            FinishMoveCard(-1);

            OnTabChaged(_filters);
        }

        /// <summary>
        /// Adds _card to the first hidden slot of its row by tweening the floating card to that
        /// slot. The deck and slot are updated only when the tween completes, through
        /// FinishMoveCard with the slot index. CardsController is told immediately, with the server
        /// delay constant.
        /// </summary>
        private void MoveCardtoDeck()
        {
            AudioManager.Instance.RunCardSwipeSound();

            //unitSlot
            if (_card.cardType == CardType.Unit)
            {
                // A full unit row, FULL_DECK_SIZE or more cards, is refused with an alert before
                // any slot search.
                if (PlayerProfile.Instance.CurrentHero.deck.UnitCards.Length >= CardCollection.FULL_DECK_SIZE)
                {
                    WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Not enough space for the card!") ?? "Not enough space for the card!");
                    FinishMoveCard(-1);
                    return;
                }

                //find free slot
                int i = 0;
                bool freeSlotExist = false;
                for (i = 0; i < _unitSlots.Length; i++)
                {
                    // activeSelf is checked here, unlike the activeInHierarchy test used when
                    // choosing drop candidates.
                    if (!_unitSlots[i].gameObject.activeSelf)
                    {
                        freeSlotExist = true;
                        break;
                    }
                }

                if (freeSlotExist)
                {
                    //Animation move
                    _movedCard.gameObject.SetActive(true);
                    Card cardToAdd = _card;
                    // The lambda captures i, which is not changed after the loop breaks, so it
                    // finishes into the found slot. It also captures cardToAdd so the completion
                    // adds this card even if _card changes during the 0.2 s tween.
                    _movedCard.transform.DOMove(_unitSlots[i].transform.position, MOVE_TIME_CARD).OnComplete(() => { _card = cardToAdd; FinishMoveCard(i); });
                    // Cleared before the tween ends so the forced-finish branch in Update does not
                    // cancel the animation when input goes to None.
                    _movedCardIsInit = false;

                    CardsController.Instance.MoveCardToDeck(_movedCard.Id, DELAY_BETWEEN_CARD_MOVES_FOR_SERVER);
                }
                else
                {
                    WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Not enough space for the card!") ?? "Not enough space for the card!");
                    FinishMoveCard(-1);
                }
            }
            //spellSlot
            else if (_card.cardType == CardType.Spell)
            {
                // With four or more spells in the deck, this returns without an alert and without
                // finishing the move.
                if (PlayerProfile.Instance.CurrentHero.deck.SpellCards.Length >= 4)
                {
                    return;
                }

                //find free slot
                int i = 0;
                bool freeSlotExist = false;
                for (i = 0; i < _spellSlots.Length; i++)
                {
                    if (!_spellSlots[i].gameObject.activeSelf)
                    {
                        freeSlotExist = true;
                        break;
                    }
                }

                if (freeSlotExist)
                {
                    //Animation move
                    _movedCard.gameObject.SetActive(true);
                    Card cardToAdd = _card;
                    _movedCard.transform.DOMove(_spellSlots[i].transform.position, MOVE_TIME_CARD).OnComplete(() => { _card = cardToAdd; FinishMoveCard(i); });
                    _movedCardIsInit = false;

                    CardsController.Instance.MoveCardToDeck(_movedCard.Id, DELAY_BETWEEN_CARD_MOVES_FOR_SERVER);
                }
                else
                {
                    WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Not enough space for the card!") ?? "Not enough space for the card!");
                    FinishMoveCard(-1);
                }
            }
        }

        /// <summary>
        /// Ends any move. With i at 0 or above, it adds a copy of _card to the deck, shows and
        /// fills slot i of the card's row and refreshes the list. With -1, it only resets. In every
        /// case it re-enables the list scroll rect, hides the floating card and clears the card,
        /// view and drag-start flag.
        /// </summary>
        private void FinishMoveCard(int i)
        {
            Debug.Log("In FinishMoveCard _tileViewScrollrect.enabled: " + _tileViewScrollrect.enabled);

            _tileViewScrollrect.enabled = true;

            if (i >= 0 && _card.cardType == CardType.Unit)
            {
                // The deck stores a copy from Card.Copy, while the slot is given _card itself.
                CardCollection.AddCard(PlayerProfile.Instance.CurrentHero.deck, Card.Copy(_card));
                _unitSlots[i].gameObject.SetActive(true);
                _unitSlots[i].SetData(_card);
                _unitSlots[i].Pointable = true;
            }
            else if (i >= 0 && _card.cardType == CardType.Spell)
            {
                CardCollection.AddCard(PlayerProfile.Instance.CurrentHero.deck, Card.Copy(_card));
                _spellSlots[i].gameObject.SetActive(true);
                _spellSlots[i].SetData(_card);
                _spellSlots[i].Pointable = true;
            }

            if (i >= 0)
            {
                OnTabChaged(_filters);
            }

            _movedCard.gameObject.SetActive(false);
            _card = null;
            _movedCardIsInit = false;
            _cardViewItem = null;
        }

        public void SettingsButton()
        {
        }

        /// <summary>
        /// Appends the current hero's deck to decks.json in persistentDataPath, creating the file
        /// with a one-element array when absent. Each deck is serialized to a JSON string first and
        /// stored as a string element of the array. Every call appends another entry, so saving
        /// twice stores the deck twice.
        /// </summary>
        public void SaveDeck()
        {
            string filePath = Application.persistentDataPath + "/decks.json";
            if (File.Exists(filePath))
            {
                string data = File.ReadAllText(filePath);
                JsonArray decks = SimpleJson.SimpleJson.DeserializeObject<JsonArray>(data);
                string jsonDeck = SimpleJson.SimpleJson.SerializeObject(PlayerProfile.Instance.CurrentHero.deck);
                decks.Add(jsonDeck);
                File.WriteAllText(filePath, decks.ToString());
            }
            else
            {
                string jsonDeck = SimpleJson.SimpleJson.SerializeObject(PlayerProfile.Instance.CurrentHero.deck);
                JsonArray decks = new JsonArray();
                decks.Add(jsonDeck);
                File.WriteAllText(filePath, decks.ToString());
            }
        }

        /// <summary>
        /// Tests overlap of two world-space rects. Each size can be scaled by its factor while
        /// keeping the same anchor corner, so a factor below 1 shrinks the rect toward that corner.
        /// </summary>
        private static bool RectOverlaps(RectTransform rectTrans1, RectTransform rectTrans2, float rectTrans1Scale = 1f, float rectTrans2Scale = 1f)
        {
            Rect worldRect1 = GetWorldRect(rectTrans1, rectTrans1.lossyScale * rectTrans1Scale);
            Rect worldRect2 = GetWorldRect(rectTrans2, rectTrans2.lossyScale * rectTrans2Scale);
            return worldRect1.Overlaps(worldRect2);
        }

        /// <summary>
        /// Builds an axis-aligned world rect from the first world corner and the local rect size
        /// times the given scale, so rotation is not taken into account. Worked case: a 200×300
        /// rect with lossyScale 0.01 and factor 0.25 becomes 0.5×0.75 world units.
        /// </summary>
        private static Rect GetWorldRect(RectTransform rt, Vector2 scale)
        {
            // Convert the rectangle to world corners and grab the top left
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            // GetWorldCorners fills corners in the order bottom-left, top-left, top-right,
            // bottom-right, so index 0 is the bottom-left corner.
            Vector3 topLeft = corners[0];

            Vector2 scaledSize = new Vector2(scale.x * rt.rect.size.x, scale.y * rt.rect.size.y);

            return new Rect(topLeft, scaledSize);
        }          

        /// <summary>
        /// Searches unit slots only, hidden ones included, and returns the first whose Id equals
        /// cardId, or null when none matches.
        /// </summary>
        public GameObject GetCardPosition(int cardId) 
        {
            for (int i = 0; i < _unitSlots.Length; i++)
            {
                if (_unitSlots [i].Id == cardId)
                {
                    return _unitSlots [i].gameObject;
                }
            }

            return null;
        }

        public void ShowHeroLevelButtonTip()
        {
            // Shows the localized tip, or the key itself when no translation exists.
            WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("TapOnProgressBar") ?? "TapOnProgressBar");
        }

        /// <summary>
        /// Normalized pointer state: the current phase and the screen position used for drag
        /// measurement.
        /// </summary>
        private struct SharedInputData
        {
            public SharedInputPhase inputPhase;
            public Vector3 inputPos;
        };

        /// <summary>
        /// Began covers any held touch. Ended lasts one frame after release, and None means no
        /// single touch is active.
        /// </summary>
        private enum SharedInputPhase
        {
            None,
            Began,
            Ended
        };
    }
}
