using System.Linq;
using Assets.Src.Weapons;
using UnityEngine;

namespace Assets.Src.Towers
{
    /// <summary>
    /// A tower whose animated child shoots: the child's animation event is forwarded to FireProjectile.
    /// </summary>
    public class Arrow : Tower
    {
        private Animator animator;

        protected void Awake()
        {
            base.Awake();
            this.animator = GetComponentsInChildren<Animator>().First();
        }

        protected void Update()
        {
            base.Update();
            if (this.fixedFireRate)
                return;

            this.animator.SetBool("IsShooting", this.CanFire());
            this.animator.speed = this.towerSpecifications.fireRate;
        }

        /// <summary>
        /// Shoots at the creature in range that is nearest its goal; nothing when none is in range.
        /// </summary>
        public void FireProjectile()
        {
            var target = this.creaturesInRange.OrderBy(c => c.DistanceToTarget).FirstOrDefault();
            if (target == null)
                return;

            var arrow = PoolManager.GetObject(this.projectilePrefab).GetComponent<Projectile>();
            arrow.SetTarget(this.projectileStartPosition.position, (target.transform, target.GetCenterOffset(), target));
            arrow.damage = this.towerSpecifications.damage;
        }
    }
}
