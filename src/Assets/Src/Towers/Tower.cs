using System.Collections.Generic;
using System.Linq;
using Assets.Src.Mobs;
using UnityEngine;

namespace Assets.Src.Towers
{
    /// <summary>
    /// A placeable occupant that shoots projectiles at the creatures within its range.
    /// </summary>
    public class Tower : TileOccupant
    {
        public ScriptableTower towerSpecifications;

        /// <summary>
        /// When set, the tower's animator is left alone instead of following the fire rate.
        /// </summary>
        public bool fixedFireRate;

        public GameObject projectilePrefab;

        public Transform projectileStartPosition;

        /// <summary>
        /// Active creatures within towerSpecifications.range of the tower's position.
        /// </summary>
        public IEnumerable<Creature> creaturesInRange => FindObjectsOfType<Creature>()
            .Where(c => Vector2.Distance(c.transform.position, transform.position) <= towerSpecifications.range);

        public bool CanFire()
        {
            return IsPlaced && creaturesInRange.Any();
        }
    }
}
