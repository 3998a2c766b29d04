/*
 * Serializable setting for a unit's special animation and how far into the clip it ends.
 */
using System;

namespace Cards.Visualization
{
    [Serializable]
    public class UnitSpecialAnimationData
    {
        public UnitAnimationState animationState;
        public float clipEnding = 1f; //0 -start, 1 -end
    }
}
