/*
 * Serializable settings for one projectile: its object, trajectory and start position, which
 * defaults to the origin.
 */
using System;
using UnityEngine;

namespace Cards.Visualization
{
    [Serializable]
    public class ProjectileData
    {
        public GameObject projectileObject;
        public ProjectileTrajectory trajectory;
        public Vector3 projectileStartPos = Vector3.zero;
    }
}
