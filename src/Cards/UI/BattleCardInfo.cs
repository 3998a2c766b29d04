/*
 * Shows one card's details in a window. A unit card gets a UnitInfo built from basic balance, with
 * live balance laid over it when the id has an entry, and its prefab is spawned in front of a
 * preview camera that draws into a render texture. A spell card gets a sprite and an effects slot
 * instead. ShowInstantly chooses the path by card type, while ShowInstantlyHeroInfo takes a ready
 * UnitInfo. _tempUnit holds the spawned model from show until OnHide turns the camera off and
 * destroys it.
 */
using Cards.Model;
using Lean.Localization;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    public class BattleCardInfo : BaseWindow
    {
        [SerializeField]
        private Image _selfImage;

        [SerializeField]
        private Sprite _meleeSprite;

        [SerializeField]
        private Sprite _rangedSprite;

        [SerializeField]
        private Sprite _buildingSprite;

        [SerializeField]
        private Image _attackImage;

        [SerializeField]
        private Sprite _heartSprite;

        [SerializeField]
        private Image _hpImage;

        [SerializeField]
        private RawImage _unitImage;

        [SerializeField]
        private Image _spellImage;

        [SerializeField]
        private TextMeshProUGUI _attackText;

        [SerializeField]
        private TextMeshProUGUI _hpText;

        [SerializeField]
        private TextMeshProUGUI _levelText;

        [SerializeField]
        private TextMeshProUGUI _nameText;

        [SerializeField]
        private TextMeshProUGUI _skillsText;

        [SerializeField]
        private SkillSlotController[] _skillSlotControllers;

        [SerializeField]
        private Button _closeButton;

        [SerializeField]
        private BasicBalanceData _basicBalanceData;

        [SerializeField]
        private Transform _tempUnitCamera;

        [SerializeField]
        private RenderTexture _tutorialTexture;

        /// <summary>
        /// Model instance spawned by UpdateInfo(UnitInfo); it stays null after a spell is shown, so
        /// OnHide skips it.
        /// </summary>
        private GameObject _tempUnit;

        public void ShowInstantly(CardType cardType, int id, int cardLevel = 1)
        {
            // The tutorial hint panel is closed first so it does not sit over the card.
            WindowsManager.Instance.HideWindow<TutorialHintPanel>();

            _tempUnitCamera.GetComponent<Camera>().targetTexture = _tutorialTexture;

            gameObject.SetActive(true);
            _selfImage.enabled = true;

            // Any type other than Unit takes the spell path.
            if (cardType == CardType.Unit)
            {
                _tempUnitCamera.gameObject.SetActive(true);

                var unitInfo = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(_basicBalanceData, id));
                // Level is set before the balance overlay and UpdateInfo, so the LVL text shows
                // cardLevel (default 1).
                unitInfo.level = cardLevel;

                // Load balance data if available
                if (BalanceInfo.unitsBalanceData.Units.ContainsKey(id))
                {
                    UnitInfo.LoadBalanceDataForUnit(
                        unitInfo,
                        BalanceInfo.unitsBalanceData.Units[id]);
                }

                UpdateInfo(unitInfo);
            }
            else
            {
                var spellInfo = SpellInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetSpellById(_basicBalanceData, id));
                spellInfo.level = cardLevel;

                //Load balance data if available
                if (BalanceInfo.spellBalanceData.Spells.ContainsKey(id))
                {
                    SpellInfo.LoadBalanceDataForSpell(
                        spellInfo,
                        BalanceInfo.spellBalanceData.Spells[id]);
                }

                UpdateInfo(spellInfo);
            }
        }

        public void ShowInstantlyHeroInfo(UnitInfo heroAsUnit, string heroName)
        {
            WindowsManager.Instance.HideWindow<TutorialHintPanel>();

            _tempUnitCamera.GetComponent<Camera>().targetTexture = _tutorialTexture;

            gameObject.SetActive(true);
            _selfImage.enabled = true;

            _tempUnitCamera.gameObject.SetActive(true);

            UpdateInfo(heroAsUnit);

            // UpdateInfo has already written unitName here, and this replaces it with the hero's
            // own name.
            _nameText.gameObject.SetActive(false);
            _nameText.text = LeanLocalization.GetTranslationText(heroName) ?? heroName;
            _nameText.gameObject.SetActive(true);
        }

        protected override void OnHide()
        {
            base.OnHide();

	        // Closing the card feeds the tutorial's arrow condition.
	        TutorialLogic.CheckCondition(NodeType.Arrows);

			_selfImage.enabled = false;
            _tempUnitCamera.gameObject.SetActive(false);

            // Unity's overloaded null check also treats a destroyed instance as null, so a
            // repeated hide does not destroy it twice.
            if (_tempUnit != null)
            {
                Destroy(_tempUnit);
            }
        }

        private void UpdateInfo(UnitInfo info)
        {
            _nameText.gameObject.SetActive(false);
            _nameText.text = LeanLocalization.GetTranslationText(info.unitName) ?? info.unitName;
            _nameText.gameObject.SetActive(true);
            _levelText.text = string.Format(LeanLocalization.GetTranslationText("LVL {0}") ?? "LVL {0}", info.level);

            // Building picks the building sprite, Melee the melee sprite, and every other combat
            // type the ranged sprite.
            _attackImage.sprite = info.combatType == UnitCombatType.Building
                                      ? _buildingSprite
                                      : info.combatType == UnitCombatType.Melee ? _meleeSprite : _rangedSprite;
            _attackImage.gameObject.SetActive(true);

            _attackText.text = info.baseAttack.ToString();
            // Buildings keep their type icon but have no attack number.
            _attackText.gameObject.SetActive(info.combatType != UnitCombatType.Building);

            _hpImage.sprite = _heartSprite;
            _hpImage.gameObject.SetActive(true);

            _hpText.text = info.baseHp.ToString();
            _hpText.gameObject.SetActive(true);

            // The path repeats the unit name, so unitName Archer loads Units/Archer/ArcherPrefab,
            // parented to the camera's transform.
            _tempUnit =
                Instantiate(Resources.Load(string.Format("Units/{0}/{0}Prefab", info.unitName), typeof(GameObject)), _tempUnitCamera) as
                    GameObject;

            if (_tempUnit != null)
            {
                // In camera space this puts the model one unit below and one unit in front of the
                // camera.
                _tempUnit.transform.localPosition = new Vector3(0.0f, -1.0f, 1.0f);
                // Requires the prefab to contain a Canvas, since otherwise .gameObject throws;
                // removing that canvas leaves only the model in the preview.
                var canvas = _tempUnit.GetComponentInChildren<Canvas>().gameObject;
                Destroy(canvas);
            }

            _unitImage.enabled = true;
            _spellImage.enabled = false;

            // Every slot is hidden first, then slots 0 to Count-1 are filled, so abilities.Count
            // must not exceed the slot array length.
            System.Array.ForEach(_skillSlotControllers, slot => slot.gameObject.SetActive(false));

            _skillsText.text = LeanLocalization.GetTranslationText("Skills:") ?? "Skills:";
            _skillsText.gameObject.SetActive(info.abilities.Count > 0);

            for (int i = 0; i < info.abilities.Count; i++)
            {
                _skillSlotControllers[i].SetAbility(info.abilities[i]);
            }
        }

        private void UpdateInfo(SpellInfo info)
        {
            _nameText.text = LeanLocalization.GetTranslationText(info.spellName) ?? info.spellName;
            
            _levelText.text = string.Format(LeanLocalization.GetTranslationText("LVL {0}") ?? "LVL {0}", info.level);

            _attackImage.gameObject.SetActive(false);

            _attackText.gameObject.SetActive(false);

            _hpImage.gameObject.SetActive(false);

            _hpText.gameObject.SetActive(false);

            // The card art is looked up by the spell's name.
            _spellImage.sprite = SpritesConfig.Instance.GetCard(info.spellName);

            _unitImage.enabled = false;
            _spellImage.enabled = true;

            System.Array.ForEach(_skillSlotControllers, slot => slot.gameObject.SetActive(false));

            _skillsText.text = LeanLocalization.GetTranslationText("Effects:") ?? "Effects:";
            // The label is hidden when there are no effects, yet slot 0 below still receives the
            // spell.
            _skillsText.gameObject.SetActive(info.effects.Count > 0);

            // The whole spell, not a single ability, goes into the first slot only.
            _skillSlotControllers[0].SetAbility(info);
        }
    }
}
