/*
 * Drives one card object in battle: it fills the card's art, frame, stat icons and a rich-text
 * description from unit or spell data, and animates the card on screen. Setup chooses the unit or
 * spell visuals and then calls SetDescription, while SetCardLevel rebuilds the stats for a given
 * level before calling it again. Init caches the card's sprite renderers, UI images and texts into
 * three lists, which Darken, Brighten and the fade-out all recolor. Update runs either the drop-in
 * easing started by OnStartEasing or the fade started by FadeOut, never both in one frame.
 * MoveCardObservable is a separate per-frame move driven by UniRx. A click opens the card info
 * panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using Lean.Localization;
using Cards.Model;

namespace Cards.Visualization
{
    public class CardVisualizationController : MonoBehaviour, IPointerClickHandler
    {       
        /// <summary>
        /// Key for the balance lookups in SetCardLevel and the id sent to the info panel on click;
        /// the same id is searched first among units and then among spells.
        /// </summary>
        public int internalObjectId;
        /// <summary>
        /// Sent to the info panel on click; SetCardLevel overwrites it.
        /// </summary>
        public int internalObjectLevel = 1;

        /// <summary>
        /// Only cardType is read here, and only to pass it to the info panel.
        /// </summary>
        public CardVisualizationData cardVisualizationData = new CardVisualizationData();

        [SerializeField]
        private Transform _baseCanvas;

        [SerializeField]
        private SpriteRenderer _border;

        [SerializeField]
        private SpriteRenderer _image;

        [SerializeField]
        private Image _hpImage;

        [SerializeField]
        private TextMeshProUGUI _hpText;

        [SerializeField]
        private Image _attackImage;

        [SerializeField]
        private TextMeshProUGUI _attackText;

        [SerializeField]
        private Image _spellImage;

        [SerializeField]
        private TextMeshProUGUI _descriptionText;

        [SerializeField]
        private Transform _descriptionHandler;

        /// <summary>
        /// Serialized but hidden, so caches that OnValidate builds in the editor carry into play
        /// mode; Init clears and refills all three lists together.
        /// </summary>
        [SerializeField, HideInInspector]
        private List<SpriteRenderer> _sprites = new List<SpriteRenderer>();

        [SerializeField, HideInInspector]
        private List<Image> _images = new List<Image>();

        [SerializeField, HideInInspector]
        private List<TextMeshProUGUI> _texts = new List<TextMeshProUGUI>();

        /// <summary>
        /// Y positions for the description holder, indexed by the text's rendered height divided by
        /// 10 and clamped to the last entry, so taller text picks a later value.
        /// </summary>
        private readonly float[] _descriptionOffsets = new float[] { -1.6f, -1.35f, -1.15f, -0.95f, -0.75f };

        /// <summary>
        /// Start and end points of MoveCardObservable in world XY; the lambda reads them every
        /// frame, so a later call retargets them.
        /// </summary>
        private Vector2 _moveSource = Vector2.zero;
        private Vector2 _moveTarget = Vector2.zero;

        /// <summary>
        /// Stores Time.realtimeSinceStartup, so the move ignores Time.timeScale.
        /// </summary>
        private float _startMoveTime = 0f;
        private float _moveTime;

        private bool _easing = false;
        /// <summary>
        /// Seconds elapsed in the drop-in ease; it can start negative, which holds the card still
        /// until it reaches zero.
        /// </summary>
        private float _easingX = 0f;
        private float _easingDuration;
        private Vector3 _positionOffset;
        private Vector3 _positionToStop;

        private bool _fadingOut = false;
        private float _fadeDuration = 0.5f;
        /// <summary>
        /// Fade time left, counting down from _fadeDuration; alpha is this divided by
        /// _fadeDuration.
        /// </summary>
        private float _fadeDt = 0f;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks are ignored during the tutorial and while a card is being dragged.
            if (TutorialLogic.IsTutorial || BattleInput.Instance.IsDragging)
                return;

            // If the call on GameController throws any exception, the same request goes to
            // FakeGameController instead.
            try
            {
                GameController.Instance.BattleCardInfo.ShowInstantly(cardVisualizationData.cardType, internalObjectId, internalObjectLevel);
            }
            catch (Exception)
            {
                FakeGameController.Instance.BattleCardInfo.ShowInstantly(cardVisualizationData.cardType, internalObjectId, internalObjectLevel);
            }
        }

        private void OnValidate()
        {
            // A plain name passed to Transform.Find matches only direct children of the canvas; a
            // missing child leaves the old reference in place.
            Transform t = _baseCanvas.Find("HpImage");
            if (t != null)
            {
                _hpImage = t.GetComponent<Image>();
                _hpText = t.GetComponentInChildren<TextMeshProUGUI>();
            }

            t = _baseCanvas.Find("AttackImage");

            if (t != null)
            {
                _attackImage = t.GetComponent<Image>();
                _attackText = t.GetComponentInChildren<TextMeshProUGUI>();
            }

            t = _baseCanvas.Find("SpellImage");
            if (t != null)
            {
                _spellImage = t.GetComponent<Image>();
            }

            t = _baseCanvas.Find("DescriptionText");
            if (t != null)
            {
                _descriptionText = t.GetComponent<TextMeshProUGUI>();
            }

            // Re-running Init on every validation keeps the cached lists in step with edits to the
            // hierarchy.
            Init();
        }

        private void Start()
        {
            // Init runs only if some list is empty, so caches serialized from the editor are
            // normally reused as they are.
            if (_sprites.Count == 0 || _images.Count == 0 || _texts.Count == 0)
                Init();
        }

        private void Update()
        {
            if (_easing)
            {
                // Once elapsed time reaches the duration, the card snaps to its exact stop
                // position and easing ends.
                if (_easingX >= _easingDuration)
                {
                    transform.localPosition = _positionToStop;
                    _easing = false;
                }
                else if (_easingX >= 0f)
                {
                    // At progress p = _easingX / _easingDuration, the card sits away from the stop
                    // point by the offset times (1 - EaseOutBack(p)).
                    transform.localPosition = _positionToStop - _positionOffset * (1 - EasingFunction.EaseOutBack(_easingX / _easingDuration));
                }

                // Time is advanced after the position is applied, so the first frame uses the
                // starting value.
                _easingX += Time.deltaTime;
            }
            else if (_fadingOut)
            {
                if (_fadeDt > 0)
                {
                    // Alpha is taken after the decrement: with the default 0.5 s duration, after
                    // 0.1 s in total the alpha is 0.4 / 0.5 = 0.8.
                    _fadeDt -= Time.deltaTime;

                    var alpha = _fadeDt / _fadeDuration;

                    for (int i = 0; i < _sprites.Count; ++i)
                    {
                        Color tmpColor = _sprites[i].color;
                        tmpColor.a = alpha;

                        _sprites[i].color = tmpColor;
                    }

                    for (int i = 0; i < _images.Count; ++i)
                    {
                        Color tmpColor = _images[i].color;
                        tmpColor.a = alpha;

                        _images[i].color = tmpColor;
                    }

                    for (int i = 0; i < _texts.Count; ++i)
                    {
                        Color tmpColor = _texts[i].color;
                        tmpColor.a = alpha;

                        _texts[i].color = tmpColor;
                    }
                }
                else
                {
                    // When the countdown runs out, the visualizer is asked to rearrange its cards
                    // and then this card object is destroyed.
                    CardsVisualizer.Instance.MoveCards();

                    Destroy(gameObject);
                }
            }
        }

        private void Init()
        {
            // Clearing first keeps repeated calls from adding duplicates.
            _sprites.Clear();
            _images.Clear();
            _texts.Clear();

            // Sprite renderers are taken only from the root and its direct children, not from
            // deeper descendants.
            SpriteRenderer spriteRenderer = transform.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                _sprites.Add(spriteRenderer);
            }

            for (int i = 0; i < transform.childCount; ++i)
            {
                Transform child = transform.GetChild(i);

                spriteRenderer = child.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    _sprites.Add(spriteRenderer);
                }
            }

            // GetComponentsInChildren without arguments skips inactive objects, so icons hidden at
            // the time Init runs are left out of the recolor lists.
            _images.AddRange(_baseCanvas.GetComponentsInChildren<Image>());

            _texts.AddRange(_baseCanvas.GetComponentsInChildren<TextMeshProUGUI>());
        }

        public void Setup(bool isUnit, UnitInfo unit, SpellInfo spell)
        {
            // The object gets the raw unit or spell name, not a localized one.
            transform.name = isUnit ? unit.unitName : spell.spellName;

            // The attack icon shows for units other than buildings and never for spells; the hp
            // icon shows only for units and the spell icon only for spells.
            _attackImage.gameObject.SetActive(isUnit ? unit.combatType != UnitCombatType.Building : isUnit);
            _hpImage.gameObject.SetActive(isUnit);
            _spellImage.gameObject.SetActive(!isUnit);

            if (isUnit)
            {
                _attackImage.sprite = SpritesConfig.Instance.GetUnitType(unit.combatType);
                _border.sprite = SpritesConfig.Instance.GetUnitFrame(unit.rarity);
            }
            else
            {
                _border.sprite = SpritesConfig.Instance.GetSpellFrame(spell.rarity);
            }

            // Spell art is shown only inside the sprite mask, while unit art ignores the mask.
            _image.maskInteraction = (isUnit ? SpriteMaskInteraction.None : SpriteMaskInteraction.VisibleInsideMask);
            _image.sprite = SpritesConfig.Instance.GetCard(isUnit ? unit.unitName : spell.spellName);

            SetDescription(isUnit, unit, spell);
        }

        public void SetCardLevel(int level)
        {
            internalObjectLevel = level;

            // If both lookups succeed, the unit branch wins because it is tested first.
            UnitInfo unit = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, internalObjectId);
            SpellInfo spell = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, internalObjectId);

            var isUnit = unit != null;

            if (unit != null)
            {
                // The level and the per-id balance entry are applied to the object returned by
                // DeepCopyFromBasicBalance; the entry is loaded only when the id has one.
                unit = UnitInfo.DeepCopyFromBasicBalance(unit);
                unit.level = level;

                if (BalanceInfo.unitsBalanceData.Units.ContainsKey(internalObjectId))
                {
                    UnitInfo.LoadBalanceDataForUnit(unit, BalanceInfo.unitsBalanceData.Units[internalObjectId]);
                }
            }
            else if (spell != null)
            {
                spell = SpellInfo.DeepCopyFromBasicBalance(spell);
                spell.level = level;

                if (BalanceInfo.spellBalanceData.Spells.ContainsKey(internalObjectId))
                {
                    SpellInfo.LoadBalanceDataForSpell(spell, BalanceInfo.spellBalanceData.Spells[internalObjectId]);
                }
            }

            SetDescription(isUnit, unit, spell);
        }

        public void MoveCard(Vector2 moveTarget, float time)
        {
            // Fire-and-forget form: the subscription is tied to this component's lifetime by
            // AddTo.
            MoveCardObservable(moveTarget, time)
                .Subscribe()
                .AddTo(this);
        }

        public IObservable<long> MoveCardObservable(Vector2 moveTarget, float time)
        {
            // The start time is set when this method is called, not when the observable is
            // subscribed, so a delay before subscribing cuts into the move.
            _startMoveTime = Time.realtimeSinceStartup;
            _moveTime = time;
            _moveSource = transform.position;
            _moveTarget = moveTarget;

            // Each frame sets X and Y by ExpoEaseInOut over elapsed real time from source to
            // target and keeps Z. Take ends the stream after time seconds, and Last forwards only
            // its final item, at which point the card snaps exactly onto the target.
            var obs = Observable.EveryUpdate()
                .Do(x =>
                {
                    transform.position = new Vector3(
                        EasingFunction.ExpoEaseInOut(Time.realtimeSinceStartup - _startMoveTime, _moveSource.x, _moveTarget.x, _moveTime),
                        EasingFunction.ExpoEaseInOut(Time.realtimeSinceStartup - _startMoveTime, _moveSource.y, _moveTarget.y, _moveTime),
                        transform.position.z
                    );
                })
                .Take(TimeSpan.FromSeconds(time))
                .Last()
                .Do(_ =>
                {
                    transform.position = new Vector3(
                        _moveTarget.x,
                        _moveTarget.y,
                        transform.position.z
                    );
                });

            // Nothing moves until a caller subscribes.
            return obs;
        }

        public void SetAttack(int attack)
        {
            // Negative values are ignored, so the label keeps its previous text.
            if(attack >= 0)
                _attackText.text = attack.ToString();
        }

        /// <summary>
        /// Negative values leave the hp label unchanged.
        /// </summary>
        public void SetHp(int hp)
        {
            if(hp >= 0)
                _hpText.text = hp.ToString();
        }

        /// <summary>
        /// Sets RGB to 0.5 with alpha 1 on every cached part. overrideColorTags makes TextMeshPro
        /// ignore the text's own color tags, so the whole description turns gray.
        /// </summary>
        public void Darken()
        {
            if (_sprites.Count == 0 || _images.Count == 0 || _texts.Count == 0)
                Init();

            for (int i = 0; i < _sprites.Count; ++i)
            {
                _sprites[i].color = new Color(0.5f, 0.5f, 0.5f);
            }

            for (int i = 0; i < _images.Count; ++i)
            {
                _images[i].color = new Color(0.5f, 0.5f, 0.5f);
            }

            for (int i = 0; i < _texts.Count; ++i)
            {
                _texts[i].color = new Color(0.5f, 0.5f, 0.5f);
                _texts[i].overrideColorTags = true;
            }
        }

        /// <summary>
        /// Resets every cached part to opaque white and turns the text's own color tags back on;
        /// this also clears any alpha left from a fade.
        /// </summary>
        public void Brighten()
        {
            if (_sprites.Count == 0 || _images.Count == 0 || _texts.Count == 0)
                Init();

            for (int i = 0; i < _sprites.Count; ++i)
            {
                _sprites[i].color = new Color(1, 1, 1);
            }

            for (int i = 0; i < _images.Count; ++i)
            {
                _images[i].color = new Color(1, 1, 1);
            }

            for (int i = 0; i < _texts.Count; ++i)
            {
                _texts[i].color = new Color(1, 1, 1);
                _texts[i].overrideColorTags = false;
            }
        }

        public void OnStartEasing(Vector3 positionOffset, float easingXOffset, float duration)
        {
            // The current local position becomes the end point, and the card jumps back by the
            // offset. A start of -easingXOffset * duration adds a delay: with offset 0.5 and
            // duration 0.4, _easingX starts at -0.2, so the card waits 0.2 s and then eases for
            // 0.4 s.
            _positionToStop = transform.localPosition;
            _positionOffset = positionOffset;
            transform.localPosition -= _positionOffset;
            _easingX = -easingXOffset * duration;
            _easingDuration = duration;

            _easing = true;
        }

        public void FadeOut()
        {
            // Only the sprite list is checked here, unlike in Darken and Brighten.
            if (_sprites.Count == 0)
                Init();

            // Every call restarts the fade from full opacity.
            _fadeDt = _fadeDuration;
            _fadingOut = true;
        }

        public void SetDescription(bool unitCard, UnitInfo unitInfo, SpellInfo spellInfo)
        {

            string description = string.Empty;


            if (unitCard)
            {
                for (int i = 0; i < unitInfo.abilities.Count; ++i)
                {
                    // Only consecutive entries with the same abilityId are skipped; repeats that
                    // are not adjacent are still listed.
                    if (i > 0 && unitInfo.abilities[i].abilityId == unitInfo.abilities[i - 1].abilityId)
                        continue;

                    // The key is the ability name plus "_short"; if there is no translation, the
                    // ability adds no line.
                    var text = LeanLocalization.GetTranslationText(unitInfo.abilities[i].abilityName + "_short");
                    if (text != null)
                    {
                        // A non-trigger ability needs a nonzero numericValue and a trigger needs a
                        // nonzero effect value; zero-valued abilities add no line.
                        if (unitInfo.abilities[i].abilityType != UnitAbilityType.Trigger && unitInfo.abilities[i].numericValue != 0 ||
                            unitInfo.abilities[i].abilityType == UnitAbilityType.Trigger && unitInfo.abilities[i].effect.effectNumericValue != 0)
                        {
                            // A leading underscore marks an order template that
                            // GetDescriptionByOrder builds from parts; any other text is treated
                            // as a format string.
                            if (text.StartsWith("_"))
                            {
                                description += GetDescriptionByOrder(text, unitInfo.abilities[i]);
                            }
                            else
                            {
                                description += GetCustomDescription(text, unitInfo.abilities[i]);
                            }

                            // Whether a newline follows depends only on the ability's index, not
                            // on whether a later ability is actually printed.
                            if (unitInfo.abilities.Count > 1 && i < unitInfo.abilities.Count - 1)
                            {
                                description += "\n";
                            }
                        }
                    }
                }
            }
            else
            {
                var text = LeanLocalization.GetTranslationText(spellInfo.spellName + "_DescShort");
                // This translation value asks for the description to be built effect by effect
                // from separate keys.
                if (text == "_effects")
                {
                    foreach (var effect in spellInfo.effects)
                    {
                        // Effects with a zero value are skipped, except RemoveAbilities and Kill,
                        // which carry no number.
                        if (effect.effectType != AbilityEffectType.RemoveAbilities &&
                           effect.effectType != AbilityEffectType.Kill &&
                           effect.effectNumericValue == 0)
                        {
                            continue;
                        }

                        // In the translation for spellName_effectName_DescShort, {0} is the value
                        // or the summoned unit and {1} is the duration.
                        var effectDescription = LeanLocalization.GetTranslationText(spellInfo.spellName + "_" + effect.effectName + "_DescShort");
                        string[] args = new string[2];

                        if (effect.effectType == AbilityEffectType.SummonCreature || effect.effectType == AbilityEffectType.Transmute)
                        {
                            var summonedUnitInfo = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue);

                            // For summon and transmute, effectIdValue is a unit id, and the green
                            // attack/hp shown is the unit's base stats from basic balance.
                            args[0] = LeanLocalization.GetTranslationText(summonedUnitInfo.unitName) + " <#20ff00>" + summonedUnitInfo.baseAttack + "/" + summonedUnitInfo.baseHp + "</color> ";
                        }
                        else
                        {
                            args[0] = effect.effectNumericValue.ToString();
                        }

                        args[1] = effect.effectDuration.ToString();

                        // Effect texts are joined with no separator.
                        description += string.Format(effectDescription, args[0], args[1]);
                    }
                }
                else
                {
                    // Otherwise one format string holds two slots per effect, in order: effect k
                    // fills {2k} and {2k+1}, so with two effects the first uses {0} and {1} and
                    // the second uses {2} and {3}.
                    description = LeanLocalization.GetTranslationText(spellInfo.spellName + "_DescShort") ?? string.Empty;
                    List<string> arg = new List<string>();
                    for (int i = 0; i < spellInfo.effects.Count; ++i)
                    {
                        if (spellInfo.effects[i].effectType == AbilityEffectType.SummonCreature || spellInfo.effects[i].effectType == AbilityEffectType.Transmute)
                        {
                            var summonedUnitInfo = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, spellInfo.effects[i].effectIdValue);

                            arg.Add(LeanLocalization.GetTranslationText(summonedUnitInfo.unitName) + " <#20ff00>" + summonedUnitInfo.baseAttack + "/" + summonedUnitInfo.baseHp + "</color> ");
                        }
                        else
                        {
                            arg.Add(spellInfo.effects[i].effectNumericValue.ToString());
                        }

                        arg.Add(spellInfo.effects[i].effectDuration.ToString());
                    }

                    description = string.Format(description, arg.ToArray());
                }
            }

            _descriptionText.text = description;

            // Forcing the mesh update makes renderedHeight reflect the new text in this same
            // frame.
            _descriptionText.ForceMeshUpdate();

            // Height is divided by 10, truncated and clamped to 0..4: a height of 27 gives index 2
            // (y -1.15), and 80 gives 8, clamped to 4 (y -0.75).
            var handlerIndex = Mathf.Min((int)(Mathf.Max(0, _descriptionText.renderedHeight) / 10), _descriptionOffsets.Length - 1);

            _descriptionHandler.localPosition = new Vector3(0f, _descriptionOffsets[handlerIndex], -0.1f);
        }

        private string GetCustomDescription(string description, UnitAbility ability)
        {
            // Non-trigger abilities fill {0} with numericValue. Trigger abilities fill {0} with
            // the effect value and {1} with its duration, plus {2} as the localized unit name for
            // summon and transmute, or the buffed ability's name for AddAbility.
            if (ability.abilityType != UnitAbilityType.Trigger)
            {
                description = string.Format(description, ability.numericValue);
            }
            else if (ability.effect.effectType == AbilityEffectType.SummonCreature || ability.effect.effectType == AbilityEffectType.Transmute)
            {
                description = string.Format(description, ability.effect.effectNumericValue, ability.effect.effectDuration, LeanLocalization.GetTranslationText(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, ability.effect.effectIdValue).unitName));
            }
            else if (ability.effect.effectType == AbilityEffectType.AddAbility)
            {
                description = string.Format(description, ability.effect.effectNumericValue, ability.effect.effectDuration, LeanLocalization.GetTranslationText(BasicBalanceData.GetUnitAbilityById(BalanceInfo.basicBalanceData, ability.effect.effectIdValue).abilityName));
            }
            else
            {
                description = string.Format(description, ability.effect.effectNumericValue, ability.effect.effectDuration);
            }

            return description;
        }

        private string GetDescriptionByOrder(string descriptionOrder, UnitAbility ability)
        {
            string description = string.Empty;

            // The template's leading underscore yields an empty first piece, so the loop starts at
            // 1. Only the piece at index 1 is capitalized, and unknown pieces are copied literally
            // with no spacing added; for example "_trigger_effect_target" becomes trigger, effect,
            // then target text.
            string[] orders = descriptionOrder.Split('_');

            for (int i = 1; i < orders.Length; ++i)
            {
                if (orders[i] == "trigger")
                {
                    description += GetTriggerDescription(ability, i == 1);
                }
                else if (orders[i] == "triggerTarget")
                {
                    description += GetTriggerTargetDescription(ability, i == 1);
                }
                else if (orders[i] == "effect")
                {
                    description += GetEffectDescription(ability);
                }
                else if (orders[i] == "target")
                {
                    description += GetTargetDescription(ability, i == 1);
                }
                else
                {
                    description += orders[i];
                }
            }

            return description;
        }

        private string GetTriggerDescription(UnitAbility ability, bool startsWithCapital)
        {
            // A missing translation becomes empty, and capitalization is skipped for empty text so
            // Substring cannot fail.
            var triggerDescription = LeanLocalization.GetTranslationText(ability.triggering.triggerType + "_short") ?? string.Empty;
            if (triggerDescription != string.Empty && startsWithCapital)
            {
                triggerDescription = triggerDescription.Substring(0, 1).ToUpper() + triggerDescription.Substring(1);
            }

            // For AbilityActivated, the trigger text is a format string whose {0} is the localized
            // effect tag, or the raw tag if there is no translation.
            if (ability.triggering.triggerType == TriggerType.AbilityActivated)
            {
                triggerDescription = string.Format(triggerDescription, LeanLocalization.GetTranslationText(ability.triggering.activatedEffectTag) ?? ability.triggering.activatedEffectTag);
            }

            return "<#ffff00>" + triggerDescription + "</color> ";
        }

        private string GetTriggerTargetDescription(UnitAbility ability, bool startsWithCapital)
        {
            // Trigger targets use the "TRGTG_short" key suffix rather than "_short".
            var targetDescription = LeanLocalization.GetTranslationText(ability.triggering.target.targetType + "TRGTG_short") ?? string.Empty;
            if (targetDescription != string.Empty && startsWithCapital)
            {
                targetDescription = targetDescription.Substring(0, 1).ToUpper() + targetDescription.Substring(1);
            }

            return targetDescription + " ";
        }

        private string GetTargetDescription(UnitAbility ability, bool startsWithCapital)
        {
            string targetDescription;
            // Kill effects use the trigger-target wording for their target; other effects use the
            // plain "_short" key.
            if (ability.effect.effectType == AbilityEffectType.Kill)
            {
                targetDescription = LeanLocalization.GetTranslationText(ability.effect.target.targetType + "TRGTG_short") ?? string.Empty;
            }
            else
            {
                targetDescription = LeanLocalization.GetTranslationText(ability.effect.target.targetType + "_short") ?? string.Empty;
            }

            if (targetDescription != string.Empty && startsWithCapital)
            {
                targetDescription = targetDescription.Substring(0, 1).ToUpper() + targetDescription.Substring(1);
            }

            return targetDescription + " ";
        }

        private string GetEffectDescription(UnitAbility ability)
        {
            string description = string.Empty;
            // Trigger and PermanentBonus abilities are described by their effect. Other types show
            // their own localized name in yellow, followed by numericValue in green for Block or
            // in red for the damage-style types.
            if (ability.abilityType == UnitAbilityType.Trigger || ability.abilityType == UnitAbilityType.PermanentBonus)
            {
                description += GetEffectDescription(ability.effect);
            }
            else
            {
                description += "<#ffff00>" + (LeanLocalization.GetTranslationText(ability.abilityType + "_short") ?? string.Empty);
                if (ability.abilityType == UnitAbilityType.Block)
                {
                    description += " <#20ff00>" + ability.numericValue + "</color>";
                }
                else if (ability.abilityType == UnitAbilityType.PiercingDamage || ability.abilityType == UnitAbilityType.PoisonAttack || ability.abilityType == UnitAbilityType.SplashDamage || ability.abilityType == UnitAbilityType.Thorns)
                {
                    description += " <#ee2000>" + ability.numericValue + "</color>";
                }
            }

            return description;
        }

        private string GetEffectDescription(AbilityEffect effect)
        {
            string description = string.Empty;
            // Each effect type maps to colored rich text; numbers are followed by an icon from the
            // "cardicons" sprite asset at the given index.
            if (effect.effectType == AbilityEffectType.Damage)
            {
                description += "<#ee2000>" + effect.effectNumericValue + "</color><sprite=\"cardicons\" index=2>";
            }
            else if (effect.effectType == AbilityEffectType.Heal)
            {
                description += "<#20ff00>+" + effect.effectNumericValue + "</color><sprite=\"cardicons\" index=0>";
            }
            else if (effect.effectType == AbilityEffectType.AddAbility)
            {
                // effectIdValue names the ability being granted. For Block and the damage-style
                // types, its translation is a format string whose {0} becomes the colored effect
                // value.
                var buffAbility = BasicBalanceData.GetUnitAbilityById(BalanceInfo.basicBalanceData, effect.effectIdValue);
                if (buffAbility.abilityType == UnitAbilityType.Block)
                {
                    description += "<#ffff00>" + (LeanLocalization.GetTranslationText(buffAbility.abilityType + "_short") ?? string.Empty) + "</color>";
                    description = string.Format(description, "<#20ff00>" + effect.effectNumericValue + "</color>");
                }
                else if (buffAbility.abilityType == UnitAbilityType.PiercingDamage || buffAbility.abilityType == UnitAbilityType.PoisonAttack || buffAbility.abilityType == UnitAbilityType.SplashDamage || buffAbility.abilityType == UnitAbilityType.Thorns)
                {
                    description += "<#ffff00>" + (LeanLocalization.GetTranslationText(buffAbility.abilityType + "_short") ?? string.Empty) + "</color>";
                    description = string.Format(description, "<#ee2000>" + effect.effectNumericValue + "</color>");
                }
                else if (buffAbility.abilityType == UnitAbilityType.AttackBonus)
                {
                    // A positive value is green with a plus sign; zero or a negative value is red
                    // and shown as is, for example "-1".
                    description += (effect.effectNumericValue > 0 ? "<#20ff00>+" : "<#ee2000>") + effect.effectNumericValue + "</color><sprite=\"cardicons\" index=1>";
                }
                else if (buffAbility.abilityType == UnitAbilityType.HpBonus)
                {
                    description += "<#20ff00>+" + effect.effectNumericValue + "</color><sprite=\"cardicons\" index=0>";
                }
                else
                {
                    description += "<#ffff00>" + (LeanLocalization.GetTranslationText(buffAbility.abilityType + "_short") ?? string.Empty) + "</color>";
                }
            }
            else if (effect.effectType == AbilityEffectType.RemoveAbilities)
            {
                description += (LeanLocalization.GetTranslationText(AbilityEffectType.RemoveAbilities + "_short") ?? string.Empty);
            }
            else if (effect.effectType == AbilityEffectType.Transmute)
            {
                // For transmute and summon, effectNumericValue is used as the level of the target
                // unit, and level balance is loaded when that unit id has an entry.
                var unit = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue));
                unit.level = effect.effectNumericValue;
                if (BalanceInfo.unitsBalanceData.Units.ContainsKey(effect.effectIdValue))
                {
                    UnitInfo.LoadBalanceDataForUnit(unit, BalanceInfo.unitsBalanceData.Units[effect.effectIdValue]);
                }

                description += (LeanLocalization.GetTranslationText(AbilityEffectType.Transmute + "_short") ?? string.Empty) + " " + LeanLocalization.GetTranslationText("into") + "  <#20ff00>" + LeanLocalization.GetTranslationText(unit.unitName) + "</color>";
            }
            else if (effect.effectType == AbilityEffectType.Kill)
            {
                description += "<#ee2000>" + (LeanLocalization.GetTranslationText(AbilityEffectType.Kill + "_short") ?? string.Empty) + "</color>";
            }
            else if (effect.effectType == AbilityEffectType.SummonCreature)
            {
                var unit = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue));
                unit.level = effect.effectNumericValue;
                if (BalanceInfo.unitsBalanceData.Units.ContainsKey(effect.effectIdValue))
                {
                    UnitInfo.LoadBalanceDataForUnit(unit, BalanceInfo.unitsBalanceData.Units[effect.effectIdValue]);
                }

                // A summon shows the leveled copy's attack/hp and the localized text for the
                // target's positionFilter.
                description += LeanLocalization.GetTranslationText(AbilityEffectType.SummonCreature + "_short") + " " +
                               LeanLocalization.GetTranslationText(unit.unitName) +
                               " <#20ff00>" + unit.baseAttack + "/" + unit.baseHp + "</color> " +
                               (LeanLocalization.GetTranslationText(effect.target.positionFilter + "_short") ?? string.Empty);
            }

            // The trailing space lets the parts from GetDescriptionByOrder join without extra
            // separators.
            return description + " ";
        }
    }
}
