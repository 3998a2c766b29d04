/*
 * Renders one list tile as a unit or spell card with stats and upgrade progress, a chest-reward
 * card that later animates the copies gained, or a gold or gems reward. SetData builds the card's
 * unit or spell info from the balance tables and draws it. InitForChestContent and
 * SetGoldAndCrystals only store pending content and hide card-only parts; InitData then draws
 * whatever was stored, and AnimateStuff tweens the upgrade bar and shows a floating "+N" label.
 * The shared field _cardsCount carries the copies just gained: the bar first shows progress
 * without them, and the animation then adds them and resets the field. OnPointerDown sends presses
 * to a collection panel, enables the animator, or opens the upgrade window.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cards.Model;
using UnityEngine.EventSystems;
using Cards.Visualization;
using UIWidgets;
using UniRx;
using DG.Tweening;
using Lean.Localization;
using Cards.Metagame;

namespace Cards.UI
{
    public class CardViewItem : ListViewItem
    {
        [SerializeField]
        private Image _frameImage;
        [SerializeField]
        private Image _maskImage;
        [SerializeField]
        private Image _mainImage;
        [SerializeField]
        private Image _unitTypeImage;
        [SerializeField]
        private Image _levelImage;
        [SerializeField]
        private Image _cardTypeImage;
        [SerializeField]
        private Image _upgradeSlider;
        [SerializeField]
        private Image _frameBack;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private GameObject _bookImage;
        [SerializeField]
        private GameObject _levelGroup;
        [SerializeField]
        private TMP_Text _attackText;
        [SerializeField]
        private TMP_Text _hpText;
        [SerializeField]
        private TMP_Text _levelText;
        [SerializeField]
        private TMP_Text _countText;
        [SerializeField]
        private CollectionCardsPanel _collectionCardsPanel;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private GameObject _notSuitsForHeroText;
        [SerializeField]
        private GameObject _alreadyInDeckMark;


        /// <summary>
        /// Created from a Resources prefab the first time the upgrade bar animates, then reused;
        /// DisactiveAll stops and hides it.
        /// </summary>
        private TextFader _countTextFader;

        private Card _card;

        private Vector2 _beginDragPosition;

        /// <summary>
        /// Stored by SetGoldAndCrystals and drawn by InitData only when above zero.
        /// </summary>
        private int _gold;
        private int _crystals;

        /// <summary>
        /// Copies gained from a chest, set by InitForChestContent; SetUpgradeBar subtracts it from
        /// the card's total, and AnimateUpgradeBar adds it back visually and then sets it to 0.
        /// </summary>
        private int _cardsCount;

        private CompositeDisposable _compositeDisposable;

        /// <summary>
        /// When false, OnPointerDown ignores every press; the flag can only be written from
        /// outside.
        /// </summary>
        private bool _pointable = true;

        public bool Pointable
        {
            set
            {
                _pointable = value;
            }
        }

        /// <summary>
        /// Returns -1 when no card is held, as after Deactive or for a currency tile.
        /// </summary>
        public int Id
        {
            get { return _card != null ? _card.id : -1; }
        }

        public Card Card
        {
            get
            {
                return _card;
            }
        }

        /// <summary>
        /// Changes the passed card in place by rebuilding its unitInfo or spellInfo, then draws it.
        /// Any type other than Unit takes the spell path.
        /// </summary>
        public void SetData(Card card)
        {
            _card = card;

            Card.SetName(this._card);

            if (_card.cardType == CardType.Unit)
            {
                // The info is rebuilt from the basic balance entry on every call. The card's level
                // is applied next, and per-unit balance is laid over it only when the id has an
                // entry.
                _card.unitInfo = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, _card.id));

                _card.unitInfo.level = _card.level;

                if (BalanceInfo.unitsBalanceData.Units.ContainsKey(_card.id))
                    UnitInfo.LoadBalanceDataForUnit(_card.unitInfo, BalanceInfo.unitsBalanceData.Units[_card.id]);
            }
            else
            {
                _card.spellInfo = SpellInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, _card.id));

                _card.spellInfo.level = _card.level;

                if (BalanceInfo.spellBalanceData.Spells.ContainsKey(_card.id))
                    SpellInfo.LoadBalanceDataForSpell(_card.spellInfo, BalanceInfo.spellBalanceData.Spells[_card.id]);
            }

            if (_icon != null)
                _icon.gameObject.SetActive(false);

            _frameImage.gameObject.SetActive(true);

            // Rarity comes from the info built above, so that info has to exist before the sprites
            // are chosen.
            _frameImage.sprite = _card.cardType == CardType.Unit ? SpritesConfig.Instance.GetUnitFrame(_card.unitInfo.rarity) : SpritesConfig.Instance.GetSpellFrame(_card.spellInfo.rarity);
            _maskImage.sprite = SpritesConfig.Instance.GetMask(_card.cardType);
            _mainImage.sprite = SpritesConfig.Instance.GetCard(_card.name);

            // Clears dimming left from an earlier use; the deck check below may dim the card
            // again.
            SetDarkness(false);

            _levelGroup.SetActive(true);

            // Runs after _cardsCount is set, so a chest card shows its progress before the gain.
            SetUpgradeBar();

            _unitTypeImage.gameObject.SetActive(_card.cardType == CardType.Unit);
            _attackText.gameObject.SetActive(_card.cardType == CardType.Unit);
            _hpText.gameObject.SetActive(_card.cardType == CardType.Unit);
            _bookImage.SetActive(_card.cardType == CardType.Spell);
            _cardTypeImage.gameObject.SetActive(_card.cardType == CardType.Unit);

            // Stat text is filled whenever unitInfo is set, even though the stat objects are only
            // shown for units.
            if (_card.unitInfo != null)
            {
                _unitTypeImage.sprite = SpritesConfig.Instance.GetUnitType(_card.unitInfo.combatType);
                _attackText.text = _card.unitInfo.baseAttack.ToString();
                _hpText.text = _card.unitInfo.baseHp.ToString();
            }

            if (_notSuitsForHeroText != null)
            {
                _notSuitsForHeroText.SetActive(false);
            }

            // On views that have the mark, a card already in the current hero's deck is marked and
            // dimmed.
            if (_alreadyInDeckMark != null)
            {
                Card cardsInDeck = Cards.Model.CardCollection.GetCard(PlayerProfile.Instance.CurrentHero.deck, _card.id);
                if (cardsInDeck != null)
                {
                    _alreadyInDeckMark.SetActive(true);
                    SetDarkness(true);
                }
                else
                {
                    _alreadyInDeckMark.SetActive(false);
                }
            }
        }
        

        /// <summary>
        /// The count is the number of copies needed for the next level. Example: cardCount 7,
        /// _cardsCount 3, count 10 gives 4, a fill of 0.4, the text "4/10" and a white bar. At or
        /// above count the bar turns yellow, the level-up sprite is used, the level text moves from
        /// the level image to its parent, and any PopupBouncer on the image is enabled. Otherwise
        /// the text goes back under the image and the bouncer is disabled.
        /// </summary>
        private void SetUpgradeBar()
        {
            int count = BalanceInfo.upgradeCostsBalanceData.GetCount(_card.level + 1 , _card.rarity, _card.cardType);

            int changedValue = _card.cardCount - _cardsCount;

            _upgradeSlider.fillAmount = (float)changedValue / count;

            _levelImage.sprite = changedValue >= count ? SpritesConfig.Instance.LevelUp : SpritesConfig.Instance.StandardLevel;

            _levelText.text = _card.level.ToString();

            _countText.text = string.Format("{0}/{1}", changedValue, count);

            _upgradeSlider.color = changedValue >= count ? new Color(1, 1, 0) : Color.white;

            if (changedValue >= count)
            {
                _levelText.transform.SetParent(_levelImage.transform.parent);
                var levelImageBouncer = _levelImage.gameObject.GetComponent<PopupBouncer>();
                if (levelImageBouncer != null)
                {
                    levelImageBouncer.enabled = true;
                }
            }
            else
            {
                _levelText.transform.SetParent(_levelImage.transform);
                var levelImageBouncer = _levelImage.gameObject.GetComponent<PopupBouncer>();
                if (levelImageBouncer != null)
                {
                    levelImageBouncer.enabled = false;
                }
            }
        }

        /// <summary>
        /// Does nothing once _cardsCount is 0, so only the first call after InitForChestContent
        /// animates.
        /// </summary>
        private void AnimateUpgradeBar()
        {
            int count = BalanceInfo.upgradeCostsBalanceData.GetCount(_card.level + 1, _card.rarity, _card.cardType);

            int changedValue = _card.cardCount - _cardsCount;

            if (_cardsCount != 0)
            {
                int animationChangedValue = changedValue;
                bool bouncerEnabled = animationChangedValue >= count;

                // Tweens the shown count from the pre-gain value to cardCount over one second.
                // With the numbers above, the text runs from 4/10 to 7/10 and the fill from 0.4 to
                // 0.7. The level-up switch fires at most once, when the count first reaches the
                // requirement during the tween, and bouncerEnabled guards it.
                DOTween.To(() => animationChangedValue, x => animationChangedValue = x, _card.cardCount, 1.0f).OnUpdate(() =>
                {
                    _countText.text = string.Format("{0}/{1}", animationChangedValue, count);
                    if (!bouncerEnabled && animationChangedValue >= count)
                    {
                        bouncerEnabled = true;
                        _levelImage.sprite = SpritesConfig.Instance.LevelUp;
                        _levelText.transform.SetParent(_levelImage.transform.parent);
                        var levelImageBouncer = _levelImage.gameObject.GetComponent<PopupBouncer>();
                        if (levelImageBouncer != null)
                        {
                            levelImageBouncer.enabled = true;
                        }
                    }
                });
                _upgradeSlider.DOFillAmount((float)_card.cardCount / count, 1.0f);

                // A bar that was already full before the gain turns yellow at once; otherwise the
                // color tweens to yellow only if the new total reaches the requirement.
                if (changedValue >= count)
                {
                    _upgradeSlider.color = new Color(1.0f, 1.0f, 0.0f);
                }
                else
                {
                    _upgradeSlider.DOColor(_card.cardCount >= count ? new Color(1.0f, 1.0f, 0.0f) : Color.white, 1.0f);
                }


                if (_countTextFader == null)
                {
                    _countTextFader = ((GameObject)Instantiate(Resources.Load("UI/HpChangeText"))).GetComponent<TextFader>();
                }

                Card existingCard = Cards.Model.CardCollection.GetCard(PlayerProfile.Instance.profileData.cardPool, _card.id);

                // Shows the "NEW" label when the pool has no such card, or when the pool holds
                // exactly the gained copies at level 1. The literal word is used if no translation
                // is found.
                if (existingCard == null || (existingCard.cardCount == _cardsCount && existingCard.level == 1))
                    _countTextFader.Text.text = "<#ffff00>" + (LeanLocalization.GetTranslationText("NEW") ?? "NEW") + "</color>" + " +" + _cardsCount;
                else
                    _countTextFader.Text.text = "+" + _cardsCount;

                // Detaching and reattaching makes the label the last child of this item, so Unity
                // UI draws it above its siblings.
                _countTextFader.transform.SetParent(null);
                _countTextFader.transform.SetParent(transform);

                _countTextFader.BasePosition = new Vector3(0, 150, 0);
                _countTextFader.FadeInYOffset = 20;
                _countTextFader.StayVisibleDuration = 2.0f;
                _countTextFader.DoFade();

                // Prevents a replay and lets a later SetData show the full total.
                _cardsCount = 0;
            }
        }

        /// <summary>
        /// Branch order matters. A collection panel takes the press first. Without one, the first
        /// press enables a disabled animator, and a later press opens the upgrade window outside
        /// the tutorial. During the tutorial the item's GraphicRaycaster is disabled after any
        /// pointable press, so it stops receiving raycasts.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (_pointable)
            {
                if (_collectionCardsPanel != null)
                {
                    _collectionCardsPanel.SetCard(eventData.position, _card, this);
                }

                else if (_animator != null && _animator.enabled == false)
                {
                    _animator.enabled = true;
                }
                else if (!TutorialLogic.IsTutorial && _animator != null && _animator.enabled == true && _card != null)
                {
                    WindowsManager.Instance.ShowWindow<UpgradeCardPanel>(_card, null);
                }

                if (TutorialLogic.IsTutorial)
                {
                    var graphicRaycaster = GetComponent<GraphicRaycaster>();
                    if (graphicRaycaster != null)
                    {
                        graphicRaycaster.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// With the card cleared, Id returns -1 and InitData skips the card path.
        /// </summary>
        public void Deactive()
        {
            _card = null;

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Stores the card and gain count but draws only a generic common-rarity frame; the real
        /// art waits for InitData. A null card leaves just the back frame. Gold and crystals are
        /// cleared so InitData won't switch to a currency tile.
        /// </summary>
        public void InitForChestContent(Card card, int count)
        {
            DisactiveAll();

            _card = null;
            _gold = 0;
            _crystals = 0;

            // Leaves the animator off so the first press enables it instead of opening the upgrade
            // window.
            _animator.enabled = false;

            _frameBack.gameObject.SetActive(true);

            if (card != null)
            {
                _card = card;
                _cardsCount = count;
                _frameBack.sprite = SpritesConfig.Instance.GetFrameBack(card.cardType);
                _frameImage.sprite = card.cardType == CardType.Unit ? SpritesConfig.Instance.GetUnitFrame(CardRarity.Common) : SpritesConfig.Instance.GetSpellFrame(CardRarity.Common);
                _maskImage.sprite = SpritesConfig.Instance.GetMask(card.cardType);
            }
       }

        /// <summary>
        /// Draws the stored content in a fixed order: card, then gold, then gems. If both
        /// currencies were positive, the gems view replaces the gold view.
        /// </summary>
        public void InitData()
        {
            if (_card != null)
                this.SetData(_card);
            if (_gold > 0)
                SetCurrncy(CurrencyType.Gold);
            if (_crystals > 0)
                SetCurrncy(CurrencyType.Gems);
        }

        public void AnimateStuff()
        {
            if (_card != null)
            {
                AnimateUpgradeBar();
            }
        }

        /// <summary>
        /// Any type other than Gold is drawn as Gems. The amount goes into the first TMP_Text found
        /// under the icon.
        /// </summary>
        private void SetCurrncy(CurrencyType currencyType)
        {
            DisactiveAll();

            _icon.gameObject.SetActive(true);
            _frameImage.gameObject.SetActive(false);

            _frameBack.sprite = SpritesConfig.Instance.GetFrameBack(CardType.Unit);
            _mainImage.sprite = SpritesConfig.Instance.GetCurrencyBackground(currencyType == CurrencyType.Gold ? CurrencyType.Gold : CurrencyType.Gems);
            _icon.sprite = SpritesConfig.Instance.GetCurrencyIcon(currencyType == CurrencyType.Gold ? CurrencyType.Gold : CurrencyType.Gems);
            _icon.GetComponentInChildren<TMP_Text>().text = currencyType == CurrencyType.Gold ? _gold.ToString() : _crystals.ToString();
            _maskImage.sprite = SpritesConfig.Instance.GetMask(CardType.Unit);
        }

        /// <summary>
        /// Only stores the amounts and resets card state; nothing currency-specific is drawn until
        /// InitData.
        /// </summary>
        public void SetGoldAndCrystals(int gold, int crystals)
        {
            DisactiveAll();

            _animator.enabled = false;

            _frameBack.gameObject.SetActive(true);

            _frameBack.sprite = SpritesConfig.Instance.GetFrameBack(CardType.Unit);
            _frameImage.sprite = SpritesConfig.Instance.GetUnitFrame(CardRarity.Common);
            _maskImage.sprite = SpritesConfig.Instance.GetMask(CardType.Unit);

            _card = null;
            _cardsCount = 0;
            SetDarkness(false);
            if (_alreadyInDeckMark != null)
                _alreadyInDeckMark.SetActive(false);

            _gold = gold;
            _crystals = crystals;
        }

        /// <summary>
        /// Hides the card-only parts and stops any running count label so a reused tile shows no
        /// stale content.
        /// </summary>
        private void DisactiveAll()
        {
            _bookImage.SetActive(false);
            _cardTypeImage.gameObject.SetActive(false);
            _levelGroup.SetActive(false);
            _unitTypeImage.gameObject.SetActive(false);

            if (_countTextFader != null)
            {
                _countTextFader.IsFading = false;
                _countTextFader.Text.enabled = false;
            }
        }

        /// <summary>
        /// Only an epic or legendary card of another race gets the mark and dimming. The method
        /// never hides the mark or removes dimming for a held card, so a reset relies on SetData.
        /// </summary>
        public void SetNotSuitsForHeroText(Race race)
        {
            if (_card == null)
            {
                _notSuitsForHeroText.SetActive(false);
                return;
            }

            if (_card.cardRace != race)
            {
                if (_card.rarity == CardRarity.Epic || _card.rarity == CardRarity.Legendary)
                {
                    _notSuitsForHeroText.SetActive(true);
                    SetDarkness(true);
                }
            }
        }

        /// <summary>
        /// Only the main art is tinted; the frame and text keep their colors.
        /// </summary>
        public void SetDarkness(bool dark)
        {
            if (dark)
            {
                _mainImage.color = Color.gray;
            }
            else
            {
                _mainImage.color = Color.white;
            }
        }
    }
}
