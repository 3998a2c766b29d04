/*
 * Shows a card battle on screen. It builds each player's board of unit, rune and target-marker
 * objects, then replays a battle log as one chain of UniRx observables that animate units, heroes,
 * runes, effects and sounds in order. A single lazily created instance keeps all per-battle state
 * in flat 12-slot arrays, indexed row * 3 + column, for a 4-row by 3-column field on each side.
 * InitializeBattle has to run before anything else, because it creates those arrays, the
 * subscription container and both heroes. ProcessBattleLogging then folds the log events into one
 * observable whose steps run one after another once it is subscribed, and DestroyAll tears the
 * battle down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;
using Sequence = DG.Tweening.Sequence;
using Cards.Model;
using TMPro;

namespace Cards.Visualization
{
    /// <summary>
    /// A plain class rather than a component. The private constructor and Instance give one shared
    /// object, and its fields carry over between calls until InitializeBattle assigns new ones.
    /// </summary>
    public class BattleVisualizer
    {
        /// <summary>
        /// Starts as null and is created on the first read of Instance.
        /// </summary>
        private static BattleVisualizer _instance = null;

        public static BattleVisualizer Instance
        {
            get
            {
                // The first read creates the visualizer, and every later read returns that same
                // object.
                return _instance ?? (_instance = new BattleVisualizer());
            }
        }

        /// <summary>
        /// Private, so the only way to get a visualizer is through Instance.
        /// </summary>
        private BattleVisualizer()
        {
        }

        /// <summary>
        /// Returns the unit controller stored for one side at a field slot, or null if the slot is
        /// empty or the row or column fails the range test. For example, row 2 and column 1 give
        /// slot 2 * 3 + 1 = 7.
        /// </summary>
        private UnitVisualizationController GetUnit(bool player1, FieldPosition position)
        {
            if (position.row > 4 || position.row < 0 || position.column > 3 || position.column < 0)
            {
                return null;
            }
            if (player1)
            {
                // The flat index row * 3 + column is the same one every per-slot array in this
                // class uses.
                return _player1Units[position.row * 3 + position.column];
            }
            return _player2Units[position.row * 3 + position.column];
        }

        /// <summary>
        /// Picks the building, melee or ranged marker array for the side, then reads the slot. Any
        /// other combat type falls through to null. The melee arrays have no entry in column 2 and
        /// the ranged arrays have none in column 0, so a slot within range can still yield null.
        /// </summary>
        private TargetVisualizationController GetTarget(bool player1, UnitCombatType combatType, FieldPosition position)
        {
            if (position.row > 4 || position.row < 0 || position.column > 3 || position.column < 0)
            {
                return null;
            }
            if (player1)
            {
                switch (combatType)
                {
                    case UnitCombatType.Building:
                        return _player1TargetsBuilding[position.row * 3 + position.column];
                    case UnitCombatType.Melee:
                        return _player1TargetsMelee[position.row * 3 + position.column];
                    case UnitCombatType.Ranged:
                        return _player1TargetsRanged[position.row * 3 + position.column];
                }
            }
            else
            {
                switch (combatType)
                {
                    case UnitCombatType.Building:
                        return _player2TargetsBuilding[position.row * 3 + position.column];
                    case UnitCombatType.Melee:
                        return _player2TargetsMelee[position.row * 3 + position.column];
                    case UnitCombatType.Ranged:
                        return _player2TargetsRanged[position.row * 3 + position.column];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the stored hero controller for the side, which is null after DeleteDeadHero and
        /// before SetHero.
        /// </summary>
        private UnitVisualizationController GetHero(bool player1)
        {
            if (player1)
            {
                return _player1Hero;
            }
            return _player2Hero;
        }


        /// <summary>
        /// Spawns the prefab for a unit id and registers it. The name is looked up in balance data,
        /// the prefab is loaded by naming convention and placed under the battle root, and it is
        /// scaled and turned for its row and side. It is then stored in the side's unit array and
        /// all target markers at that slot are marked occupied. An id missing from balance data
        /// throws before anything is created.
        /// </summary>
        void SetUnit(int unitId, bool player1, FieldPosition position)
        {

            if (BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, unitId) == null)
            {
                throw new Exception("Unit not found!");
            }
            var unitName = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, unitId).unitName;
            // Path convention: a unit named Knight loads "Units/Knight/KnightPrefab" from
            // Resources.
            var unitPrefabPath = "Units/" + unitName + "/" + unitName + "Prefab";
            var unitController = (UnityEngine.Object.Instantiate(Resources.Load(unitPrefabPath), 
                BattleVisualizationHelper.GetUnitPosition(player1, position), 
                Quaternion.identity, _battleObjectsBase) as GameObject).GetComponent<UnitVisualizationController>();

            // Until GetStartingPopupObjects is called, each spawned unit is queued for the start
            // popup and its base canvas is hidden, so the popup step can reveal the queued objects
            // later.
            if (!_onStartPopupDone)
            {
                _unitsToStartPopup.Add(unitController);
                unitController.HideBaseCanvas();
            }

            unitController.Player1Unit = player1;
            if (unitController.GetScaledObject() != null)
            {
                // Scale and offset multiply the prefab's current values by a row factor. Row 0
                // gives scale 0.9 and offset 0.6, row 3 gives 1.0 for both. Applying this twice to
                // the same object would compound the factors.
                unitController.GetScaledObject().transform.localScale *= GetUnitScale(position.row);
                unitController.GetScaledObject().transform.localPosition *= GetUnitOffset(position.row);
                // Player 2 units are turned 180 degrees about Y so they face the other way; player
                // 1 units keep the prefab orientation.
                unitController.GetScaledObject().transform.localRotation = 
                    player1 ? Quaternion.identity : Quaternion.Euler(0f, 180f, 0f);
            }
                

            // The range test comes after instantiation, so an out-of-range position leaves a
            // spawned object that is not stored in any array.
            if (position.row > 4 || position.row < 0 || position.column > 3 || position.column < 0)
            {
                return;
            }

            if (player1)
            {
                // The melee and ranged arrays have gaps, hence the null checks. The building and
                // spell arrays hold a marker in every slot, so they are called directly.
                _player1Units[position.row * 3 + position.column] = unitController;
                if (_player1TargetsMelee[position.row * 3 + position.column] != null)
                {
                    _player1TargetsMelee[position.row * 3 + position.column].Occupied(unitId);
                }
                if (_player1TargetsRanged[position.row * 3 + position.column] != null)
                {
                    _player1TargetsRanged[position.row * 3 + position.column].Occupied(unitId);
                }
                _player1TargetsBuilding[position.row * 3 + position.column].Occupied(unitId);
                _player1SpellTargets[position.row * 3 + position.column].Occupied(unitId);
            }
            else
            {
                _player2Units[position.row * 3 + position.column] = unitController;
                if (_player2TargetsMelee[position.row * 3 + position.column] != null)
                {
                    _player2TargetsMelee[position.row * 3 + position.column].Occupied(unitId);
                }
                if (_player2TargetsRanged[position.row * 3 + position.column] != null)
                {
                    _player2TargetsRanged[position.row * 3 + position.column].Occupied(unitId);
                }
                _player2TargetsBuilding[position.row * 3 + position.column].Occupied(unitId);
                _player2SpellTargets[position.row * 3 + position.column].Occupied(unitId);
            }
            // Moves the object back onto the slot's board position after the scaled child was
            // adjusted, then matches its animation speed to the current global setting so late
            // spawns agree with SetAnimationsSpeed.
            unitController.GetGameObject().transform.position = 
                BattleVisualizationHelper.GetUnitPosition(player1, position);
            unitController.SetStartingParameters();
            unitController.SetAnimationsSpeed(_highSpeed);
        }

        /// <summary>
        /// Spawns a rune prefab at a slot and stores it in the side's rune array. Permanent runes
        /// load from "Runes/Pentagramms/&lt;ability&gt;/&lt;ability&gt;Prefab" and single-use runes
        /// from "Runes/SingleUseRunes/...", where &lt;ability&gt; is the enum name of runeAbility.
        /// The numeric value is handed to the rune for display through SetRuneInfo.
        /// </summary>
        void SetRune(bool permanentRune, UnitAbilityType runeAbility, 
            bool player1, FieldPosition position, int runeNumericValue)
        {
            // The permanentRune flag also chooses the third argument to GetUnitPosition below: 1
            // for permanent runes and 0 for single-use ones.
            var runeType = permanentRune ? "Pentagramms" : "SingleUseRunes";
            var runeName = runeAbility.ToString();
            var runePrefabPath = "Runes/" + runeType + "/" + runeName + "/" + runeName + "Prefab";
            var runeController = (UnityEngine.Object.Instantiate(Resources.Load(runePrefabPath),
                BattleVisualizationHelper.GetUnitPosition(player1, position, permanentRune ? 1 : 0),
                Quaternion.identity, _battleObjectsBase) as GameObject).GetComponent<RuneVisualizationController>();

            runeController.firstPlayerSide = player1;
            if (runeController.GetScaledObject() != null)
            {
                // Unlike SetUnit, this scales the rune's root object by the row factor, and does
                // so only when the prefab has a scaled child.
                runeController.gameObject.transform.localScale *= GetUnitScale(position.row);
            }


            // As in SetUnit, a position that fails the range test keeps the instantiated rune but
            // leaves it out of the arrays.
            if (position.row > 4 || position.row < 0 || position.column > 3 || position.column < 0)
            {
                return;
            }

            if (player1)
            {
                _player1Runes[position.row * 3 + position.column] = runeController;
            }
            else
            {
                _player2Runes[position.row * 3 + position.column] = runeController;
            }

            runeController.gameObject.transform.position =
                BattleVisualizationHelper.GetUnitPosition(player1, position, permanentRune ? 1 : 0);
            runeController.SetRuneInfo(runeNumericValue);
        }


        /// <summary>
        /// Creates a side's hero in one of two ways. A non-unit hero loads a prefab from
        /// HeroResourcesPaths by id and throws if the id has no entry. A unit hero loads the unit
        /// prefab by the same naming rule as SetUnit and is flagged with SetUnitAsHero. Both kinds
        /// then join the start popup list, have their animator turned for player 2, are stored in
        /// the hero field and get the current animation speed.
        /// </summary>
        void SetHero(int heroId, bool player1, bool heroIsUnit)
        {
            if (!heroIsUnit && !BattleVisualizationHelper.HeroResourcesPaths.ContainsKey(heroId))
            {
                throw new Exception("Hero not found!");
            }
            UnitVisualizationController heroController = null;
            if (!heroIsUnit)
            {
                heroController = (UnityEngine.Object.Instantiate(Resources.Load(
                        BattleVisualizationHelper.HeroResourcesPaths[heroId]),
                    BattleVisualizationHelper.GetHeroPosition(player1),
                    Quaternion.identity, _battleObjectsBase) as GameObject).GetComponent<UnitVisualizationController>();
            }
            else
            {
                var unitName = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, heroId).unitName;
                var unitPrefabPath = "Units/" + unitName + "/" + unitName + "Prefab";
                heroController = (UnityEngine.Object.Instantiate(Resources.Load(unitPrefabPath),
                    BattleVisualizationHelper.GetHeroPosition(player1),
                    Quaternion.identity, _battleObjectsBase) as GameObject).GetComponent<UnitVisualizationController>();
                // In campaign battles an extra info object is instantiated as a child of a
                // unit-based hero, so it moves and is destroyed with the hero.
                heroController.SetUnitAsHero();
                if (BattleConfig.campaignBattle)
                    GameObject.Instantiate(
                        Resources.Load(BattleVisualizationHelper.OtherResourcesPaths["CampaingOpponentHeroInfo"]),
                        heroController.transform);
            }
            // Heroes created before the start popup is shown are queued and hidden, just like
            // units in SetUnit.
            if (!_onStartPopupDone)
            {
                _unitsToStartPopup.Add(heroController);
                heroController.HideBaseCanvas();
            }
            // Only the first child that carries an Animator is turned for player 2, so the hero's
            // root and its other children keep their orientation.
            if (heroController.GetGameObject().GetComponentInChildren<Animator>() != null)
            {
                heroController.GetGameObject().GetComponentInChildren<Animator>().gameObject.transform.localRotation =
                    player1 ? Quaternion.identity : Quaternion.Euler(0f, 180f, 0f);
            }

            if (player1)
            {
                _player1Hero = heroController;
            }
            else
            {
                _player2Hero = heroController;
            }
            heroController.SetAnimationsSpeed(_highSpeed);
        }

        /// <summary>
        /// Destroys the side's hero object, if any, and clears the field. When the field is already
        /// null, this only sets it to null again.
        /// </summary>
        void DeleteDeadHero(bool player1)
        {
            if (player1)
            {
                if (_player1Hero != null)
                {
                    UnityEngine.Object.Destroy(_player1Hero.GetGameObject());
                }
                _player1Hero = null;

            }
            else
            {
                if (_player2Hero != null)
                {
                    UnityEngine.Object.Destroy(_player2Hero.GetGameObject());
                }
                _player2Hero = null;
            }
        }


        /// <summary>
        /// Removes a dead unit: destroys its object, clears its slot and marks every target marker
        /// at that slot as free again, mirroring what SetUnit marked occupied. It expects a unit to
        /// be stored at the slot.
        /// </summary>
        void DeleteDeadUnit(bool player1, FieldPosition position)
        {
            if (player1)
            {
                UnityEngine.Object.Destroy(_player1Units[position.row * 3 + position.column].GetGameObject());
                _player1Units[position.row * 3 + position.column] = null;
                if (_player1TargetsMelee[position.row * 3 + position.column] != null)
                {
                    _player1TargetsMelee[position.row * 3 + position.column].NotOccupied();
                }
                if (_player1TargetsRanged[position.row * 3 + position.column] != null)
                {
                    _player1TargetsRanged[position.row * 3 + position.column].NotOccupied();
                }
                _player1TargetsBuilding[position.row * 3 + position.column].NotOccupied();
                _player1SpellTargets[position.row * 3 + position.column].NotOccupied();
            }
            else
            {
                UnityEngine.Object.Destroy(_player2Units[position.row * 3 + position.column].GetGameObject());
                _player2Units[position.row * 3 + position.column] = null;
                if (_player2TargetsMelee[position.row * 3 + position.column] != null)
                {
                    _player2TargetsMelee[position.row * 3 + position.column].NotOccupied();
                }
                if (_player2TargetsRanged[position.row * 3 + position.column] != null)
                {
                    _player2TargetsRanged[position.row * 3 + position.column].NotOccupied();
                }
                _player2TargetsBuilding[position.row * 3 + position.column].NotOccupied();
                _player2SpellTargets[position.row * 3 + position.column].NotOccupied();
            }
        }

        /// <summary>
        /// Destroys the rune stored at the slot and clears the array entry. It expects a rune to be
        /// present there.
        /// </summary>
        void DeleteRune(bool player1, FieldPosition position)
        {
            if (player1)
            {
                UnityEngine.Object.Destroy(_player1Runes[position.row * 3 + position.column].gameObject);
                _player1Runes[position.row * 3 + position.column] = null;
            }
            else
            {
                UnityEngine.Object.Destroy(_player2Runes[position.row * 3 + position.column].gameObject);
                _player2Runes[position.row * 3 + position.column] = null;
            }
        }

        /// <summary>
        /// Scale factor 1 - 0.1 * (3 - row) / 3, using SIMPLE_MOVE_TIME as the step. Row 0 gives
        /// 0.9, row 1 about 0.933, row 3 gives 1.0.
        /// </summary>
        float GetRuneScale(int row)
        {
            return 1f - SIMPLE_MOVE_TIME * (3f - row) / 3f;
        }

        /// <summary>
        /// Scale factor 1 - 0.1 * (1 - row / 3), with float division. Row 0 gives 0.9, row 2 about
        /// 0.967, row 3 gives 1.0, so lower rows are drawn smaller.
        /// </summary>
        float GetUnitScale(int row)
        {
            return 1f - SIMPLE_MOVE_TIME * (1f - row / 3f);
        }

        /// <summary>
        /// Offset factor 1 - 0.4 * (1 - row / 3). Row 0 gives 0.6, row 1 about 0.733, row 3 gives
        /// 1.0. SetUnit multiplies the scaled child's local position by this.
        /// </summary>
        float GetUnitOffset(int row)
        {
            return 1f - 0.4f * (1f - row / 3f);
        }

        /// <summary>
        /// Highlights where a unit card of the given combat type could be dropped. It picks the
        /// side's melee, ranged or building marker array and turns on every marker that exists and
        /// is not occupied.
        /// </summary>
        public void ShowAllTargets(UnitCombatType combatType, bool player1Side)
        {
            TargetVisualizationController[] tempTargets = null;
            if (player1Side)
            {
                switch (combatType)
                {
                    case UnitCombatType.Melee:
                        tempTargets = _player1TargetsMelee;
                        break;
                    case UnitCombatType.Ranged:
                        tempTargets = _player1TargetsRanged;
                        break;
                    case UnitCombatType.Building:
                        tempTargets = _player1TargetsBuilding;
                        break;
                }
            }
            else
            {
                switch (combatType)
                {
                    case UnitCombatType.Melee:
                        tempTargets = _player2TargetsMelee;
                        break;
                    case UnitCombatType.Ranged:
                        tempTargets = _player2TargetsRanged;
                        break;
                    case UnitCombatType.Building:
                        tempTargets = _player2TargetsBuilding;
                        break;
                }
            }


            // Walks all 4 rows and 3 columns. The null check skips the gaps in the melee and
            // ranged arrays.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (tempTargets[i * 3 + j] != null && !tempTargets[i * 3 + j].occupied)
                    {
                        tempTargets[i * 3 + j].TurnOn();
                    }
                }
            }
        }

        /// <summary>
        /// Turns off every existing marker in the chosen array, whether occupied or not, undoing
        /// ShowAllTargets.
        /// </summary>
        public void HideAllTargets(UnitCombatType combatType, bool player1Side)
        {
            TargetVisualizationController[] tempTargets = null;
            if (player1Side)
            {
                switch (combatType)
                {
                    case UnitCombatType.Melee:
                        tempTargets = _player1TargetsMelee;
                        break;
                    case UnitCombatType.Ranged:
                        tempTargets = _player1TargetsRanged;
                        break;
                    case UnitCombatType.Building:
                        tempTargets = _player1TargetsBuilding;
                        break;
                }
            }
            else
            {
                switch (combatType)
                {
                    case UnitCombatType.Melee:
                        tempTargets = _player2TargetsMelee;
                        break;
                    case UnitCombatType.Ranged:
                        tempTargets = _player2TargetsRanged;
                        break;
                    case UnitCombatType.Building:
                        tempTargets = _player2TargetsBuilding;
                        break;
                }
            }


            // A spell card (combat type Challenger) has no unit targets to hide.
            if (tempTargets == null) return;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (tempTargets[i * 3 + j] != null)
                    {
                        tempTargets[i * 3 + j].TurnOff();
                    }
                }
            }
        }

        /// <summary>
        /// Lights the spell drop markers for a spell being dragged. The side follows from the
        /// targeting type: ally is true for Ally, AnyPlaceAllySide and FreePlaceAllySide.
        /// isPlayer1Targeting is ally == player1Spell. A player 1 ally spell therefore targets side
        /// 1, a player 1 enemy spell targets side 2, and a player 2 ally spell targets side 2.
        /// AllyOrEnemy also lights occupied markers on the opposite side.
        /// </summary>
        public void ShowTargetSpells(bool player1Spell, SpellTargetingType targetingType)
        {
            bool ally = targetingType == SpellTargetingType.Ally || 
                targetingType == SpellTargetingType.AnyPlaceAllySide ||
                targetingType == SpellTargetingType.FreePlaceAllySide;
            bool bothPossible = targetingType == SpellTargetingType.AllyOrEnemy;
            // !(a ^ b) is true exactly when a and b are equal. For example, ally = true with
            // player1Spell = false gives false, which selects player 2's arrays.
            bool isPlayer1Targeting = !(ally ^ player1Spell);
            bool anyPlaceTargeting = targetingType == SpellTargetingType.AnyPlaceAllySide || 
                targetingType == SpellTargetingType.AnyPlaceEnemySide;
            var targets = isPlayer1Targeting ? _player1SpellTargets : _player2SpellTargets;
            var units = isPlayer1Targeting ? _player1Units : _player2Units;
            // Used only for AllyOrEnemy. Because ally is false for that type, a player 1 caster's
            // primary side is player 2, and this holds player 1's markers.
            var additionalTargeted = (bothPossible) ? (isPlayer1Targeting ? _player2SpellTargets : _player1SpellTargets) : null;
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    if (targets[row * 3 + column] != null)
                    {
                        // Any-place targeting lights every marker on the side, occupied or free.
                        if (anyPlaceTargeting)
                        {
                            targets[row * 3 + column].TurnOn();
                        }
                        else
                        {
                            // Occupied markers are lit only for the unit-targeting types Ally,
                            // Enemy and AllyOrEnemy. The unit standing there also shows its own
                            // spell-target highlight.
                            if (targets[row * 3 + column].occupied)
                            {
                                if (targetingType == SpellTargetingType.Ally ||
                                    targetingType == SpellTargetingType.Enemy ||
                                    targetingType == SpellTargetingType.AllyOrEnemy)
                                {
                                    if (units[row * 3 + column] != null)
                                    {
                                        units[row * 3 + column].ShowSpellTarget();
                                    }
                                    targets[row * 3 + column].TurnOn();
                                }
                            }
                            else if (targetingType == SpellTargetingType.FreePlaceAllySide)
                            {
                                // Free markers are lit only for FreePlaceAllySide. Other placement
                                // types leave empty slots dark.
                                targets[row * 3 + column].TurnOn();
                            }
                        }

                        // For AllyOrEnemy, the marker at the same slot index on the opposite side
                        // is lit when a unit occupies it, so units on both sides become valid
                        // targets.
                        if (additionalTargeted != null)
                        {
                            if (additionalTargeted[row * 3 + column].occupied &&
                                (targetingType == SpellTargetingType.AllyOrEnemy))
                            {
                                additionalTargeted[row * 3 + column].TurnOn();
                            }


                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the large drop circle that InitializeBattle created with its localized label.
        /// </summary>
        public void ShowSpellTargetBigCircle()
        {
            _spellTargetBigCircle.SetActive(true);
        }
        /// <summary>
        /// Hides the large drop circle again.
        /// </summary>
        public void HideSpellTargetBigCircle()
        {
            _spellTargetBigCircle.SetActive(false);
        }

        /// <summary>
        /// Marks the hovered spell marker active. If any effect of the currently chosen spell card
        /// uses the Near position filter, it also marks the up to eight neighbouring markers on the
        /// same side, clipped at the board edges. For example, a target at row 0, column 2 also
        /// activates (0,1), (1,1) and (1,2).
        /// </summary>
        public void ShowSpellTarget(bool player1, TargetVisualizationController target)
        {
            target.ShowActive();
            var spellCard = CardsVisualizer.Instance.GetChooseCard();
            var spell = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, spellCard.internalObjectId);
            var isNearTarget = false;
            foreach (var effect in spell.effects)
                if (effect.target.positionFilter == TargetPositionFilter.Near)
                    isNearTarget = true;
            if (isNearTarget)
            {
                bool ally = spellCard.cardVisualizationData.targetingType == SpellTargetingType.Ally || 
                    spellCard.cardVisualizationData.targetingType == SpellTargetingType.AnyPlaceAllySide ||
                    spellCard.cardVisualizationData.targetingType == SpellTargetingType.FreePlaceAllySide;
                // Recomputes the targeted side from the card's targeting type by the same ally ==
                // caster rule as ShowTargetSpells, so the neighbour search uses the array the
                // marker actually belongs to.
                player1 = !(ally ^ player1);

                var targetColumn = -1;
                var targetRow = -1;
                var targets = player1 ? _player1SpellTargets : _player2SpellTargets;

                // Finds the marker's slot by reference. The inner break plus the check after it
                // leave both loops at the first match.
                for (int row = 0; row < 4; row++)
                {
                    for (int column = 0; column < 3; column++)
                    {
                        if (targets[row * 3 + column] == target)
                        {
                            targetColumn = column;
                            targetRow = row;
                            break;
                        }
                    }
                    if (targetColumn != -1 && targetRow != -1)
                        break;

                }

                // If the marker is not in the chosen side's array, row and column stay -1 and no
                // neighbours are highlighted.
                if (targetRow != -1 && targetColumn != -1)
                {
                    // Neighbours are clipped by row > 0 for the row above, row < 3 for the row
                    // below, column > 0 for the left column and column < 2 for the right column.
                    if (targetRow > 0)
                    {
                        if (targetColumn > 0)
                            targets[(targetRow - 1) * 3 + (targetColumn - 1)].ShowActive();
                        targets[(targetRow - 1) * 3 + (targetColumn)].ShowActive();
                        if (targetColumn < 2)
                            targets[(targetRow - 1) * 3 + (targetColumn + 1)].ShowActive();
                    }
                    if (targetColumn > 0)
                        targets[(targetRow) * 3 + (targetColumn - 1)].ShowActive();
                    if (targetColumn < 2)
                        targets[(targetRow) * 3 + (targetColumn + 1)].ShowActive();
                    if (targetRow < 3)
                    {
                        if (targetColumn > 0)
                            targets[(targetRow + 1) * 3 + (targetColumn - 1)].ShowActive();
                        targets[(targetRow + 1) * 3 + (targetColumn)].ShowActive();
                        if (targetColumn < 2)
                            targets[(targetRow + 1) * 3 + (targetColumn + 1)].ShowActive();
                    }
                }
            }
        }

        /// <summary>
        /// Marks the hovered marker inactive. For Near spells it also marks every other marker on
        /// the side inactive, which clears whatever neighbours ShowSpellTarget lit without having
        /// to recompute them.
        /// </summary>
        public void HideSpellTarget(bool player1, TargetVisualizationController target)
        {
            target.ShowInactive();
            var spellCard = CardsVisualizer.Instance.GetChooseCard();
            var spell = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, spellCard.internalObjectId);
            var isNearTarget = false;
            foreach (var effect in spell.effects)
                if (effect.target.positionFilter == TargetPositionFilter.Near)
                    isNearTarget = true;
            if (isNearTarget)
            {
                bool ally = spellCard.cardVisualizationData.targetingType == SpellTargetingType.Ally || 
                    spellCard.cardVisualizationData.targetingType == SpellTargetingType.AnyPlaceAllySide ||
                    spellCard.cardVisualizationData.targetingType == SpellTargetingType.FreePlaceAllySide;
                // Same side rule as ShowSpellTarget, so both calls touch the same array.
                player1 = !(ally ^ player1);

                var targets = player1 ? _player1SpellTargets : _player2SpellTargets;

                for (int i = 0; i < targets.Length; i++)
                    if (target != targets[i])
                    {
                        targets[i].ShowInactive();
                    }

            }
        }

        /// <summary>
        /// Undoes ShowTargetSpells. It computes the same primary and opposite sides, clears every
        /// unit's spell-target highlight on the primary side and turns off every marker there. For
        /// AllyOrEnemy it also turns off the opposite side's markers. Markers are turned off
        /// whether or not they were lit.
        /// </summary>
        public void HideTargetSpells(bool player1Spell, SpellTargetingType targetingType)
        {
            bool ally = targetingType == SpellTargetingType.Ally 
                || targetingType == SpellTargetingType.AnyPlaceAllySide ||
                targetingType == SpellTargetingType.FreePlaceAllySide;
            bool bothPossible = targetingType == SpellTargetingType.AllyOrEnemy;
            bool isPlayer1Targeting = !(ally ^ player1Spell);

            var targets = isPlayer1Targeting ? _player1SpellTargets : _player2SpellTargets;
            var units = isPlayer1Targeting ? _player1Units : _player2Units;
            var additionalTargeted = (bothPossible) ? 
                (isPlayer1Targeting ? _player2SpellTargets : _player1SpellTargets) : null;

            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    if (units[row * 3 + column] != null)
                    {
                        units[row * 3 + column].HideSpellTarget();
                    }
                    if (targets[row * 3 + column] != null)
                    {
                        targets[row * 3 + column].TurnOff();
                        if (additionalTargeted != null)
                        {
                            additionalTargeted[row * 3 + column].TurnOff();
                        }
                    }
                    if (additionalTargeted != null)
                    {
                        if (additionalTargeted[row * 3 + column] != null)
                        {
                            additionalTargeted[row * 3 + column].TurnOff();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes every rune on both sides transparent, for example so units and markers beneath can
        /// be seen.
        /// </summary>
        public void MakeRunesTransparent()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (_player1Runes[i * 3 + j] != null)
                    {
                        _player1Runes[i * 3 + j].Transparent();
                    }

                    if (_player2Runes[i * 3 + j] != null)
                    {
                        _player2Runes[i * 3 + j].Transparent();
                    }
                }
            }
        }

        /// <summary>
        /// Restores full opacity on every rune on both sides.
        /// </summary>
        public void MakeRunesNontransparent()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (_player1Runes[i * 3 + j] != null)
                    {
                        _player1Runes[i * 3 + j].Nontransparent();
                    }

                    if (_player2Runes[i * 3 + j] != null)
                    {
                        _player2Runes[i * 3 + j].Nontransparent();
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for replaying a battle log. The returned observable performs nothing until
        /// subscribed; its steps then run in log order.
        /// </summary>
        public IObservable<Unit> ProcessBattleLogging(BattleLogging log)
        {
            return ProcessBattleEventsList(log.Logs);

        }

        /// <summary>
        /// Folds a list of events into one observable chain. Each SelectMany starts the next
        /// event's observable only after the previous one has emitted. An event carrying an event
        /// sequence is replaced by that nested list, replayed with zero waiting. Runs of
        /// neighbouring events that share targets, where each event has a non-negative animation
        /// priority, collapse into the single highest-priority event.
        /// </summary>
        IObservable<Unit> ProcessBattleEventsList(List<BattleLogEvent> events,  bool processingEventSequence = false)
        {
            // A single-value seed, so the first SelectMany fires as soon as the chain is
            // subscribed.
            IObservable<Unit> result = Observable.ReturnUnit();
            for (int i = 0; i < events.Count; i++)
            {
                var logEvent = events[i];
                if (logEvent.eventSequence != null && !processingEventSequence)
                {
                    if (!logEvent.eventSequence.sequenceProcessed)
                    {
                        // The lambda captures logEvent, which is declared inside the loop body, so
                        // each closure keeps its own event. The processed flag is set while the
                        // chain is being built, so building a chain again for the same log skips
                        // sequences already added. At top level the event that owns a sequence is
                        // not played itself; only its nested events are.
                        result = result.SelectMany((_) => ProcessBattleEventsList(logEvent.eventSequence.sequence, true));
                        logEvent.eventSequence.sequenceProcessed = true;
                    }
                }
                else
                {
                    // Scans forward from i for a run to merge. Each event is compared with its
                    // neighbour (evPrev advances), so A, B and C join one run if A matches B and B
                    // matches C. For example, if events 3 to 5 match and event 6 does not, j ends
                    // at 5, event 3, 4 or 5 is chosen, and i becomes 5.
                    var evPrev = events[i];
                    var j = i + 1;
                    for (; j < events.Count; j++)
                    {
                        var evNext = events[j];
                        if (!BattleLogEvent.HaveSameTargets(evPrev, evNext)
                            ||(BattleVisualizationHelper.GetUnitAnimationPriority(evPrev.battleEventType) < 0)
                            ||(BattleVisualizationHelper.GetUnitAnimationPriority(evNext.battleEventType) < 0))
                        {
                            // Steps back so that j names the last event still inside the run.
                            j--;
                            break;
                        }
                        else
                        {
                            evPrev = events[j];
                        }
                    }
                    // If the scan ran off the end, or i was already the last index, j equals Count
                    // and is pulled back to the last valid index.
                    if (j == events.Count)
                    {
                        j--;
                    }
                    // Only a run of two or more events is reduced. Setting i = j makes the loop's
                    // i++ resume right after the run.
                    if (i != j)
                    {   
                        int priorIndex = ChooseOneEvent(events, i, j);
                        logEvent = events[priorIndex];
                        i = j;
                    }

                    // Top-level events use the default waiting factor
                    // DAMAGE_ANIMATION_WAITING_TIME (0.3). Events inside a sequence pass 0, which
                    // makes UnitDamaged and UnitDies finish without their waits.
                    if (!processingEventSequence)
                    {
                        result = result.SelectMany((_) => ProcessBattleEvent(logEvent));
                    }
                    else
                    {
                        result = result.SelectMany((_) => ProcessBattleEvent(logEvent, 0f));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the index of the highest-priority event between startIdx and endIdx inclusive.
        /// The first pass finds the maximum and the second returns the earliest index holding it.
        /// For example, priorities 2, 5, 5 at indexes 4 to 6 return 4 + 1 = 5.
        /// </summary>
        int ChooseOneEvent(List<BattleLogEvent> logs, int startIdx, int endIdx)
        {
            int maxRage = Int32.MinValue;
            for (int i = startIdx; i <= endIdx; i++)
            {
                if (BattleVisualizationHelper.GetUnitAnimationPriority(logs[i].battleEventType) > maxRage)
                {
                    maxRage = BattleVisualizationHelper.GetUnitAnimationPriority(logs[i].battleEventType);
                }

            }
            for (int i = startIdx; i <= endIdx; i++)
            {
                if (BattleVisualizationHelper.GetUnitAnimationPriority(logs[i].battleEventType) == maxRage)
                {
                    return i;
                }
            }

            return startIdx;
        }



        /// <summary>
        /// Logs the event, then maps its type to an observable step for the chain. Many cases defer
        /// their work to a Do that runs on the next frame or after a timer. Some cases call other
        /// code directly while the switch runs, which happens when the previous step completes.
        /// animationWaitingFactor is read only by UnitDamaged, with separate branches for 0, 1 and
        /// other values, and by UnitDies, where 0 means no wait.
        /// </summary>
        IObservable<Unit> ProcessBattleEvent(BattleLogEvent logEvent, float animationWaitingFactor = DAMAGE_ANIMATION_WAITING_TIME)
        {
            DebugLogger.Log(logEvent.battleEventType.ToString(), 0);
            if (logEvent.battleEventType == BattleEventType.UnitCardAdded)
            {
                DebugLogger.Log("Player 1 card: " + logEvent.controlledByPlayer1.ToString(), 0);
            }
            if (!FieldPosition.IsNullObject(logEvent.sourcePos))
            {
                DebugLogger.Log("Event source position: " +
                    logEvent.sourcePos.ToString() +
                  " of player " + (logEvent.controlledByPlayer1 ? "1" : "2"), 0);
            }
            if (!FieldPosition.IsNullObject(logEvent.targetPos))
            {
                DebugLogger.Log("Event target position: " +
                    logEvent.targetPos.ToString(), 0);
            }
            // A negative numericValue is treated as "no value" and is not logged.
            if (logEvent.numericValue >= 0)
            {
                DebugLogger.Log("Event numeric value: " +
                    logEvent.numericValue.ToString(), 0);
            }

            // The unit name is logged before the spawn step runs, which uses the same numericValue
            // as the unit id.
            if (logEvent.battleEventType == BattleEventType.SpawnUnit)
            {
                DebugLogger.Log("Unit summoned: " + 
                    BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, logEvent.numericValue).unitName, 0);
            }
            
            DebugLogger.Log(" ", 0);
            switch (logEvent.battleEventType)
            {
                case BattleEventType.SpawnUnit:
                    // timerTime is captured by both lambdas. It is changed inside Do, and the
                    // Timer is built in the later SelectMany lambda, so the Timer sees the new
                    // value. A custom spawn effect adds a 600 ms wait; otherwise the wait is 0 ms.
                    int timerTime = 0;
                    return Observable.NextFrame()
                        .Do(_ =>
                        {
                            SetUnit(logEvent.numericValue, logEvent.controlledByPlayer1, logEvent.sourcePos);
                            AudioManager.Instance.RunUnitAppearsSound();
                            // The emergence effect plays only when secondNumericValue is positive.
                            // A non-empty stringValue names a custom effect (with the 600 ms
                            // wait); otherwise "UnitEmergence" is used.
                            if (logEvent.secondNumericValue > 0)
                            {
                                if (!string.IsNullOrEmpty(logEvent.stringValue))
                                {
                                    timerTime = 600;
                                    FxManager.Instance.StartEffect(logEvent.stringValue,
                                        GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).GetGameObject()
                                            .transform, logEvent.sourcePos);
                                }
                                else
                                {
                                    FxManager.Instance.StartEffect("UnitEmergence",
                                        GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).GetGameObject()
                                            .transform, logEvent.sourcePos);
                                }
                            }
                        })
                        .SelectMany(_ => Observable.Timer(new TimeSpan(0, 0, 0, 0, timerTime)))
                        .AsUnitObservable();

                // numericValue is the new hp, and the second and third values are cast to
                // UnitAbilityType and passed straight to the unit controller.
                case BattleEventType.SetUnitHp:
                    return Observable.NextFrame()
                        .Do(_ =>
                        {
                            
                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).SetHp(logEvent.numericValue,
                                (UnitAbilityType)logEvent.secondNumericValue,
                                (UnitAbilityType)logEvent.thirdNumericValue);
                        });
                // The second value is cast to UnitCombatType and the third to UnitAbilityType,
                // mirroring SetUnitHp.
                case BattleEventType.SetUnitAttack:
                    return Observable.NextFrame()
                        .Do(_ =>
                        {

                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).SetAttack(logEvent.numericValue,
                                (UnitCombatType)logEvent.secondNumericValue,
                                (UnitAbilityType)logEvent.thirdNumericValue);
                        });
                // Runs a frame later through SetUnitLevel, which also passes the level to the
                // slot's target markers.
                case BattleEventType.SetUnitLevel:
                    return Observable.NextFrame()
                        .Do(_ =>
                        {
                            SetUnitLevel(logEvent.controlledByPlayer1, logEvent.sourcePos, logEvent.numericValue);
                        });
                // Hero hp uses the second value as an ability type and passes HpBonus as the
                // third, since heroes receive no third value.
                case BattleEventType.SetHeroHp:
                    return Observable.NextFrame()
                        .Do(_ =>
                        {

                            GetHero(logEvent.controlledByPlayer1).SetHp(logEvent.numericValue,
                                (UnitAbilityType)logEvent.secondNumericValue, UnitAbilityType.HpBonus);
                        });
                // After 0 ms at high speed or 100 ms at low speed, the unit moves horizontally to
                // the x of the target slot. The sign of targetPos.column chooses the side: column
                // >= 0 means the opponent's side at that column, and a negative column c means the
                // unit's own side at column -c - 1 (so -1 gives 0 and -3 gives 2). The second
                // argument is |numericValue| * 0.1, so 3 gives 0.3.
                case BattleEventType.UnitMovesToAttack:
                    return Observable.Timer(new TimeSpan(0, 0, 0, 0, 
                        _highSpeed ? 0 : LOW_SPEED_ANIMATIONS_DELAY_MILLISECONDS))
                        .Do(x =>
                        {
                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).MoveUnit(
                                            BattleVisualizationHelper.GetUnitPosition((logEvent.controlledByPlayer1)
                                                    ^ (logEvent.targetPos.column >= 0),
                                                new FieldPosition(logEvent.targetPos.row,
                                                    logEvent.targetPos.column >= 0 ?
                                                        logEvent.targetPos.column :
                                                        -logEvent.targetPos.column - 1)).x,

                                Mathf.Abs(logEvent.numericValue) * BattleVisualizer.SIMPLE_MOVE_TIME);

                        })
                        .AsUnitObservable();
                case BattleEventType.UnitMovesBack:

                    // Waits three frames, then, if the unit still exists, waits for its animation
                    // and moves it back to its own slot's x. The conditional uses Unity's
                    // object-to-bool conversion, which is false for null or destroyed controllers;
                    // in that case the step emits at once.
                    return Observable.TimerFrame(3)
                         .SelectMany((_) => GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos) ?
                           GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                           .WaitForAnimationAndMoveUnitObservable(
                               BattleVisualizationHelper.GetUnitPosition(logEvent.controlledByPlayer1,
                                   logEvent.sourcePos)
                               .x, Mathf.Abs(logEvent.numericValue) * BattleVisualizer.SIMPLE_MOVE_TIME) :
                           Observable.Return(0L))
                         .AsUnitObservable();
                // After the speed-dependent delay, the unit's Z value is lowered, an attack
                // animation plays and the Z value is raised again, so DecrZValue and IncrZValue
                // must stay paired. secondNumericValue 0 selects Attack, 1 selects Attack2 and any
                // other value selects Attack3. The aim point is the target slot on the opponent's
                // side, or Vector3.zero when there is no target. The argument to ContinueWith is
                // evaluated while this case runs, before the delay timer fires.
                case BattleEventType.UnitAttacks:
                    return Observable.Timer(new TimeSpan(0, 0, 0, 0,
                        _highSpeed ? 0 : LOW_SPEED_ANIMATIONS_DELAY_MILLISECONDS))
                        .Do(_ =>
                        {
                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).DecrZValue();
                        })
                        .ContinueWith(
                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                                .StartSpecialAnimationObservable(
                                    logEvent.secondNumericValue == 0 ?
                                    UnitAnimationState.Attack :
                                    (logEvent.secondNumericValue == 1 ? 
                                    UnitAnimationState.Attack2 :
                                    UnitAnimationState.Attack3),
                                    FieldPosition.IsNullObject(logEvent.targetPos) ? 
                                    Vector3.zero : 
                                    BattleVisualizationHelper.GetUnitPosition(
                                        !logEvent.controlledByPlayer1, logEvent.targetPos)))
                        .Do(___ =>
                        {
                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).IncrZValue();
                        });
                        
                // Plays the hero's hit animation, subtracts the damage from its hp and optionally
                // starts a named effect on it with a default position. The step then waits a fixed
                // 0.3 s whatever the waiting factor.
                case BattleEventType.HeroDamaged:
                    return Observable.ReturnUnit()
                        .Do(_ =>
                            {
                                GetHero(logEvent.controlledByPlayer1).StartSpecialAnimation(UnitAnimationState.Hit);
                                GetHero(logEvent.controlledByPlayer1).AddHp(-logEvent.numericValue);
                                if (!string.IsNullOrEmpty(logEvent.stringValue))
                                {

                                    FxManager.Instance.StartEffect(logEvent.stringValue,
                                        GetHero(logEvent.controlledByPlayer1).GetGameObject().transform,
                                        default(FieldPosition));
                                }
                            })
                        .ContinueWith(Observable.Timer(TimeSpan.FromSeconds(DAMAGE_ANIMATION_WAITING_TIME)))
                        .AsUnitObservable();
                // Factor 0 (events inside a sequence) applies hit, hp loss and effect at once,
                // with null checks and no wait. Factor 1 waits for the hit animation observable
                // before applying hp loss and the effect. Any other factor, including the
                // top-level default of 0.3, starts the hit animation, applies the changes and then
                // waits DAMAGE_ANIMATION_WAITING_TIME.
                case BattleEventType.UnitDamaged:
                    if (animationWaitingFactor == 0f)
                    {
                        return Observable.ReturnUnit()
                            .Do(_ =>
                            {
                                if (GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos) != null)
                                {
                                    // Damage of zero or less skips the hit animation and hp
                                    // change, but a named effect still plays.
                                    if (logEvent.numericValue > 0)
                                    {
                                        GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                                            .StartSpecialAnimation(UnitAnimationState.Hit);
                                        GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                                            .AddHp(-logEvent.numericValue);
                                    }

                                    if (!string.IsNullOrEmpty(logEvent.stringValue))
                                    {
                                        FxManager.Instance.StartEffect(logEvent.stringValue,
                                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).GetGameObject()
                                                .transform,
                                            logEvent.sourcePos);
                                    }
                                }
                            })
                            .SelectMany(_ => Observable.ReturnUnit());
                    }
                    // In this branch a step with positive damage finishes only when the hit
                    // animation observable emits.
                    if (animationWaitingFactor == 1f)
                    {
                        if (logEvent.numericValue > 0)
                        {
                            if ((GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos) != null))
                            {
                                return GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                                    .StartSpecialAnimationObservable(UnitAnimationState.Hit)
                                    .Do(_ =>
                                        {
                                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                                                .AddHp(-logEvent.numericValue);
                                            if (!string.IsNullOrEmpty(logEvent.stringValue))
                                            {

                                                FxManager.Instance.StartEffect(logEvent.stringValue,
                                                    GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                                                        .GetGameObject().transform,
                                                    logEvent.sourcePos);
                                            }
                                        });
                            }
                            else return Observable.ReturnUnit();
                        }
                        // Reached when damage is zero or less: only the optional effect plays, and
                        // the step completes immediately.
                        return Observable.ReturnUnit()
                            .Do(_ =>
                            {
                                if (!string.IsNullOrEmpty(logEvent.stringValue))
                                {
                                    if (GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos) != null)
                                    {
                                        FxManager.Instance.StartEffect(logEvent.stringValue,
                                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).GetGameObject()
                                                .transform,
                                            logEvent.sourcePos);
                                    }
                                }
                            });
                    }
                    
                    // Default branch: the hit animation is started without waiting for it, and the
                    // fixed timer sets the pacing instead.
                    return Observable.ReturnUnit()
                        .Do(_ =>
                        {
                            if (logEvent.numericValue > 0)
                            {
                                GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                                            .StartSpecialAnimation(UnitAnimationState.Hit);
                                GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                                    .AddHp(-logEvent.numericValue);
                            }
                            if (!string.IsNullOrEmpty(logEvent.stringValue))
                            {

                                FxManager.Instance.StartEffect(logEvent.stringValue,
                                    GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).GetGameObject().transform,
                                    logEvent.sourcePos);
                            }
                        })
                        .ContinueWith(Observable.Timer(TimeSpan.FromSeconds(DAMAGE_ANIMATION_WAITING_TIME)))
                        .AsUnitObservable();
                // Only when the unit exists (Unity bool conversion): plays the "BuffHeart" effect
                // and adds the healed amount to its hp. There is no wait.
                case BattleEventType.UnitGetsHealed:
                    return Observable.ReturnUnit()
                        .Do(_ =>
                        {
                            if (GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos))
                            {
                                FxManager.Instance.StartEffect("BuffHeart",
                                    GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).GetGameObject().transform,
                                    logEvent.sourcePos);
                                GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).AddHp(logEvent.numericValue);
                            }
                        });
                // Adds numericValue to the hero's hp with no effect and no wait.
                case BattleEventType.HeroGetsHealed:
                    return Observable.ReturnUnit()
                        .Do(_ =>
                        {
                            GetHero(logEvent.controlledByPlayer1).AddHp(logEvent.numericValue);
                        });

                // Starts the optional custom effect and the "UnitDeath" effect, hides the unit's
                // canvas and subscribes to its death animation. The subscription is kept in the
                // composite so DestroyAll can cancel a pending removal. The step waits 0.3 s at
                // top level and 0 s inside sequences, regardless of how long the animation lasts.
                case BattleEventType.UnitDies:
                    return Observable.ReturnUnit()
                        .Do(_ =>
                        {
                            if (!string.IsNullOrEmpty(logEvent.stringValue))
                            {

                                FxManager.Instance.StartEffect(logEvent.stringValue,
                                    GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).GetGameObject().transform,
                                    logEvent.sourcePos);
                            }

                            if (GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos) != null)
                            {
                                GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).HideBaseCanvas();
                            }

                            FxManager.Instance.StartEffect("UnitDeath",
                                    GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).GetGameObject().transform,
                                    logEvent.sourcePos);
                            // Keeps the dying controller so the callback can tell whether the slot
                            // has since been refilled.
                            var dyingUnit = GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos);
                            _compositeDisposable.Add(dyingUnit
                                .StartSpecialAnimationObservable(UnitAnimationState.Death)
                                .Subscribe(__ =>
                                {
                                    try
                                    {
                                        // If the slot still holds the dying unit, DeleteDeadUnit
                                        // clears it and frees its markers. If another unit was
                                        // spawned there in the meantime, only the dying object is
                                        // destroyed, so the newcomer keeps its slot and occupied
                                        // markers.
                                        if (GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos) == dyingUnit)
                                        {
                                            DeleteDeadUnit(logEvent.controlledByPlayer1, logEvent.sourcePos);
                                        }
                                        else
                                        {
                                            UnityEngine.Object.Destroy(dyingUnit.GetGameObject());
                                        }
                                    }
                                    catch
                                    {
                                        //Some diposing exception, because we cant delete unit in some cases
                                    }
                                }));
                        })
                        .ContinueWith(Observable.Timer(TimeSpan.FromSeconds(animationWaitingFactor == 0f ? 0f : DEATH_ANIMATION_WAITING_TIME)))
                        .AsUnitObservable();
                // Plays the unit's win animation and completes immediately, without waiting for
                // it.
                case BattleEventType.UnitWins:
                    return Observable.ReturnUnit()
                        .Do(_ =>
                        {
                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                                        .StartSpecialAnimation(UnitAnimationState.Win);
                        });

                // Plays the hero's win animation and completes immediately.
                case BattleEventType.HeroWins:
                    return Observable.ReturnUnit()
                        .Do(_ =>
                        {
                            GetHero(logEvent.controlledByPlayer1)
                                        .StartSpecialAnimation(UnitAnimationState.Win);
                        });


                // Plays the hero's Ability1 animation and then waits
                // HERO_SPELL_ANIMATION_WAITING_TIME (0.5 s).
                case BattleEventType.HeroPlaysCard:
                    return Observable.ReturnUnit()
                        .Do(_ =>
                        {
                            GetHero(logEvent.controlledByPlayer1)
                                .StartSpecialAnimation(UnitAnimationState.Ability1);
                        })
                        .ContinueWith(Observable.Timer(TimeSpan.FromSeconds(HERO_SPELL_ANIMATION_WAITING_TIME)))
                        .AsUnitObservable();
                // Only a non-empty effect name does anything. A non-zero numericValue starts the
                // effect with no parent at sourcePos, passing the inverted side flag. Otherwise
                // the effect goes to the target slot on the caster's side: on the unit there if
                // one exists, or else on that slot's building marker. The step does not wait.
                case BattleEventType.HeroPlaysSpell:
                    return Observable.ReturnUnit()
                        .Do(_ =>
                        {

                            if (!string.IsNullOrEmpty(logEvent.stringValue))
                            {
                                if (logEvent.numericValue != 0)
                                {
                                    FxManager.Instance.StartEffect(logEvent.stringValue, null,
                                    logEvent.sourcePos, 0, !logEvent.controlledByPlayer1);
                                }
                                else
                                {
                                    if (!FieldPosition.IsNullObject(logEvent.targetPos))
                                    {
                                        if (GetUnit(logEvent.controlledByPlayer1, logEvent.targetPos) != null)
                                        {
                                        FxManager.Instance.StartEffect(logEvent.stringValue,
                                            GetUnit(logEvent.controlledByPlayer1, logEvent.targetPos).GetGameObject()
                                                .transform, logEvent.targetPos);
                                        } else
                                        {
                                            FxManager.Instance.StartEffect(logEvent.stringValue,
                                                GetTarget(logEvent.controlledByPlayer1, UnitCombatType.Building, logEvent.targetPos).
                                                transform, logEvent.targetPos);
                                        }
                                    }
                                }
                            }
                        });

                // Works in stages. An effect may start on the unit right away, then the event may
                // end early, play an animation followed by a detached effect, or play just an
                // animation. Note that the early effect runs while this case is evaluated, before
                // any returned observable is subscribed.
                case BattleEventType.UnitUsesAbility:
                    // A null stringValue is skipped before Contains is called.
                    if (logEvent.stringValue != null && logEvent.stringValue.Contains("Cultist"))
                    {
                        Debug.Log("Using ability: " + logEvent.stringValue);
                    }
                    // The on-unit effect plays only for a non-empty name when secondNumericValue
                    // is not -1. The value -1 instead routes the effect through the delayed branch
                    // below, with no parent transform.
                    if (!string.IsNullOrEmpty(logEvent.stringValue) && (logEvent.secondNumericValue != -1))
                    {
                        var anyUnit = GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos);
                        if (anyUnit != null)
                        {
                            FxManager.Instance.StartEffect(logEvent.stringValue, anyUnit.GetGameObject().transform, 
                                logEvent.sourcePos, logEvent.thirdNumericValue);
                        }
                    }
                    // With thirdNumericValue 0, only numericValue 1 or 2 with an existing unit
                    // goes on to an animation; anything else ends the step at once.
                    if (logEvent.thirdNumericValue == 0)
                    {
                        if ((logEvent.numericValue != 1 && logEvent.numericValue != 2) ||
                            GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos) == null)
                        {
                            return Observable.ReturnUnit();
                        }
                    }
                    // After the speed delay, this subscribes to the Cast animation (numericValue
                    // 1) or Summon2 (other values) and starts the effect when that animation
                    // emits. The flags passed are the inverted side and thirdNumericValue != 0.
                    // The step itself waits only 0.5 s after the delay, not for the animation.
                    if (logEvent.secondNumericValue == -1)
                    {
                        return Observable.Timer(new TimeSpan(0, 0, 0, 0, 
                            _highSpeed ? 0 : LOW_SPEED_ANIMATIONS_DELAY_MILLISECONDS))
                            .Do(_ =>
                            {
                                _compositeDisposable.Add(GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos)
                                    .StartSpecialAnimationObservable(logEvent.numericValue == 1 ?
                                        UnitAnimationState.Cast : UnitAnimationState.Summon2)
                                    .Subscribe(__ =>
                                    {
                                        FxManager.Instance.StartEffect(logEvent.stringValue, null,
                                            logEvent.sourcePos, 0, !logEvent.controlledByPlayer1,
                                            logEvent.thirdNumericValue != 0);
                                    }));
                            })
                        .ContinueWith(Observable.Timer(TimeSpan.FromSeconds(HERO_SPELL_ANIMATION_WAITING_TIME)))
                        .AsUnitObservable();
                    }
                    // Positive numericValue: after the speed delay, the step lasts as long as the
                    // Cast (1) or Summon2 (other positive values) animation observable. That
                    // observable is created while this case runs.
                    if (logEvent.numericValue > 0)
                    {
                        return Observable.Timer(new TimeSpan(0, 0, 0, 0, _highSpeed ? 0 : LOW_SPEED_ANIMATIONS_DELAY_MILLISECONDS))
                            .ContinueWith(
                                GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).StartSpecialAnimationObservable(logEvent.numericValue == 1 ? UnitAnimationState.Cast : UnitAnimationState.Summon2)
                        );
                    }

                    // Zero or negative numericValue, with thirdNumericValue non-zero, plays no
                    // animation.
                    return Observable.ReturnUnit();

                // The canvas is hidden while this case is evaluated. Removal of the hero happens
                // in the death animation callback, which is held in the composite, and the step
                // waits a fixed 0.3 s.
                case BattleEventType.HeroDies:
                    if (GetHero(logEvent.controlledByPlayer1) != null)
                    {
                        GetHero(logEvent.controlledByPlayer1).HideBaseCanvas();
                    }
                    return Observable.ReturnUnit()
                        .Do(_ =>
                        {
                            _compositeDisposable.Add(GetHero(logEvent.controlledByPlayer1)
                                .StartSpecialAnimationObservable(UnitAnimationState.Death)
                                .Subscribe(__ =>
                                {
                                    try
                                    {
                                        DeleteDeadHero(logEvent.controlledByPlayer1);
                                    }
                                    catch
                                    {
                                        //Some diposing exception, because we cant delete unit in some cases
                                    }
                                }));


                        })
                        .ContinueWith(Observable.Timer(TimeSpan.FromSeconds(DEATH_ANIMATION_WAITING_TIME)))
                        .AsUnitObservable();
                // Pauses the chain for numericValue milliseconds; for example, 250 gives a
                // quarter-second pause.
                case BattleEventType.GameWaiting:
                    return Observable.Timer(TimeSpan.FromMilliseconds(logEvent.numericValue)).AsUnitObservable(); //waiting a little time


                // Adds a BOT_THINKING_TIME (2 s) pause before the opponent's moves, except in
                // hot-seat mode, where both players are human and the step completes at once.
                case BattleEventType.SimulateBotThinking:
                    if (!_hotSeatMode)
                    {
                        return Observable.Timer(TimeSpan.FromSeconds(BOT_THINKING_TIME)).AsUnitObservable();
                    }
                    else
                    {
                        return Observable.ReturnUnit();
                    }

                // All four gain and loss events share one handler, run a frame later.
                case BattleEventType.UnitGetsAbility:
                case BattleEventType.HeroGetsAbility:
                case BattleEventType.UnitLoosesAbility:
                case BattleEventType.HeroLoosesAbility:
                    return Observable.NextFrame()
                        .Do(_ =>
                    {
                        ProcessAddingOrRemovingAbility(logEvent);
                    });

                // Single-use rune: numericValue is the ability type and secondNumericValue is the
                // value the rune shows.
                case BattleEventType.SpawnRune:
                    return Observable.NextFrame()
                    .Do(_ =>
                    {
                        SetRune(false, (UnitAbilityType)logEvent.numericValue,
                            logEvent.controlledByPlayer1, logEvent.sourcePos, logEvent.secondNumericValue);
                    });
                // Same as SpawnRune but permanent, which changes the prefab folder and the
                // position layer argument.
                case BattleEventType.SpawnPermanentRune:
                    return Observable.NextFrame()
                    .Do(_ =>
                    {
                        SetRune(true, (UnitAbilityType)logEvent.numericValue,
                            logEvent.controlledByPlayer1, logEvent.sourcePos, logEvent.secondNumericValue);
                    });
                // The effect plays on the unit at the rune's slot while this case is evaluated:
                // "BottleAttackOut" when numericValue is 0, otherwise "BottleHpOut". This expects
                // a unit there. The rune object is deleted one frame later.
                case BattleEventType.DestroyRune:
                    FxManager.Instance.StartEffect(logEvent.numericValue == 0 ? "BottleAttackOut" : "BottleHpOut",
                        GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos).GetGameObject().transform,
                        logEvent.sourcePos);

                    return Observable.NextFrame()
                    .Do(_ =>
                    {
                        DeleteRune(logEvent.controlledByPlayer1, logEvent.sourcePos);
                    });

                // Updates the turn indicator, plays the turn sound and brightens player 1's cards
                // on their turn. A frame later it sets the turn label, and then it chains the card
                // visualizer's own handling of the same event. That handler's observable is
                // obtained while this case runs.
                case BattleEventType.NewTurn:
                    return Observable.ReturnUnit()
                        .Do(_ =>
                            {
                                _turnVisualizer.SetTurn(logEvent.controlledByPlayer1);
                                AudioManager.Instance.RunNewTurnSound();
                                if (logEvent.controlledByPlayer1)
                                {
                                    CardsVisualizer.Instance.BrightenCards();
                                }
                                
                            })
                        .ContinueWith(Observable.NextFrame())
                        .Do(_ =>
                            {
                                // numericValue is a zero-based turn index, so 4 shows the
                                // translated word for "Turn" followed by 5.
                                _turnNumberText.text = Lean.Localization.LeanLocalization.GetTranslationText("Turn") + " "
                                +
                               (logEvent.numericValue + 1).ToString();
                            })
                        .ContinueWith(CardsVisualizer.Instance.ProcessBattleEvent(logEvent));

                // Player 1's cards are darkened while this case is evaluated; the step itself is
                // just one frame.
                case BattleEventType.EndOfTurn:
                    if (logEvent.controlledByPlayer1)
                    {
                        CardsVisualizer.Instance.DarkenCards();
                    }
                    return Observable.NextFrame();

                // Switches the turn visualizer into its fatigue display, with no wait.
                case BattleEventType.StartFatigue:
                    return Observable.ReturnUnit()
                        .Do(_ =>
                        {
                            _turnVisualizer.StartFatigue();
                        });

                // Card-hand events are left entirely to CardsVisualizer, whose observable becomes
                // this step.
                case BattleEventType.UnitCardAdded:
                case BattleEventType.UnitCardRemoved:
                case BattleEventType.SpellCardAdded:
                case BattleEventType.SpellCardRemoved:
                case BattleEventType.AllSpellCardsRemoved:
                case BattleEventType.SetCardAttack:
                case BattleEventType.SetCardHp:
                case BattleEventType.SetCardLevel:
                    return CardsVisualizer.Instance.ProcessBattleEvent(logEvent);
                // Every sound event passes all of its fields to AudioManager a frame later. An
                // exception from PlaySound is caught and ignored, so it does not end the
                // observable chain.
                case BattleEventType.UnitAttacksSound:
                case BattleEventType.UnitDeathSound:
                case BattleEventType.UnitDamagedSound:
                case BattleEventType.UnitRangedAttackSound:
                case BattleEventType.UnitUsesAbilitySound:
                case BattleEventType.SpellSound:
                    return Observable.NextFrame()
                        .Do(_ =>
                        {
                            try
                            {
                                AudioManager.Instance.PlaySound(logEvent.battleEventType, logEvent.numericValue,
                                logEvent.secondNumericValue, logEvent.thirdNumericValue, logEvent.stringValue);
                            }
                            catch (Exception e)
                            {

                            }
                        });
                // Any other event type just takes one frame.
                default:
                    return Observable.NextFrame();
            }

        }

        /// <summary>
        /// Applies an ability gained or lost by a hero or unit. It throws for any other event type,
        /// and logs and returns when the hero or unit is missing. The ability type comes from
        /// balance data via numericValue, and icons are added or removed for it. AttackBonus,
        /// HpBonus and Block then play a buff effect, the first two also changing stats, and
        /// DivineShield attaches or drops a shield effect.
        /// </summary>
        void ProcessAddingOrRemovingAbility(BattleLogEvent logEvent)
        {
            if (logEvent.battleEventType != BattleEventType.HeroGetsAbility &&
                logEvent.battleEventType != BattleEventType.UnitGetsAbility &&
                logEvent.battleEventType != BattleEventType.HeroLoosesAbility &&
                logEvent.battleEventType != BattleEventType.UnitLoosesAbility)
            {
                throw new Exception("Function ProcessAddingOrRemovingAbility should be used only for " +
                                    "adding or removing abilities events!");
            }
            UnitVisualizationController unit = null;
            if (logEvent.battleEventType == BattleEventType.HeroGetsAbility ||
                logEvent.battleEventType == BattleEventType.HeroLoosesAbility)
            {
                unit = GetHero(logEvent.controlledByPlayer1);
            }
            else
            {
                unit = GetUnit(logEvent.controlledByPlayer1, logEvent.sourcePos);
            }

            if (unit == null)
            {
                DebugLogger.LogError("ProcessAddingOrRemovingAbility on null unit", 0);
                return;
            }
            // A signed amount: the gain events use secondNumericValue and the loss events use its
            // negation. For example, losing an ability with value 2 gives -2.
            int factor = (logEvent.battleEventType == BattleEventType.HeroGetsAbility
                || logEvent.battleEventType == BattleEventType.UnitGetsAbility) ?
                logEvent.secondNumericValue : -logEvent.secondNumericValue;

            var ability = BasicBalanceData.GetUnitAbilityById(
                BalanceInfo.basicBalanceData, logEvent.numericValue).abilityType;
            if (logEvent.battleEventType == BattleEventType.HeroGetsAbility ||
                logEvent.battleEventType == BattleEventType.UnitGetsAbility)
            {
                // Both icon methods are called whatever the ability type, so which icons actually
                // change is decided by the controller.
                unit.AddHpImage(ability);
                unit.AddAttackImage(ability);
            }
            else if (logEvent.battleEventType == BattleEventType.HeroLoosesAbility ||
                logEvent.battleEventType == BattleEventType.UnitLoosesAbility)
            {
                unit.RemoveHpImage(ability);
                unit.RemoveAttackImage(ability);
            }

            // AttackBonus changes attack by the signed amount. A named effect takes precedence;
            // otherwise "BuffSword" is used when positive and "BuffBrokenSword" when negative.
            // Zero plays nothing.
            if (ability == UnitAbilityType.AttackBonus)
            {
                unit.AddAttack(factor);
                if (!string.IsNullOrEmpty(logEvent.stringValue))
                {
                    FxManager.Instance.StartEffect(logEvent.stringValue,
                        unit.GetGameObject().transform,
                        logEvent.sourcePos);
                }
                else
                {
                    if (factor > 0)
                    {
                        FxManager.Instance.StartEffect("BuffSword",
                            unit.GetGameObject().transform,
                            logEvent.sourcePos);
                    }
                    else if (factor < 0)
                    {
                        FxManager.Instance.StartEffect("BuffBrokenSword",
                            unit.GetGameObject().transform,
                            logEvent.sourcePos);
                    }
                }


            }
            else if (ability == UnitAbilityType.HpBonus)
            {
                // HpBonus changes hp by the signed amount. Without a named effect, "BuffHeart"
                // plays only for gains, so losses of hp bonus have no effect.
                unit.AddHp(factor);
                if (!string.IsNullOrEmpty(logEvent.stringValue))
                {
                    FxManager.Instance.StartEffect(logEvent.stringValue,
                        unit.GetGameObject().transform,
                        logEvent.sourcePos);
                }
                else
                {
                    if (factor > 0)
                    {
                        FxManager.Instance.StartEffect("BuffHeart",
                            unit.GetGameObject().transform,
                            logEvent.sourcePos);
                    }
                }

            }
            else if (ability == UnitAbilityType.Block)
            {
                // Block changes no numbers here, only plays a named effect, or "BuffShield" on a
                // gain.
                if (!string.IsNullOrEmpty(logEvent.stringValue))
                {
                    FxManager.Instance.StartEffect(logEvent.stringValue,
                        unit.GetGameObject().transform,
                        logEvent.sourcePos);
                }
                else
                {
                    if (factor > 0)
                    {
                        FxManager.Instance.StartEffect("BuffShield",
                            unit.GetGameObject().transform,
                            logEvent.sourcePos);
                    }
                }
            }
            else if (ability == UnitAbilityType.DivineShield)
            {
                var effectName = logEvent.stringValue;
                
                // Only unit events act on DivineShield. The object returned by StartEffect is
                // handed to the unit so LoseDivineShield can later remove it. Hero events with
                // this ability change only icons.
                if (logEvent.battleEventType == BattleEventType.UnitGetsAbility)
                {
                    unit.SetDivineShield(FxManager.Instance.StartEffect(
                        !string.IsNullOrEmpty(effectName) ? effectName : "DivineShield",
                        unit.GetGameObject().transform,
                        logEvent.sourcePos));
                }
                else if (logEvent.battleEventType == BattleEventType.UnitLoosesAbility)
                {
                    unit.LoseDivineShield();
                }

            }
        }

        /// <summary>
        /// Sets the level on the unit at the slot and copies it to every target marker there, the
        /// same marker set SetUnit marks occupied. It expects a unit at the slot.
        /// </summary>
        private void SetUnitLevel(bool controlledByPlayer1, FieldPosition position, int level)
        {
            GetUnit(controlledByPlayer1, position).SetLevel(level);
            if (controlledByPlayer1)
            {
                // The melee and ranged arrays have gaps in column 2 and column 0, so those markers
                // need null checks; the building and spell arrays are full.
                if (_player1TargetsMelee[position.row * 3 + position.column] != null)
                {
                    _player1TargetsMelee[position.row * 3 + position.column].SetInternalObjectLevel(level);
                }
                if (_player1TargetsRanged[position.row * 3 + position.column] != null)
                {
                    _player1TargetsRanged[position.row * 3 + position.column].SetInternalObjectLevel(level);
                }
                _player1TargetsBuilding[position.row * 3 + position.column].SetInternalObjectLevel(level);
                _player1SpellTargets[position.row * 3 + position.column].SetInternalObjectLevel(level);
            }
            else
            {
                if (_player2TargetsMelee[position.row * 3 + position.column] != null)
                {
                    _player2TargetsMelee[position.row * 3 + position.column].SetInternalObjectLevel(level);
                }
                if (_player2TargetsRanged[position.row * 3 + position.column] != null)
                {
                    _player2TargetsRanged[position.row * 3 + position.column].SetInternalObjectLevel(level);
                }
                _player2TargetsBuilding[position.row * 3 + position.column].SetInternalObjectLevel(level);
                _player2SpellTargets[position.row * 3 + position.column].SetInternalObjectLevel(level);
            }
        }

        /// <summary>
        /// Stores the speed flag and pushes it to both heroes and every living unit. Both heroes
        /// must exist, because they are called without null checks. Units spawned later read
        /// _highSpeed in SetUnit.
        /// </summary>
        public void SetAnimationsSpeed(bool highSpeed)
        {
            _highSpeed = highSpeed;
            _player1Hero.SetAnimationsSpeed(_highSpeed);
            _player2Hero.SetAnimationsSpeed(_highSpeed);
            foreach (var unit in _player1Units)
            {
                if (unit != null)
                {
                    unit.SetAnimationsSpeed(_highSpeed);
                }
            }
            foreach (var unit in _player2Units)
            {
                if (unit != null)
                {
                    unit.SetAnimationsSpeed(_highSpeed);
                }
            }
        }

        /// <summary>
        /// Returns the current flag: true means fast animations and no low-speed delays.
        /// </summary>
        public bool GetAnimationsSpeed()
        {
            return _highSpeed;
        }

        /// <summary>
        /// Flips the flag, reapplies it to all controllers and returns the new value, so a toggle
        /// button can show the result.
        /// </summary>
        public bool ChangeAnimationsSpeed()
        {
            _highSpeed = !_highSpeed;
            SetAnimationsSpeed(_highSpeed);
            return _highSpeed;
        }

        /// <summary>
        /// Disposes every pending death and ability animation subscription, then destroys the
        /// battle root, which also removes all units, heroes, runes, markers, grid and circle
        /// parented to it. The background sits under a different parent and is not destroyed here.
        /// The fields still point at the destroyed objects until the next InitializeBattle.
        /// </summary>
        public void DestroyAll()
        {
            if (_compositeDisposable != null)
            {
                _compositeDisposable.Dispose();
            }
            if (_battleObjectsBase != null)
            {
                UnityEngine.Object.Destroy(_battleObjectsBase.gameObject);
            }
        }

        /// <summary>
        /// Sets up a new battle: names, turn label and turn visualizer, a chosen or random
        /// background, a fresh root with grid and drop circle, empty per-slot arrays, every target
        /// marker, and finally both heroes. It must run before any event is processed or any
        /// targeting method is called.
        /// </summary>
        public void InitializeBattle(int player1HeroId, int player2HeroId, bool player2HeroIsUnit,
            string player1Name, string player2Name, TMP_Text player1NameText, TMP_Text player2NameText, 
            TextMeshProUGUI turnNumberText, TurnVisualizer turnVisualizer, bool player1Turn, 
            bool hotSeatMode = false, string backgroundName = "")
        {
            // A fresh container each battle, so the subscriptions disposed by DestroyAll do not
            // carry over.
            _compositeDisposable = new CompositeDisposable();
            player1NameText.text = player1Name;
            if (BattleConfig.tutroialBattle || BattleConfig.campaignBattle)
            {
                // Tutorial and campaign opponent names are treated as localization keys, falling
                // back to the raw name when no translation is returned.
                player2NameText.text = Lean.Localization.LeanLocalization.GetTranslationText(player2Name) ?? player2Name;
            } else
            {
                player2NameText.text = player2Name;
            }

            _turnNumberText = turnNumberText;
            _turnNumberText.text = (Lean.Localization.LeanLocalization.GetTranslationText("Turn") ?? "Turn") + " 1";
            _turnVisualizer = turnVisualizer;
            _turnVisualizer.Init(player1Turn);
            _player1TurnFirst = player1Turn;
            _hotSeatMode = hotSeatMode;

            // An empty or unknown background name is replaced by a random key.
            // UnityEngine.Random.Range with int arguments excludes the maximum, so rnd is from 0
            // to Count - 1, and the loop picks the key at that position in enumeration order. For
            // example, Count 3 and rnd 2 select the third key.
            if (string.IsNullOrEmpty(backgroundName) ||
                (!BattleVisualizationHelper.BaskgroundResourcesPaths.ContainsKey(backgroundName)))
            {
                int rnd = UnityEngine.Random.Range(0, BattleVisualizationHelper.BaskgroundResourcesPaths.Count);
                foreach (var bgName in BattleVisualizationHelper.BaskgroundResourcesPaths.Keys)
                {
                    if (rnd == 0)
                    {
                        backgroundName = bgName;
                        break;
                    }

                    rnd--;
                }
            }

            // Resets the popup flag so that units and heroes created from now on are queued for
            // the start popup.
            _onStartPopupDone = false;
            this.backgroundName = backgroundName;

            // A new root transform per battle; almost every battle object is parented here so
            // DestroyAll can remove them together.
            _battleObjectsBase = new GameObject("BattleObjectsBase").transform;

            _background = UnityEngine.Object.Instantiate(Resources.Load(
                BattleVisualizationHelper.BaskgroundResourcesPaths[backgroundName]), _backgroundObjectBase) as GameObject;
            // The background, grid and drop circle get z values of 8, 6 and -3, which orders them
            // in depth.
            _background.transform.position = new Vector3(_background.transform.position.x,
                _background.transform.position.y, 8f);

            var grid = UnityEngine.Object.Instantiate(
                Resources.Load(BattleVisualizationHelper.OtherResourcesPaths["BattlefieldGrid"]), _battleObjectsBase) as GameObject;
            grid.transform.position = new Vector3(grid.transform.position.x, grid.transform.position.y, 6f);


            _spellTargetBigCircle = UnityEngine.Object.Instantiate(
                Resources.Load(BattleVisualizationHelper.OtherResourcesPaths["SpellTargetBigCircle"]), _battleObjectsBase) as GameObject;
            _spellTargetBigCircle.transform.position = new Vector3(grid.transform.position.x, grid.transform.position.y, -3f);
            _spellTargetBigCircle.GetComponentInChildren<TextMeshPro>().text =
                Lean.Localization.LeanLocalization.GetTranslationText("Drop the spell here") ?? "Drop the spell here";


            // Twelve slots for 4 rows by 3 columns per side; entries stay null until SetUnit or
            // SetRune fills them.
            _player1Units = new UnitVisualizationController[12];
            _player2Units = new UnitVisualizationController[12];
            _player1Runes = new RuneVisualizationController[12];
            _player2Runes = new RuneVisualizationController[12];

            _player1TargetsMelee = new TargetVisualizationController[12];
            _player1TargetsRanged = new TargetVisualizationController[12];
            _player1TargetsBuilding = new TargetVisualizationController[12];
            _player1SpellTargets = new TargetVisualizationController[12];
            _player2TargetsMelee = new TargetVisualizationController[12];
            _player2TargetsRanged = new TargetVisualizationController[12];
            _player2TargetsBuilding = new TargetVisualizationController[12];
            _player2SpellTargets = new TargetVisualizationController[12];

            // Creates markers for every slot on both sides. Melee markers go only in columns 0 and
            // 1, and ranged markers only in columns 1 and 2; building and spell markers go in all
            // three. Each is scaled for its row, turned off and tagged with its side and position,
            // so handlers can tell where it belongs.
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    var tempFieldPositionObj = new FieldPosition(row, column);
                    if (column != 2)
                    {
                        var meleeTarget1 = (UnityEngine.Object.Instantiate(Resources.Load(
                                    BattleVisualizationHelper.OtherResourcesPaths["BattlefieldTargetMelee"]),
                                    BattleVisualizationHelper.GetUnitPosition(true, tempFieldPositionObj, 1),
                                    Quaternion.identity, _battleObjectsBase) as GameObject).GetComponentInChildren<TargetVisualizationController>();
                        meleeTarget1.gameObject.transform.localScale *= GetUnitScale(row);
                        meleeTarget1.TurnOff();
                        meleeTarget1.firstPlayerSide = true;
                        meleeTarget1.position = tempFieldPositionObj;
                        
                        _player1TargetsMelee[row * 3 + column] = meleeTarget1;

                        var meleeTarget2 = (UnityEngine.Object.Instantiate(Resources.Load(
                                    BattleVisualizationHelper.OtherResourcesPaths["BattlefieldTargetMelee"]),
                                    BattleVisualizationHelper.GetUnitPosition(false, tempFieldPositionObj, 1),
                                    Quaternion.identity, _battleObjectsBase) as GameObject).GetComponentInChildren<TargetVisualizationController>();
                        meleeTarget2.gameObject.transform.localScale *= GetUnitScale(row);
                        meleeTarget2.TurnOff();
                        meleeTarget2.firstPlayerSide = false;
                        meleeTarget2.position = tempFieldPositionObj;
                        _player2TargetsMelee[row * 3 + column] = meleeTarget2;
                    }
                    if (column != 0)
                    {
                        var rangedTarget1 = (UnityEngine.Object.Instantiate(Resources.Load(
                                    BattleVisualizationHelper.OtherResourcesPaths["BattlefieldTargetRanged"]),
                                    BattleVisualizationHelper.GetUnitPosition(true, tempFieldPositionObj, 1),
                                    Quaternion.identity, _battleObjectsBase) as GameObject).GetComponentInChildren<TargetVisualizationController>();
                        rangedTarget1.gameObject.transform.localScale *= GetUnitScale(row);
                        rangedTarget1.TurnOff();
                        rangedTarget1.firstPlayerSide = true;
                        rangedTarget1.position = tempFieldPositionObj;
                        _player1TargetsRanged[row * 3 + column] = rangedTarget1;

                        var rangedTarget2 = (UnityEngine.Object.Instantiate(Resources.Load(
                                    BattleVisualizationHelper.OtherResourcesPaths["BattlefieldTargetRanged"]),
                                    BattleVisualizationHelper.GetUnitPosition(false, tempFieldPositionObj, 1),
                                    Quaternion.identity, _battleObjectsBase) as GameObject).GetComponentInChildren<TargetVisualizationController>();
                        rangedTarget2.gameObject.transform.localScale *= GetUnitScale(row);
                        rangedTarget2.TurnOff();
                        rangedTarget2.firstPlayerSide = false;
                        rangedTarget2.position = tempFieldPositionObj;
                        _player2TargetsRanged[row * 3 + column] = rangedTarget2;
                    }

                    var buildingTarget1 = (UnityEngine.Object.Instantiate(Resources.Load(
                                    BattleVisualizationHelper.OtherResourcesPaths["BattlefieldTargetBuilding"]),
                                    BattleVisualizationHelper.GetUnitPosition(true, tempFieldPositionObj, 1),
                                    Quaternion.identity, _battleObjectsBase) as GameObject).GetComponentInChildren<TargetVisualizationController>();
                    buildingTarget1.gameObject.transform.localScale *= GetUnitScale(row);
                    buildingTarget1.TurnOff();
                    buildingTarget1.firstPlayerSide = true;
                    buildingTarget1.position = tempFieldPositionObj;
                    _player1TargetsBuilding[row * 3 + column] = buildingTarget1;
                    
                    var buildingTarget2 = (UnityEngine.Object.Instantiate(Resources.Load(
                                    BattleVisualizationHelper.OtherResourcesPaths["BattlefieldTargetBuilding"]),
                                    BattleVisualizationHelper.GetUnitPosition(false, tempFieldPositionObj, 1),
                                    Quaternion.identity, _battleObjectsBase) as GameObject).GetComponentInChildren<TargetVisualizationController>();
                    buildingTarget2.gameObject.transform.localScale *= GetUnitScale(row);
                    buildingTarget2.TurnOff();
                    buildingTarget2.firstPlayerSide = false;
                    buildingTarget2.position = tempFieldPositionObj;
                    _player2TargetsBuilding[row * 3 + column] = buildingTarget2;

                    var spellTarget1 = (UnityEngine.Object.Instantiate(Resources.Load(
                                    BattleVisualizationHelper.OtherResourcesPaths["SpellTarget"]),
                                    BattleVisualizationHelper.GetUnitPosition(true, tempFieldPositionObj, 1),
                                    Quaternion.identity, _battleObjectsBase) as GameObject).GetComponentInChildren<TargetVisualizationController>();
                    spellTarget1.gameObject.transform.localScale *= GetUnitScale(row);
                    spellTarget1.TurnOff();
                    spellTarget1.firstPlayerSide = true;
                    spellTarget1.position = tempFieldPositionObj;
                    _player1SpellTargets[row * 3 + column] = spellTarget1;

                    var spellTarget2 = (UnityEngine.Object.Instantiate(Resources.Load(
                                    BattleVisualizationHelper.OtherResourcesPaths["SpellTarget"]),
                                    BattleVisualizationHelper.GetUnitPosition(false, tempFieldPositionObj, 1),
                                    Quaternion.identity, _battleObjectsBase) as GameObject).GetComponentInChildren<TargetVisualizationController>();
                    spellTarget2.gameObject.transform.localScale *= GetUnitScale(row);
                    spellTarget2.TurnOff();
                    spellTarget2.firstPlayerSide = false;
                    spellTarget2.position = tempFieldPositionObj;
                    _player2SpellTargets[row * 3 + column] = spellTarget2;
                }
            }

            // Heroes come last, after the popup flag is reset, so they join the popup list. Player
            // 1's hero is always loaded from hero resources, and only player 2's can be a unit.
            SetHero(player1HeroId, true, false);
            SetHero(player2HeroId, false, player2HeroIsUnit);
        }

        /// <summary>
        /// Gives the camera easing the distance between half the background sprite's height and the
        /// camera's orthographic size. For example, a background 20 units tall with size 5 gives 10
        /// - 5 = 5. It needs the background created by InitializeBattle, carrying a SpriteRenderer.
        /// </summary>
        public void InitCameraMovement()
        {
            var backgroundHalfHeight = _background.GetComponent<SpriteRenderer>().bounds.size.y / 2;
            var initialCameraOrthSize = Camera.main.orthographicSize;
            Camera.main.GetComponent<CameraEasingMovement>().SetStartingEase(backgroundHalfHeight - initialCameraOrthSize);
        }

        /// <summary>
        /// Forwards to player 1's hero only.
        /// </summary>
        public void ShowFiveSecTimer()//for player
        {
            GetHero(true).ShowFiveSecTimer();
        }

        /// <summary>
        /// Hides the timer on player 1's hero only.
        /// </summary>
        public void HideFiveSecTimer()//for player
        {
            GetHero(true).HideFiveSecTimer();
        }
        /// <summary>
        /// Used both as seconds per unit of movement distance and as the row scale step in
        /// GetUnitScale and GetRuneScale.
        /// </summary>
        public const float SIMPLE_MOVE_TIME = 0.1f;
        /// <summary>
        /// Seconds of the SimulateBotThinking pause outside hot-seat mode.
        /// </summary>
        public const double BOT_THINKING_TIME = 2;
        /// <summary>
        /// Seconds waited after HeroPlaysCard and after the delayed UnitUsesAbility branch.
        /// </summary>
        public const double HERO_SPELL_ANIMATION_WAITING_TIME = 0.5d;

        public const float SPAWN_ANIMATION_TIME = 0.6f;
        /// <summary>
        /// Also the default animationWaitingFactor, which is why top-level UnitDamaged events take
        /// the timed branch.
        /// </summary>
        public const float DAMAGE_ANIMATION_WAITING_TIME = 0.3f;
        /// <summary>
        /// Seconds waited after UnitDies at top level and after every HeroDies.
        /// </summary>
        public const float DEATH_ANIMATION_WAITING_TIME = 0.3f;

        /// <summary>
        /// Delay before move, attack and ability animations when _highSpeed is false; high speed
        /// uses 0.
        /// </summary>
        private const int LOW_SPEED_ANIMATIONS_DELAY_MILLISECONDS = 100;
        private const float UnitAsHeroOffset = 0.41f;

        /// <summary>
        /// Holds the death and ability animation subscriptions so DestroyAll can cancel callbacks
        /// that would otherwise touch destroyed objects.
        /// </summary>
        private CompositeDisposable _compositeDisposable;

        private GameObject _background;
        
        /// <summary>
        /// Records the background actually used, including a randomly picked one.
        /// </summary>
        public string backgroundName = string.Empty;
        public const int MAX_LAYER_INDEX = 2;

        bool _player1TurnFirst;
        bool _hotSeatMode;
        /// <summary>
        /// Shared animation speed flag, read by the event handlers for delays and pushed to every
        /// controller.
        /// </summary>
        bool _highSpeed;
        
        /// <summary>
        /// Parent of nearly every battle object; destroying it in DestroyAll removes them all.
        /// </summary>
        Transform _battleObjectsBase;
        Transform _backgroundObjectBase;
        UnitVisualizationController _player1Hero;
        UnitVisualizationController _player2Hero;
        /// <summary>
        /// Units per slot, indexed row * 3 + column; null marks an empty slot.
        /// </summary>
        UnitVisualizationController[] _player1Units;
        UnitVisualizationController[] _player2Units;

        /// <summary>
        /// Per-slot target markers. The melee arrays are null in column 2 and the ranged arrays
        /// null in column 0, while the building and spell arrays are filled in every slot.
        /// </summary>
        TargetVisualizationController[] _player1TargetsMelee;
        TargetVisualizationController[] _player1TargetsRanged;
        TargetVisualizationController[] _player1TargetsBuilding;
        TargetVisualizationController[] _player1SpellTargets;
        TargetVisualizationController[] _player2TargetsMelee;
        TargetVisualizationController[] _player2TargetsRanged;
        TargetVisualizationController[] _player2TargetsBuilding;
        TargetVisualizationController[] _player2SpellTargets;

        /// <summary>
        /// Runes per slot, set by SetRune and cleared by DeleteRune.
        /// </summary>
        RuneVisualizationController[] _player1Runes;
        RuneVisualizationController[] _player2Runes;

        TextMeshProUGUI _turnNumberText;
        TurnVisualizer _turnVisualizer;

        GameObject _spellTargetBigCircle;

        /// <summary>
        /// False from InitializeBattle until GetStartingPopupObjects runs; while false, spawned
        /// units and heroes are queued and hidden.
        /// </summary>
        bool _onStartPopupDone;
        List<UnitVisualizationController> _unitsToStartPopup = new List<UnitVisualizationController>();

        /// <summary>
        /// Ends the start popup phase and hands over the queued controllers, emptying the queue. A
        /// second call returns an empty array, and later spawns are not queued until the next
        /// InitializeBattle.
        /// </summary>
        public UnitVisualizationController[] GetStartingPopupObjects()
        {
            _onStartPopupDone = true;
            var result = _unitsToStartPopup.ToArray();
            _unitsToStartPopup.Clear();
            return result;
        }
    }
}
