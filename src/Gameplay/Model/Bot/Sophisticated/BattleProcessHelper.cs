/*
 * Estimates what one board row's attack would do for the bot. It walks the attacking side's three
 * columns and lets each unit strike the first living enemy in the same row, on the side opposite
 * model.player1Turn. Damage with no enemy left to take it is added to the hero total. A static
 * per-column array holds the damage dealt to each enemy column during one row's simulation; only
 * ProcessAttackForSingleLine resets it, which is why the private per-unit step is reached only
 * through it. Killed units go into a caller-owned list that LineIsFreeAfterAttack reads
 * afterwards. The other methods scan the 4×3 grid through GameModel.GetUnit and
 * GameModel.CanUnitBePlaced to count units or free cells, or to find a cell where a unit can
 * attack.
 */
using Cards.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gameplay.Model.Bot.Sophisticated
{
    /// <summary>
    /// Simple helper class to simulate battle with support
    /// </summary>
    public static class BattleProcessHelper
    {
        /// <summary>
        /// Damage summed per enemy column (index 0–2) within one row's simulation. A value of -1
        /// means that column's enemy has not been struck yet, and this decides whether Divine
        /// Shield still applies. Being static, it is shared by every call and reused rather than
        /// reallocated.
        /// </summary>
        private static int[] _damageAmount;
        /// <summary>
        /// Simulates damage application from player1Units for passed <paramref name="lineNumber"/>. 
        /// </summary>
        public static void ProcessAttackForSingleLine(GameModel model,
            bool player1UnitsAttack,
            int lineNumber,
            ref List<UnitInfo> killedUnits,
            ref int damageToHero
        )
        {
            // Kills are added to the caller's list, so calls for several lines gather them all.
            if (_damageAmount == null)
            {
                _damageAmount = new int[3];
            }
            // Reset to -1 for each row, so damage from a previous row never carries into this one.
            for (int i = 0; i < _damageAmount.Length; i++)
            {
                _damageAmount[i] = -1;
            }

            UnitInfo unit = null;
            // Attackers act in column order 0, 1, 2, so an earlier column's kills are already in
            // killedUnits when a later column picks its target.
            for (int unitColumn = 0; unitColumn < 3; unitColumn++)
            {
                FieldPosition unitPos = new FieldPosition(lineNumber, unitColumn);
                unit = GameModel.GetUnit(model, player1UnitsAttack, unitPos);
                if (unit != null)
                {
                    ProcessAttackForSingleUnit(model, unitPos, unit, ref damageToHero, ref killedUnits);
                }
            }
        }

        private static void ProcessAttackForSingleUnit(GameModel model,
            FieldPosition unitPos,
            UnitInfo unit,
            ref int damageToHero,
            ref List<UnitInfo> killedUnits)
        {
            UnitAbility abilityForAdditionalStrikes = UnitInfo.GetAbility(unit, UnitAbilityType.AdditionalStrike);
            // There is at most one extra strike: any AdditionalStrike with a positive value gives
            // exactly two strikes, whatever the number is.
            int attacksCount = 1;
            if (abilityForAdditionalStrikes != null && abilityForAdditionalStrikes.numericValue > 0)
            {
                attacksCount += 1;
            }
            for (int attackNum = 0; attackNum < attacksCount; attackNum++)
            {
                // Checked before every strike; a missing, dead or building attacker drops all of
                // its remaining strikes.
                if (unit == null)
                {
                    return;
                }
                if (unit.currentHp <= 0)
                {
                    return;
                }
                if (unit.combatType == UnitCombatType.Building)
                {
                    return;
                }
                // The target search starts at column 0 of the attacker's own row.
                FieldPosition unitAttackPos = new FieldPosition(unitPos.row, 0);
                int damage = unit.baseAttack;
                UnitAbility attackBonusAbility = UnitInfo.GetAbility(unit, UnitAbilityType.AttackBonus);
                if (attackBonusAbility != null)
                {
                    damage += attackBonusAbility.numericValue;
                }
                // A non-positive attack ends the unit's whole turn rather than striking for zero.
                if (damage <= 0)
                {
                    damage = 0;
                    return;
                }
                // A melee unit outside column 0 strikes only if column 0 of its row, on the side
                // given by model.player1Turn, is empty.
                if (unitPos.column != 0
                    && unit.combatType == UnitCombatType.Melee
                    && GameModel.GetUnit(model, model.player1Turn, new FieldPosition(unitPos.row, 0)) != null) // Not simulating units movement forward
                {
                    return;
                }

                UnitInfo enemyUnit = null;
                // Scans columns 0..2 for the first enemy that is not already killed. The column is
                // advanced after each read, so it ends one past the unit found, or at 3 when none
                // is left. Example: column 0 holds a killed unit and column 1 a live one; reads at
                // 0 and 1 leave the column at 2, and the decrement below points it back to 1.
                while ((enemyUnit == null
                    || killedUnits.Contains(enemyUnit))
                    && unitAttackPos.column < 3)
                {
                    enemyUnit = GameModel.GetUnit(model, !model.player1Turn, unitAttackPos);
                    unitAttackPos.column += 1;
                }
                unitAttackPos.column -= 1; // Because we have incremented it for next attack
                if (enemyUnit == null || killedUnits.Contains(enemyUnit))
                {
                    // A row with no surviving enemy sends the full strike to the hero.
                    damageToHero += damage;
                    continue;
                }
                // Divine Shield cancels a strike only on the first hit an enemy column takes in
                // this row; later hits land normally.
                UnitAbility divineShield = UnitInfo.GetAbility(enemyUnit, UnitAbilityType.DivineShield);
                if (_damageAmount[unitAttackPos.column] >= 0) // That means unit was already attacked
                {
                    divineShield = null; // We will not check for Devine shield if it was attacked
                }
                if (_damageAmount[unitAttackPos.column] < 0) // Set sum on single attack
                {
                    _damageAmount[unitAttackPos.column] = 0;
                }

                // Block lowers each strike separately, and the result is then clamped at zero.
                UnitAbility block = UnitInfo.GetAbility(enemyUnit, UnitAbilityType.Block);
                if (block != null)
                {
                    damage -= block.numericValue;
                }
                if (divineShield != null)
                {
                    damage = 0;
                }
                if (damage < 0)
                {
                    damage = 0;
                }
                // A kill is judged on accumulated damage, so several weak strikes from different
                // attackers can add up. Example: an enemy with 6 HP and Block 1, hit by an
                // attacker with 4 attack and an extra strike, takes 3 and then 3, reaching 6, so
                // it is added. Later searches skip it and spill onto the next enemy or the hero.
                _damageAmount[unitAttackPos.column] += damage;
                if (_damageAmount[unitAttackPos.column] >= enemyUnit.currentHp)
                {
                    killedUnits.Add(enemyUnit);
                }
            }
        }

        /// <summary>
        /// True when the row on the given side is empty or every unit in it is in killedUnits. It
        /// reads the list filled by ProcessAttackForSingleLine.
        /// </summary>
        public static bool LineIsFreeAfterAttack(GameModel model,
            bool player1Line,
            int lineNumber,
            List<UnitInfo> killedUnits
        )
        {
            for (int unitColumn = 0; unitColumn < 3; unitColumn++)
            {
                FieldPosition unitPos = new FieldPosition(lineNumber, unitColumn);
                var unit = GameModel.GetUnit(model, player1Line, unitPos);
                if (unit != null
                    && !killedUnits.Contains(unit))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts the occupied cells among the row's three columns, giving a result from 0 to 3.
        /// </summary>
        public static int GetUnitsCountInLine(GameModel model,
           bool player1Units,
           int lineNumber
       )
        {
            int count = 0;
            for (int unitColumn = 0; unitColumn < 3; unitColumn++)
            {
                FieldPosition unitPos = new FieldPosition(lineNumber, unitColumn);
                var unit = GameModel.GetUnit(model, player1Units, unitPos);
                if(unit != null)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// True if at least one column of the row accepts a unit of this combat type, as judged by
        /// GameModel.CanUnitBePlaced.
        /// </summary>
        public static bool CanUnitBePlacedToLine(GameModel model,
           bool player1Unit,
           UnitCombatType unitCombatType,
           int lineNumber
       )
        {
            for (int unitColumn = 0; unitColumn < 3; unitColumn++)
            {
                FieldPosition unitPos = new FieldPosition(lineNumber, unitColumn);
                bool canBeplaced = GameModel.CanUnitBePlaced(model, unitCombatType, unitPos, player1Unit);
                if (canBeplaced)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ranged units can always attack and buildings never can. Any other type can attack from
        /// column 0 or 2, and from column 1 only when column 0 of that row on its own side is
        /// empty.
        /// </summary>
        public static bool CanChosenUnitAttack(GameModel model,
            UnitInfo unit,
            FieldPosition position,
            bool player1Unit = false
        )
        {
            if (unit.combatType == UnitCombatType.Ranged)
            {
                return true;
            }
            if (unit.combatType == UnitCombatType.Building)
            {
                return false;
            }
            if (position.column != 1)
            {
                return true;
            }
            if (GameModel.GetUnit(model, player1Unit, new FieldPosition(position.row, 0)) == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries columns 0, 1 and 2 and returns true at the first cell where the unit can be placed
        /// and can attack, with that cell in position. On false, position holds the last cell tried
        /// (column 2 of the row), not NullObject, because the loop overwrites it.
        /// </summary>
        public static bool CanChosenUnitBePlacedAndAttack(
            GameModel model,
           UnitInfo unit,
           int lineNumber,
           out FieldPosition position,
           bool player1Unit = false
       )
        {
            position = FieldPosition.NullObject;
            for (int unitColumn = 0; unitColumn < 3; unitColumn++)
            {
                position = new FieldPosition(lineNumber, unitColumn);
                bool canBeplaced = GameModel.CanUnitBePlaced(model, unit.combatType, position, player1Unit);
                if (canBeplaced && CanChosenUnitAttack(model, unit, position, player1Unit))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Visits all 12 cells row by row, columns 0 to 2 within each row, and calls the action
        /// only for occupied cells.
        /// </summary>
        public static void DoForEachUnit(GameModel model,
           bool player1Units,
           Action<UnitInfo, FieldPosition> action)
        {
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    FieldPosition pos = new FieldPosition(row, column);
                    UnitInfo unit = GameModel.GetUnit(model, player1Units, pos);
                    if (unit != null)
                    {
                        action(unit, pos);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the side's units that satisfy the predicate; empty cells never reach the
        /// predicate.
        /// </summary>
        public static int GetUnitsCount(GameModel model,
          bool player1Units,
          Func<UnitInfo, bool> predicate
        )
        {
            int count = 0;
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    FieldPosition pos = new FieldPosition(row, column);
                    UnitInfo unit = GameModel.GetUnit(model, player1Units, pos);
                    if (unit != null && predicate(unit))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts how many of the 12 cells GameModel.CanUnitBePlaced accepts for this combat type
        /// on the given side.
        /// </summary>
        public static int GetFreePlacesCount(GameModel model,
          bool player1Places, UnitCombatType combatType
        )
        {
            int count = 0;
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    FieldPosition pos = new FieldPosition(row, column);
                    if (GameModel.CanUnitBePlaced(model, combatType, pos, player1Places))
                    {
                        count++;
                    }
                }
            }
            return count;
        }
    }
}
