// Stand-in for UniRx's Unit: the value of an observable that only tells that something happened.
using System;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static Unit Default { get { return default(Unit); } }

        public bool Equals(Unit other) { return true; }
        public override bool Equals(object obj) { return obj is Unit; }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return "()"; }

        public static bool operator ==(Unit first, Unit second) { return true; }
        public static bool operator !=(Unit first, Unit second) { return false; }
    }

    /// <summary>How a frame-counting operator counts (UniRx's FrameCountType); every kind counts the frame loop's frames here.</summary>
    public enum FrameCountType
    {
        Update,
        FixedUpdate,
        EndOfFrame,
    }
}
