/*
 * Records battle events both as a flat log and as optional grouped sequences. Each BattleLogEvent
 * carries a type, up to three integers, a string, the owning side, and source and target board
 * positions. Passing a BattleLogEventSequence to the event constructor appends the event to that
 * sequence during construction. BattleLogging holds the flat list, and its copy constructor shares
 * that list rather than duplicating it.
 */
using System.Collections.Generic;

namespace Cards.Model
{
    [System.Serializable]
    public struct FieldPosition
    {
        public FieldPosition(int row, int column)
        {
            this.row = row;
            this.column = column;
        }

        public int row;
        public int column;

        //Value Equals
        public static bool ValueEqual(FieldPosition pos1, FieldPosition pos2)
        {
            return pos1.column == pos2.column && pos1.row == pos2.row;
        }

        //Null object
        public static FieldPosition NullObject => new FieldPosition(-1, -1);

        /// <summary>
        /// Determines whether a FieldPosition is null (negative)
        /// </summary>
        public static bool IsNullObject(FieldPosition position)
        {
            // Both coordinates must be negative. (-1,-1) from NullObject qualifies, while (-1,3)
            // or the default (0,0) does not.
            return position.row < 0 && position.column < 0;
        }

        public override string ToString()
        {
            return string.Format("({0},{1})", row, column);
        }
    }

    public class BattleLogEventSequence
    {
        public List<BattleLogEvent> sequence;
        public bool sequenceProcessed;

        public BattleLogEventSequence()
        {
            sequence = new List<BattleLogEvent>();
            sequenceProcessed = false;
        }
    }

    public class BattleLogEvent
    {
        public BattleEventType battleEventType;
        public int numericValue;
        public int secondNumericValue;
        public int thirdNumericValue;
        public bool controlledByPlayer1;
        public FieldPosition sourcePos;
        public FieldPosition targetPos;
        public BattleLogEventSequence eventSequence;
        public string stringValue;

        /// <summary>
        /// The position parameters default to new FieldPosition(), which is (0,0), not NullObject.
        /// Events built without positions therefore report row 0, column 0, and IsNullObject
        /// returns false for them.
        /// </summary>
        public BattleLogEvent(BattleEventType battleEventType, int numericValue, bool controlledByPlayer1,
            FieldPosition sourceUnitPos = new FieldPosition(),
            FieldPosition targetUnitPos = new FieldPosition(),
            int secondNumericValue = 0,
            int thirdNumericValue = 0,
            BattleLogEventSequence eventSequence = null,
            string stringValue = "")
        {
            this.battleEventType = battleEventType;
            this.numericValue = numericValue;
            this.controlledByPlayer1 = controlledByPlayer1;
            this.secondNumericValue = secondNumericValue;
            this.thirdNumericValue = thirdNumericValue;
            sourcePos = sourceUnitPos;
            targetPos = targetUnitPos;
            this.eventSequence = eventSequence;
            // The event registers itself here, so sequences fill in creation order and no separate
            // add call is needed. A null sequence leaves the event standalone.
            if (eventSequence != null)
                eventSequence.sequence.Add(this);
            this.stringValue = stringValue;
        }

        public static bool HaveSameTargets(BattleLogEvent logEvent1, BattleLogEvent logEvent2)
        {
            return logEvent1.controlledByPlayer1 == logEvent2.controlledByPlayer1 &&
                   FieldPosition.ValueEqual(logEvent1.sourcePos, logEvent2.sourcePos);
        }
    }

    public class BattleLogging
    {
        public List<BattleLogEvent> Logs;

        public BattleLogging()
        {
            Logs = new List<BattleLogEvent>();
        }

        public BattleLogging(BattleLogging other)
        {
            // This assigns the same list instance, so AddLog or ClearLogs on either object affects
            // both.
            Logs = other.Logs;
        }

        public void AddLog(BattleLogEvent logEvent)
        {
            Logs.Add(logEvent);
        }

        public void ClearLogs()
        {
            Logs.Clear();
        }
    }
}
