/*
 * Turns single-finger touches into card plays for one side of a battle, using a state machine that
 * goes from Active to dragging a hand card, then to dragging a temporary unit or spell once the
 * card is pulled up far enough. While a temporary piece is dragged, 2D raycasts under the finger
 * pick the first legal target or, for untargeted spells, check that the finger is over the battle
 * grid. On release a PlayerCommand is published through the command reactive property, or the card
 * is handed back through CardsVisualizer. ActivateInput must run first, and it replaces command,
 * so subscribers must attach after it.
 */
using Cards.Model;
using UniRx;
using UnityEngine;

namespace Cards.Visualization
{
    public class BattleInput:MonoBehaviour
    {
        /// <summary>
        /// Height, in world units, that a dragged card must rise above its starting position before
        /// it turns into a temporary unit or spell; _offset also uses it as the upward shift of the
        /// dragged piece.
        /// </summary>
        private const float CARD_YOFFSET_TO_SHOW_UNIT = 0.5f;
        /// <summary>
        /// Added to the touch point's world y before the card hit test and before positioning
        /// dragged pieces, so the probe sits slightly above the finger.
        /// </summary>
        private const float TEMP_UNIT_OFFSET = 0.45f;
        private Vector3 _offset = new Vector3(0, CARD_YOFFSET_TO_SHOW_UNIT, 0);
        /// <summary>
        /// Capacity of the reused raycast buffer; RaycastNonAlloc reports no more hits than the
        /// array holds.
        /// </summary>
        private const int MAX_RAYCAST_RESULTS = 10;

        /// <summary>
        /// Receives each finished play or skip. ActivateInput and DeactivateInput both replace it
        /// with a new instance, so subscriptions to an earlier instance stop receiving values.
        /// </summary>
        public ReactiveProperty<PlayerCommand> command;

        /// <summary>
        /// Starts Inactive, so Update ignores touches until ActivateInput is called.
        /// </summary>
        private BattleInputState _currentState = BattleInputState.Inactive;
        /// <summary>
        /// Holds the current frame's mapped touch phase and screen position; both are reset once a
        /// touch ends or is canceled.
        /// </summary>
        private SharedInputData _sharedInput;
        /// <summary>
        /// Z distance from the camera to the picked card; it is used as the depth when later touch
        /// positions are converted to world space.
        /// </summary>
        private float _dist;
        private Vector3 _firstCardPos;
        private Transform _toDrag;
        private TargetVisualizationController _target;
        /// <summary>
        /// The side the input acts for. It is passed to every CardsVisualizer and BattleVisualizer
        /// call and compared with target sides.
        /// </summary>
        private bool _player1Input = true;
        /// <summary>
        /// True while an untargeted spell is dragged and the latest raycast hit the battle grid; it
        /// decides whether release plays the spell.
        /// </summary>
        private bool _spellOnGrid = false;
        private CardVisualizationData _cardData;

        /// <summary>
        /// Set in Awake, so the most recently awakened component is the one returned.
        /// </summary>
        private static BattleInput _instance = null;

        public static BattleInput Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Reused each frame by RaycastNonAlloc, so per-frame hit tests don't allocate a new array.
        /// </summary>
        private RaycastHit2D[] raycastHits;

        /// <summary>
        /// True only while a temporary unit or spell follows the finger; dragging the hand card
        /// itself doesn't count.
        /// </summary>
        public bool IsDragging
        {
            get
            {
                return _currentState == BattleInputState.DraggingTempUnit || _currentState == BattleInputState.DraggingTempSpell;
            }
        }

//*************************************#UnityActions****************************#

        private void Awake()
        {
            _instance = this;
            raycastHits = new RaycastHit2D[MAX_RAYCAST_RESULTS];
        }

        private void Update()
        {
            // In a tutorial battle, TutorialLogic.CheckInput can block all input for the frame.
            if(_currentState == BattleInputState.Inactive
                || (BattleConfig.tutroialBattle && TutorialLogic.CheckInput()))
            {
                return;
            }

            // Any touch count other than one cancels a drag in progress and returns the card.
            if (Input.touchCount != 1)
            {
                if (_currentState == BattleInputState.DraggingCard)
                {
                    CardsVisualizer.Instance.UserInputFails(_player1Input);
                }
                else if (_currentState == BattleInputState.DraggingTempUnit)
                {
                    CardsVisualizer.Instance.UserInputFails(_player1Input);
                    // Unit and spell highlights are cleared by different calls: TurnOff on a unit
                    // slot, HideSpellTarget through BattleVisualizer for a spell target.
                    if(_target != null)
                    {
                        _target.TurnOff();
                        _target = null;
                    }
                }
                else if (_currentState == BattleInputState.DraggingTempSpell)
                {
                    CardsVisualizer.Instance.UserInputFails(_player1Input);
                    if (_target != null)
                    {
                        BattleVisualizer.Instance.HideSpellTarget(_player1Input, _target);
                        _target = null;
                    }
                }
                _currentState = BattleInputState.Active;
                return;
            }
            
            var touch = Input.touches[0];

            // Stationary and any other unlisted phase map to None, which matches none of the
            // branches below, so a finger held still changes nothing that frame.
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    {
                        _sharedInput.inputPhase = SharedInputPhase.Began;
                        break;
                    }
                case TouchPhase.Moved:
                    {
                        _sharedInput.inputPhase = SharedInputPhase.Moved;
                        break;
                    }
                case TouchPhase.Ended:
                    {
                        _sharedInput.inputPhase = SharedInputPhase.Ended;
                        break;
                    }
                case TouchPhase.Canceled:
                    {
                        _sharedInput.inputPhase = SharedInputPhase.Canceled;
                        break;
                    }
                default:
                    {
                        _sharedInput.inputPhase = SharedInputPhase.None;
                        break;
                    }
            }

            _sharedInput.inputPos = touch.position;

            if (_sharedInput.inputPhase == SharedInputPhase.Began)
            {
                // The card hit test uses the touch point raised by TEMP_UNIT_OFFSET, not the raw
                // finger position.
                var startingPos = Camera.main.ScreenToWorldPoint(_sharedInput.inputPos);
                startingPos = new Vector3(startingPos.x, startingPos.y + TEMP_UNIT_OFFSET, startingPos.z);

                RaycastHit2D hit = Physics2D.Raycast(new Vector2(startingPos.x, startingPos.y), Vector2.zero);
                // A card is picked only if it is tagged Card and TutorialLogic accepts its id.
                // Otherwise the touch starts nothing and the state stays Active.
                if (hit.collider != null && hit.collider.CompareTag("Card")
				&& TutorialLogic.CheckCardId(hit.collider.gameObject.GetComponent<CardVisualizationController>().internalObjectId))
                {
                    CardsVisualizer.Instance.ChooseCard(hit.collider.gameObject.GetComponent<CardVisualizationController>());
                    _cardData = hit.collider.gameObject.GetComponent<CardVisualizationController>().cardVisualizationData;
                    _currentState = BattleInputState.DraggingCard;
                    _toDrag = hit.transform;
                    // _firstCardPos anchors the rise check on later Moved frames, and _dist keeps
                    // later world conversions at the card's depth.
                    _firstCardPos = _toDrag.position;
                    _dist = hit.transform.position.z - Camera.main.transform.position.z;

                    var pos = new Vector3(_sharedInput.inputPos.x, _sharedInput.inputPos.y, _dist);
                    pos = Camera.main.ScreenToWorldPoint(pos);

                    _currentState = BattleInputState.DraggingCard;
                }
            }
            // Handles every dragging state; Inactive has already returned at the top.
            if(_currentState != BattleInputState.Active && _sharedInput.inputPhase == SharedInputPhase.Moved)
            {
                var pos = new Vector3(_sharedInput.inputPos.x, _sharedInput.inputPos.y, _dist);
                pos = Camera.main.ScreenToWorldPoint(pos);
                pos = new Vector3(pos.x, pos.y + TEMP_UNIT_OFFSET, pos.z);

                if (_currentState == BattleInputState.DraggingCard)
                {
                    // Example: a card starting at y = -3.0 and a finger at world y -2.4 after the
                    // offset give a rise of 0.6, which is more than 0.5, so the card becomes a
                    // temporary piece on this frame.
                    if (pos.y - _firstCardPos.y > CARD_YOFFSET_TO_SHOW_UNIT)
                    {
                        // The temporary piece replaces the card as _toDrag, and the card type
                        // decides whether it is a spell or a unit.
                        if (_cardData.cardType == CardType.Spell)
                        {
                            _toDrag = CardsVisualizer.Instance.GenerateTemporarySpellForUserInput(_player1Input, new Vector2(pos.x, pos.y)).transform;
                            _currentState = BattleInputState.DraggingTempSpell;
                        }
                        else
                        {
                            _toDrag = CardsVisualizer.Instance.GenerateTemporaryUnitForUserInput(_player1Input, new Vector2(pos.x, pos.y)).GetGameObject().transform;
                            _currentState = BattleInputState.DraggingTempUnit;
                        }
                    }                   
                }
                // The branches below form one else-if chain read after any conversion above. A
                // card that hasn't crossed the threshold moves only vertically and keeps its x and
                // z. A card converted this frame goes straight to the temporary-piece branch.
                if(_currentState == BattleInputState.DraggingCard)
                {
                    _toDrag.position = new Vector3(_toDrag.position.x, pos.y, _toDrag.position.z);
                }
                else if (_currentState == BattleInputState.DraggingTempUnit)
                {
                    // The piece is drawn 0.95 world units above the finger (0.45 already in pos
                    // plus 0.5 from _offset), while targets are probed 0.5 above it.
                    _toDrag.position = new Vector3(pos.x, pos.y, _toDrag.position.z) + _offset;
                    var tempPos = Camera.main.ScreenToWorldPoint(_sharedInput.inputPos);
                    int numberOfRaycasts = Physics2D.RaycastNonAlloc(new Vector2(tempPos.x, tempPos.y + _offset.y), Vector2.zero, raycastHits);
                    // Keeps the loop bound within the buffer length.
                    numberOfRaycasts = numberOfRaycasts > MAX_RAYCAST_RESULTS ? MAX_RAYCAST_RESULTS : numberOfRaycasts;
                    bool found = false;
                    var oldTarget = _target;
                    // Hits are checked in buffer order, and the first one that passes every rule
                    // becomes the target.
                    for (int i = 0; i < numberOfRaycasts; i++)
                    {
                        var hit = raycastHits[i];
                        if (hit.collider != null)
                        {
                            if (!found && hit.collider.tag == "Target")
                            {
                                // _target is assigned before the rules run, so a rejected
                                // candidate can remain in it; the !found block below clears that
                                // case.
                                _target = hit.transform.gameObject.GetComponent<TargetVisualizationController>();
                                // A unit slot must be active, on the acting player's side and
                                // empty. Melee units can't go in column 2, and ranged units can't
                                // go in column 0.
                                if(_cardData.cardType == CardType.Unit)
                                {
                                    if(!_target.activeTarget)
                                    {
                                        continue;
                                    }
                                }
                                if(_cardData.cardType == CardType.Unit)
                                {
                                    if (_target.firstPlayerSide != _player1Input)
                                    {
                                        continue;
                                    }
                                    if(_target.occupied)
                                    {
                                        continue;
                                    }
                                    if (_cardData.combatType == UnitCombatType.Melee && _target.position.column == 2)
                                    {
                                        continue;
                                    }
                                    else if (_cardData.combatType == UnitCombatType.Ranged && _target.position.column == 0)
                                    {
                                        continue;
                                    }                                   
                                }     
                                // The tutorial can further restrict which grid positions are
                                // allowed.
                                if(!TutorialLogic.CheckCardPosition(_target.position))
                                {
                                    continue;
                                }
                                _target.ShowActive();
                                found = true;

                                // Only a different previous target is dimmed, so moving within the
                                // same slot keeps it highlighted.
                                if (oldTarget != null && oldTarget != _target)
                                {
                                    oldTarget.ShowInactive();
                                }
                                break;
                            }
                        }
                    }
                    // With no legal target under the finger, any still-active current or previous
                    // target is dimmed and the selection is cleared, so a release now hands the
                    // card back.
                    if(!found)
                    {
                        if(_target!=null)
                        {
                            if(_target.activeTarget)
                            {
                                _target.ShowInactive();
                            }
                            
                            _target = null;
                        }
                        if (oldTarget != null)
                        {
                            if (oldTarget.activeTarget)
                            {
                                oldTarget.ShowInactive();
                            }
                        }
                    }
                    
                    
                }
                else if (_currentState == BattleInputState.DraggingTempSpell)
                {
                    _toDrag.position = new Vector3(pos.x, pos.y, _toDrag.position.z) + _offset;
                    var tempPos = Camera.main.ScreenToWorldPoint(_sharedInput.inputPos);
                    int numberOfRaycasts = Physics2D.RaycastNonAlloc(new Vector2(tempPos.x, tempPos.y + _offset.y), Vector2.zero, raycastHits);
                    numberOfRaycasts = numberOfRaycasts > MAX_RAYCAST_RESULTS ? MAX_RAYCAST_RESULTS : numberOfRaycasts;
                    // Untargeted spells need no target slot; they only require the finger to be
                    // over a collider tagged BattleGrid.
                    if (_cardData.targetingType == SpellTargetingType.None)
                    {
                        // Reset every frame, so the flag reflects only the latest raycast.
                        _spellOnGrid = false;
                        for (int i = 0; i < numberOfRaycasts; i++)
                        {
                            var hit = raycastHits[i];
                            if(hit.collider!=null)
                            {
                                if (hit.collider.tag == "BattleGrid")
                                {
                                    _spellOnGrid = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        bool found = false;
                        var oldTarget = _target;
                        for (int i = 0; i < numberOfRaycasts; i++)
                        {
                            var hit = raycastHits[i];
                            if (hit.collider != null)
                            {
                                if (!found && hit.collider.tag == "SpellTarget")
                                {
                                    _target = hit.transform.gameObject.GetComponent<TargetVisualizationController>();

                                    if (_cardData.cardType == CardType.Spell)
                                    {
                                        if (!_target.activeTarget)
                                        {
                                            continue;
                                        }

                                        var isAllyTarget = _cardData.targetingType == SpellTargetingType.Ally || _cardData.targetingType == SpellTargetingType.AnyPlaceAllySide || _cardData.targetingType == SpellTargetingType.FreePlaceAllySide;
                                        // True when the acting side and ally targeting agree.
                                        // Player 1 with an ally spell, or player 2 with an enemy
                                        // spell, must target the first player's side; the other
                                        // two combinations target the second side.
                                        var targetOnFirstPlayerSide = !(_player1Input ^ isAllyTarget);

                                        // AllyOrEnemy spells skip the side check below.
                                        var isAnywhereTarget = _cardData.targetingType == SpellTargetingType.AllyOrEnemy;

                                        var isFreePlaceTarget = _cardData.targetingType == SpellTargetingType.AnyPlaceAllySide || _cardData.targetingType == SpellTargetingType.AnyPlaceEnemySide;


                                        if (!isAnywhereTarget && ((!_target.firstPlayerSide && targetOnFirstPlayerSide) || (_target.firstPlayerSide && !targetOnFirstPlayerSide)))
                                        {
                                            continue;
                                        }

                                        // This occupancy rule is skipped for the AnyPlace types.
                                        // Ally, Enemy and AllyOrEnemy need an occupied slot, and
                                        // FreePlaceAllySide needs an empty one.
                                        if (!isFreePlaceTarget
                                            && ((!_target.occupied && (_cardData.targetingType == SpellTargetingType.Ally || _cardData.targetingType == SpellTargetingType.Enemy || _cardData.targetingType == SpellTargetingType.AllyOrEnemy))
                                                || (_target.occupied && (_cardData.targetingType == SpellTargetingType.FreePlaceAllySide))))
                                        {
                                            continue;
                                        }
                                    }
                                    else 
                                    {
                                        // Card data that isn't a spell ends the search with found
                                        // still false, so the block below clears the target.
                                        break;
                                    }

                                    // Spell highlights go through BattleVisualizer rather than the
                                    // target's own ShowActive and ShowInactive.
                                    BattleVisualizer.Instance.ShowSpellTarget(_player1Input, _target);

                                    found = true;
                                    if (oldTarget != null && oldTarget != _target)
                                    {
                                        BattleVisualizer.Instance.HideSpellTarget(_player1Input, oldTarget);
                                    }
                                    break;
                                }
                            }
                        }
                        if (!found)
                        {
                            if (_target != null)
                            {
                                if (_target.activeTarget)
                                {
                                    BattleVisualizer.Instance.HideSpellTarget(_player1Input, _target);
                                }
                                _target = null;
                            }
                            if (oldTarget != null)
                            {
                                if (oldTarget.activeTarget)
                                {
                                    BattleVisualizer.Instance.HideSpellTarget(_player1Input, oldTarget);
                                }
                            }
                        }                       
                    }
                }
            }
            if (_currentState == BattleInputState.DraggingCard)
            {
                // Releasing before the card crossed the threshold returns it to the hand.
                if (_sharedInput.inputPhase == SharedInputPhase.Ended || _sharedInput.inputPhase == SharedInputPhase.Canceled)
                {
                    CardsVisualizer.Instance.UserInputFails(_player1Input);
                    _currentState = BattleInputState.Active;
                }
            }
            if (_currentState == BattleInputState.DraggingTempUnit)
            {
                if (_sharedInput.inputPhase == SharedInputPhase.Ended || _sharedInput.inputPhase == SharedInputPhase.Canceled)
                {
                    if (_target != null)
                    {
                        // The command comes from the chosen card and is stamped with the target's
                        // grid position and side before it is published.
                        var newCommand = CardsVisualizer.Instance.GetChosenCardCommand(_player1Input);
                        CardsVisualizer.Instance.UserInputSucceeded(_player1Input);
                        newCommand.target = _target.position;
                        newCommand.targetBelongsToPlayer1 = _target.firstPlayerSide;
                        command.Value = newCommand;
                    }
                    else
                    {
                        CardsVisualizer.Instance.UserInputFails(_player1Input);
                    }
                    // Setting command.Value notifies UniRx subscribers synchronously. If one of
                    // them calls DeactivateInput, the state is already Inactive and is kept
                    // instead of being reset to Active.
                    if (_currentState != BattleInputState.Inactive)
                    {
                        _currentState = BattleInputState.Active;
                    }
                }
            }

            if (_currentState == BattleInputState.DraggingTempSpell)
            {
                if (_sharedInput.inputPhase == SharedInputPhase.Ended || _sharedInput.inputPhase == SharedInputPhase.Canceled)
                {
                    // An untargeted spell plays when released over the grid, a targeted spell
                    // needs a selected target, and anything else hands the card back.
                    if (_cardData.targetingType == SpellTargetingType.None && _spellOnGrid)
                    {
                        var newCommand = CardsVisualizer.Instance.GetChosenCardCommand(_player1Input);
                        CardsVisualizer.Instance.UserInputSucceeded(_player1Input);
                        command.Value = newCommand;
                    }
                    else if(_cardData.targetingType != SpellTargetingType.None && _target != null)
                    {
                        var newCommand = CardsVisualizer.Instance.GetChosenCardCommand(_player1Input);
                        CardsVisualizer.Instance.UserInputSucceeded(_player1Input);
                        newCommand.target = _target.position;
                        newCommand.targetBelongsToPlayer1 = _target.firstPlayerSide;
                        command.Value = newCommand;
                    }
                    else
                    {
                        CardsVisualizer.Instance.UserInputFails(_player1Input);
                    }
                    if (_currentState != BattleInputState.Inactive)
                    {
                        _currentState = BattleInputState.Active;
                    }
                }
            }

            if (_sharedInput.inputPhase == SharedInputPhase.Ended || _sharedInput.inputPhase == SharedInputPhase.Canceled)
            {
                _sharedInput.inputPhase = SharedInputPhase.None;
                _sharedInput.inputPos = Vector3.zero;
            }
        }

        /// <summary>
        /// Hands back any card being dragged, clears drag state and swaps in a fresh command with
        /// no value, so earlier subscribers hear nothing more.
        /// </summary>
        public void DeactivateInput()
        {
            if(_currentState == BattleInputState.DraggingCard || _currentState == BattleInputState.DraggingTempUnit || _currentState == BattleInputState.DraggingTempSpell)
            {
                CardsVisualizer.Instance.UserInputFails(_player1Input);
            }
            _currentState = BattleInputState.Inactive;
            _firstCardPos = Vector3.zero;
            _toDrag = null;
            _spellOnGrid = false;
            if (_target != null)
            {
                _target = null;
            }
            command = new ReactiveProperty<PlayerCommand>();
            command.Value = null;          
        }

        /// <summary>
        /// Must be called before touches are handled. It sets the acting side and creates the
        /// command that this round's plays are published on.
        /// </summary>
        public void ActivateInput(bool player1Input = true)
        {
            _player1Input = player1Input;
            _currentState = BattleInputState.Active;
            command = new ReactiveProperty<PlayerCommand>();
        }

        /// <summary>
        /// Publishes a null command for the acting side; it is ignored while input is Inactive.
        /// </summary>
        public void SkipTurn()
        {
            if (_currentState != BattleInputState.Inactive)
            {
                command.Value = PlayerCommand.NullCommand(_player1Input);
            }
        }

        //**********************#Types_and_Structs************************************

        private enum BattleInputState
        {
            Active,
            DraggingCard,
            DraggingTempUnit,
            DraggingTempSpell,
            Inactive
        }

        enum SharedInputPhase
        {
            None,
            Began,
            Moved,
            Ended,
            Canceled
        }

        /// <summary>
        /// Held by value in the _sharedInput field, so the assignments in Update write directly
        /// into the stored copy.
        /// </summary>
        struct SharedInputData
        {
            public SharedInputPhase inputPhase;
            public Vector3 inputPos;
        }
    }
}
