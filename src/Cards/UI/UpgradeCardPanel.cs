/*
 * Shows a single card with its stats and skills and lets the player raise its level. OnUpdateInfo
 * fills the panel from the Card passed as its first argument: a 3D model under the unit camera for
 * units or a sprite for spells, progress toward the next level, the gold price, skill slots, and
 * whether the level-up button is usable; it also records which upgrade kind the next level brings.
 * UpgradeCard either applies the result at once during the tutorial or asks CardsController and
 * waits for its callback. UpgradeCardResult then charges gold, rebuilds the card in the pool and
 * in every hero deck, plays the animation for the recorded upgrade kind and redraws the panel,
 * while OnHide destroys the model.
 */
using Cards.Metagame;
using Cards.Model;
using Cards.Networking;
using DG.Tweening;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    public class UpgradeCardPanel : UpdatableBaseWindow
    {
        [SerializeField] private Image _unitTypeImage;
        [SerializeField] private Image _typeImage;
        [SerializeField] private Image _fillImage;
        [SerializeField] private Image _spellImage;
        [SerializeField] private Image _upgradeImage;
        [SerializeField] private TMPro.TMP_Text _attackText;
        [SerializeField] private TMPro.TMP_Text _hpText;
        [SerializeField] private TMPro.TMP_Text _levelText;
        [SerializeField] private TMPro.TMP_Text _countText;
        [SerializeField] private TMPro.TMP_Text _nameText;
        [SerializeField] private TMPro.TMP_Text _priceText;
        [SerializeField] private TMPro.TMP_Text _skillsText;
        [SerializeField] private TMPro.TMP_Text _valueUpgradeText;
        [SerializeField] private Image _levelUpCoinImage;
        [SerializeField] private Button _levelUpButton;
        [SerializeField] private GameObject _levelUpGroup;
        [SerializeField] private SkillSlotController[] _skillSlotControllers;
        [SerializeField] private CollectionCardsPanel _collectionCardsPanel;
        [SerializeField] private OpenChestPanel _openChestPanel;
        [SerializeField] private Transform _unitCamera;
        [SerializeField] private Transform _animationHP;
        [SerializeField] private Transform _animationType;
        [SerializeField] private Transform _animationSkillSlot;

        private GameObject _unit;
        private Card _card;
        private CardUpgradeType _cardUpgradeType;

        protected override void OnShow()
        {
            base.OnShow();
            // Moves the panel to the end of its parent's children so it is drawn above sibling UI.
            transform.SetAsLastSibling();
            // The tutorial is told about a Click both here and again in OnHide.
            TutorialLogic.CheckCondition(NodeType.Click);
            // AnimateUpgrade switches these holders on and only this method switches them off, so
            // an animation left from the last upgrade is cleared each time the panel opens.
            _animationHP.gameObject.SetActive(false);
            _animationType.gameObject.SetActive(false);
            _animationSkillSlot.gameObject.SetActive(false);
        }

        protected override void OnHide()
        {
            base.OnHide();
            windowsManager.HideWindow<TutorialHintPanel>();
            // _unit exists only after a unit card was shown; the model is destroyed so the next
            // card can instantiate its own under the camera.
            if (_unit != null)
            {
                Destroy(_unit);
            }
            _unitCamera.gameObject.SetActive(false);
            _spellImage.sprite = null;
            TutorialLogic.CheckCondition(NodeType.Click);
        }

        protected override void OnUpdateInfo(params object[] objs)
        {
            // With no arguments the panel keeps whatever card it showed before; otherwise objs[0]
            // must be a Card or the cast throws.
            if (objs.Length < 1)
            {
                return;
            }           

            _card = (Card)objs[0];
            _nameText.gameObject.SetActive(false);
            // A null translation falls back to the card's raw name.
            _nameText.text = Lean.Localization.LeanLocalization.GetTranslationText(_card.name) ?? _card.name;
            _nameText.gameObject.SetActive(true);

            if(_card.cardType == CardType.Unit)
            {
                _typeImage.gameObject.SetActive(true);
                _typeImage.sprite = SpritesConfig.Instance.GetCardType(CardType.Unit);
            }
            else
            {
                _typeImage.gameObject.SetActive(false);
            }

            if (_card.cardType == CardType.Unit)
            {
                _spellImage.enabled = false;
                _unitCamera.gameObject.SetActive(true);
                // The prefab path repeats the card name, e.g. a card named Archer loads
                // Units/Archer/ArcherPrefab, and the model is parented to the unit camera one unit
                // ahead of it and one unit below.
                _unit = Instantiate(Resources.Load(string.Format("Units/{0}/{0}Prefab", _card.name), typeof(GameObject)), _unitCamera) as GameObject;
                _unit.transform.localPosition = new Vector3(0, -1, 1);
                // The prefab needs at least two children; the second is switched off in this view.
                _unit.transform.GetChild(1).gameObject.SetActive(false);
            }
            else
            {
                _spellImage.enabled = true;
                _spellImage.sprite = SpritesConfig.Instance.GetCard(_card.name);
            }

            _skillsText.text = _card.cardType == CardType.Unit ? (Lean.Localization.LeanLocalization.GetTranslationText("Skills:") ?? "Skills:") : (Lean.Localization.LeanLocalization.GetTranslationText("Effects:") ?? "Effects:");

            // costs is the number of copies needed to reach level + 1, e.g. a level 2 card asks
            // for the level 3 count.
            int costs = BalanceInfo.upgradeCostsBalanceData.GetCount(_card.level + 1, _card.rarity, _card.cardType);
            _countText.text = string.Format("{0}/{1}", _card.cardCount, costs);
            // The float cast keeps a fraction: 15 copies of 20 give 0.75, where integer division
            // would give 0.
            _fillImage.fillAmount = (float)_card.cardCount / costs;
            _levelText.text = string.Format(Lean.Localization.LeanLocalization.GetTranslationText("LVL {0}") ?? "LVL {0}", _card.level);

            _unitTypeImage.gameObject.SetActive(_card.cardType == CardType.Unit);
            _attackText.gameObject.SetActive(_card.cardType == CardType.Unit);
            _hpText.gameObject.SetActive(_card.cardType == CardType.Unit);

            // Whether further levels exist decides if the level-up controls show at all, yet price
            // is still computed because the price text is written below in either case.
            _levelUpGroup.SetActive(BalanceInfo.upgradeCostsBalanceData.HasUpgrdes(_card.cardType,_card.rarity, _card.level));
            int price = BalanceInfo.upgradeCostsBalanceData.GetPrice(_card.level + 1, _card.rarity, _card.cardType);
            if (_levelUpGroup.activeSelf)
            {
                // Upgrade entries are indexed from zero by current level, so a level 3 card reads
                // entry 2; units and spells look up their upgradeType in separate balance tables
                // keyed by card id.
                var upgrade = _card.cardType == CardType.Unit ? BalanceInfo.upgradeBalanceData.GetUpgrade(BalanceInfo.unitsBalanceData.Units[_card.id].upgradeType, _card.level - 1)
                    : BalanceInfo.upgradeBalanceData.GetUpgrade(BalanceInfo.spellBalanceData.Spells[_card.id].upgradeType, _card.level - 1);

                _valueUpgradeText.text = upgrade.value.ToString();
                _upgradeImage.sprite = SpritesConfig.Instance.GetUpgradeIcon((int)upgrade.cardUpgradeType);
                // Remembered for AnimateUpgrade, which runs after the upgrade and must animate the
                // change that was on display when the button was pressed.
                _cardUpgradeType = upgrade.cardUpgradeType;
                // Either shortage disables the button: with 20 copies needed and held but 499 gold
                // against a price of 500, it still greys out and its bounce effect stops.
                if (_card.cardCount < costs || PlayerProfile.Instance.profileData.gold < price)
                {
                    _priceText.color = Color.gray;
                    _levelUpCoinImage.color = Color.grey;
                    _levelUpButton.image.color = Color.gray;
                    _levelUpButton.enabled = false;
                    _levelUpButton.gameObject.GetComponent<ButtonBounce>().enabled = false;                    
                }
                else
                {
                    _priceText.color = Color.white;
                    _levelUpCoinImage.color = Color.white;
                    _levelUpButton.image.color = Color.white;
                    _levelUpButton.enabled = true;
                    _levelUpButton.gameObject.GetComponent<ButtonBounce>().enabled = true;
                }
            }       

            // Show unit card info
            if (_card.unitInfo != null)
            {
                Debug.Log("HP: " + _card.unitInfo.currentHp + " TYPE: " + _card.unitInfo.baseAttack);
                _unitTypeImage.sprite = SpritesConfig.Instance.GetUnitType(_card.unitInfo.combatType);
                _attackText.text = _card.unitInfo.baseAttack.ToString();
                _hpText.text = _card.unitInfo.currentHp.ToString();
            }
            _priceText.text = price.ToString();

            // Disable all skill slots
            System.Array.ForEach(_skillSlotControllers, slot =>
            {
                slot.gameObject.SetActive(false);
            });

            if (_card.cardType == CardType.Unit)
            {
                if (_card.unitInfo != null && _card.unitInfo.abilities != null)
                {
                    _skillsText.gameObject.SetActive(_card.unitInfo.abilities.Count > 0);
                    // Slot i shows ability i, so there must be at least as many slot controllers
                    // as the unit has abilities.
                    for (int i = 0; i < _card.unitInfo.abilities.Count; i++)
                    {
                        _skillSlotControllers[i].SetAbility(_card.unitInfo.abilities[i]);
                    }
                }
                else
                {
                    _skillsText.gameObject.SetActive(false);
                }
            }
            else
            {
                if (_card.spellInfo != null)
                {
                    _skillsText.gameObject.SetActive(_card.spellInfo.effects.Count > 0);
                    // A spell is shown in slot 0 as a whole, whatever its number of effects.
                    _skillSlotControllers[0].SetAbility(_card.spellInfo);
                }
                else
                {
                    _skillsText.gameObject.SetActive(false);
                }
            }
        }

        public void UpgradeCard()
        {
            WindowsManager.Instance.HideWindow<TutorialHintPanel>();

            // In the tutorial no request goes to CardsController; the result is applied locally
            // with the next level.
            if (TutorialLogic.IsTutorial)
            {
                UpgradeCardResult(_card.id, _card.level + 1);
            }
            else
            {
                // UpgradeCardResult runs as the callback with the card id and new level.
                CardsController.Instance.UpgradeCard(_card.id, UpgradeCardResult);
            }
        }

        private void UpgradeCardResult(int cardId, int level)
        {
            // Works on the card as stored in the profile's card pool, not on _card, and fills a
            // missing name from the basic balance entry for its type.
            var card = CardCollection.GetCard(PlayerProfile.Instance.profileData.cardPool, cardId);
            if (card.name == null)
            {
                if (card.cardType == CardType.Unit)
                {
                    card.name = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, cardId).unitName;
                }
                else
                {
                    card.name = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, cardId).spellName;
                }
            }
            // The charge is the price of the new level, the same figure shown as GetPrice(level +
            // 1) before the upgrade.
            PlayerProfile.Instance.AddGold(-BalanceInfo.upgradeCostsBalanceData.GetPrice(level, _card.rarity, _card.cardType));
            // UpdateCardInfo subtracts the copies, sets the level and rebuilds stats; every hero
            // deck holding the same card id gets the same treatment in the loop below.
            UpdateCardInfo(card, level);

            for (int i = 0; i < PlayerProfile.Instance.profileData.heroes.Length; i++)
            {
                var deckCard = CardCollection.GetCard(PlayerProfile.Instance.profileData.heroes[i].deck, cardId);
                if (deckCard != null)
                {
                    UpdateCardInfo(deckCard, level);
                }
            }

            card.level = level;
            // The old model is destroyed before OnUpdateInfo instantiates a fresh one; otherwise
            // two models would share the unit camera.
            Destroy(_unit);
            // AnimateUpgrade must run before OnUpdateInfo, which overwrites _cardUpgradeType with
            // the upgrade of the following level.
            AnimateUpgrade(card);
            OnUpdateInfo(card);
            // Both panel references are optional; when set, the collection view is refreshed and
            // the hero view redrawn once CardsController finishes TryUpgradeHeros.
            if(_collectionCardsPanel != null)
            {
                _collectionCardsPanel.UpdateCards(card);
                CardsController.Instance.TryUpgradeHeros(_ =>
                {
                    _collectionCardsPanel.UpdateHero(true);
                });
            }
            if(_openChestPanel != null)
            {
                _openChestPanel.UpdateCardInfo(card);
            }
        }

        private void AnimateUpgrade(Card card)
        {
            // Stat upgrades pop the new number from double size down to normal over 0.5 s; ability
            // upgrades move the shared skill-slot holder onto slot 0, 1 or 2 and pop it from 1.5
            // times size. Duration1 to Duration3 match no case, so nothing animates for them.
            switch (_cardUpgradeType)
            {
                case CardUpgradeType.Attack:
                    _animationType.gameObject.SetActive(true);
                    _animationType.GetComponent<Image>().sprite = SpritesConfig.Instance.GetUnitType(card.unitInfo.combatType);
                    _animationType.GetComponentInChildren<TMPro.TMP_Text>().text = card.unitInfo.baseAttack.ToString();
                    _animationType.localScale = Vector3.one * 2;
                    _animationType.DOScale(Vector3.one, 0.5f).SetEase(Ease.InExpo);
                    break;
                case CardUpgradeType.Hp:
                    _animationHP.gameObject.SetActive(true);
                    _animationHP.GetComponentInChildren<TMPro.TMP_Text>().text = card.unitInfo.currentHp.ToString();
                    _animationHP.localScale = Vector3.one * 2;
                    _animationHP.DOScale(Vector3.one, 0.5f).SetEase(Ease.InExpo);
                    break;
                case CardUpgradeType.Ability1:
                    _animationSkillSlot.gameObject.SetActive(true);
                    _animationSkillSlot.position = _skillSlotControllers[0].transform.position;
                    // Ability cases read abilities from _card, while the stat cases read the
                    // passed-in card; a spell always shows its whole spellInfo whichever slot it
                    // lands on.
                    if (_card.cardType == CardType.Unit)
                    {
                        _animationSkillSlot.GetComponent<SkillSlotController>().SetAbility(_card.unitInfo.abilities[0]);
                    }
                    else
                    {
                        _animationSkillSlot.GetComponent<SkillSlotController>().SetAbility(_card.spellInfo);
                    }
                    _animationSkillSlot.localScale = Vector3.one * 1.5f;
                    _animationSkillSlot.DOScale(Vector3.one, 0.5f).SetEase(Ease.InExpo);
                    break;
                case CardUpgradeType.Ability2:
                    _animationSkillSlot.gameObject.SetActive(true);
                    _animationSkillSlot.position = _skillSlotControllers[1].transform.position;
                    if (_card.cardType == CardType.Unit)
                    {
                        _animationSkillSlot.GetComponent<SkillSlotController>().SetAbility(_card.unitInfo.abilities[1]);
                    }
                    else
                    {
                        _animationSkillSlot.GetComponent<SkillSlotController>().SetAbility(_card.spellInfo);
                    }                    
                    _animationSkillSlot.localScale = Vector3.one * 1.5f;
                    _animationSkillSlot.DOScale(Vector3.one, 0.5f).SetEase(Ease.InExpo);
                    break;
                case CardUpgradeType.Ability3:
                    _animationSkillSlot.gameObject.SetActive(true);
                    _animationSkillSlot.position = _skillSlotControllers[2].transform.position;
                    if (_card.cardType == CardType.Unit)
                    {
                        _animationSkillSlot.GetComponent<SkillSlotController>().SetAbility(_card.unitInfo.abilities[2]);
                    }
                    else
                    {
                        _animationSkillSlot.GetComponent<SkillSlotController>().SetAbility(_card.spellInfo);
                    }                    
                    _animationSkillSlot.localScale = Vector3.one * 1.5f;
                    _animationSkillSlot.DOScale(Vector3.one, 0.5f).SetEase(Ease.InExpo);
                    break;
            }
        }

        private void UpdateCardInfo(Card card, int level)
        {
            // Copies needed for the new level are spent first: 25 copies with a cost of 20 leave
            // 5.
            card.cardCount -= BalanceInfo.upgradeCostsBalanceData.GetCount(level, card.rarity, card.cardType);
            card.level = level;
            if(card.cardType == CardType.Unit)
            {
                // Unit stats are rebuilt from the basic balance entry, given the new level, and
                // overlaid with per-unit balance data only when the units table has this id;
                // spells follow the same path below.
                card.unitInfo = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, card.id));
                card.unitInfo.level = level;
                if (BalanceInfo.unitsBalanceData.Units.ContainsKey(card.id))
                {
                    UnitInfo.LoadBalanceDataForUnit(card.unitInfo, BalanceInfo.unitsBalanceData.Units[card.id]);
                }
            }
            else
            {
                card.spellInfo = SpellInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, card.id));
                card.spellInfo.level = level;
                if (BalanceInfo.spellBalanceData.Spells.ContainsKey(card.id))
                {
                    SpellInfo.LoadBalanceDataForSpell(card.spellInfo, BalanceInfo.spellBalanceData.Spells[card.id]);
                }
            }
        }
    }
}
