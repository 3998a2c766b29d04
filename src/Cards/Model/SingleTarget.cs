/*
 * A value type that names one thing on the board: a hero or a unit of either player, together with
 * its field position.
 */
using UnityEngine;

namespace Cards.Model
{
    public struct SingleTarget
    {
        public bool belongsToPlayer1;
        public bool isHero;
        public bool isUnit;
        public FieldPosition position;

        public SingleTarget(bool belongsToPlayer1, bool hero, bool isUnit, FieldPosition position)
        {
            this.belongsToPlayer1 = belongsToPlayer1;
            this.isHero = hero;
            this.isUnit = isUnit;
            this.position = position;
        }

        /// <summary>
        /// Neither hero nor unit, at the null field position. IsNullObject ignores
        /// belongsToPlayer1, so this value counts as null for either side.
        /// </summary>
        public static SingleTarget NullObject
        {
            get
            {
                return new SingleTarget(true, false, false, FieldPosition.NullObject);
            }
        }

        public static bool IsNullObject(SingleTarget singleTarget)
        {
            return !singleTarget.isHero && !singleTarget.isUnit && FieldPosition.IsNullObject(singleTarget.position);
        }

        /// <summary>
        /// Compares field by field, with positions matched on row and column only.
        /// </summary>
        public static bool ValueEqual(SingleTarget target1, SingleTarget target2)
        {
            if (target1.belongsToPlayer1 != target2.belongsToPlayer1)
                return false;

            if (target1.isHero != target2.isHero)
                return false;

            if (target1.isUnit != target2.isUnit)
                return false;

            if (target1.position.row != target2.position.row || target1.position.column != target2.position.column)
                return false;

            return true;
        }
    }
}
