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

        /// <summary>
        /// Shoots while the tower can fire, unless its fire rate is fixed.
        /// </summary>
        protected void UpdateShootingAnimation(Animator animator)
        {
            if (this.fixedFireRate)
                return;

            animator.SetBool("IsShooting", this.CanFire());
            // The animator plays at the fire-rate multiplier, so a fireRate of 2 runs the shooting
            // animation twice as fast.
            animator.speed = this.towerSpecifications.fireRate;
        }

        /// <summary>
        /// Fires a projectile from the pool at the creature in range that is nearest its goal.
        /// </summary>
        protected void FireAtNearestCreature()
        {
            // Targets the creature with the smallest DistanceToTarget; with nothing in range there is
            // no target and nothing is fired.
            var targetEnemy = this.creaturesInRange.OrderBy(c => c.DistanceToTarget).FirstOrDefault();
            if (targetEnemy == null)
                return;

            var newProjectile = PoolManager.GetObject(this.projectilePrefab)
                                      .GetComponent<Assets.Src.Weapons.Projectile>();
            newProjectile.SetTarget(this.projectileStartPosition.position,
                (targetEnemy.transform, targetEnemy.GetCenterOffset(), targetEnemy));
            newProjectile.damage = this.towerSpecifications.damage;
        }
    }
}
