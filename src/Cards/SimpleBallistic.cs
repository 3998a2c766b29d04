/*
 * Returns a launch velocity aimed at the target and tilted up by angle degrees, with a speed from
 * the range formula sqrt(d·g/sin 2θ). For example, d=10, g=9.81 and 45° give about 9.9.
 */
using UnityEngine;

namespace Cards
{
    public class SimpleBallistic
    {
        public static Vector3 GetBallisticVelocity(Vector3 projectilePos, Vector3 targetPos, float angle, float gravityScale = 1)
        {
            var xDiff = targetPos - projectilePos;

            var xDiffMag = xDiff.magnitude;
            var angleRad = (angle) * Mathf.Deg2Rad;
            xDiff.y = xDiffMag * Mathf.Tan(angleRad);

            var v = Mathf.Sqrt((xDiffMag * Physics.gravity.magnitude * gravityScale) / Mathf.Sin(2 * angleRad));
            var retVal = v * xDiff.normalized;

            return retVal;
        }
    }
}
