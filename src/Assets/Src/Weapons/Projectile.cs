using UnityEngine;

namespace Assets.Src.Weapons
{
    /// <summary>
    /// Flies at its target; on arrival it damages the target once and goes back to the pool.
    /// </summary>
    public class Projectile : PoolObject
    {
        public float damage;
        public float speed = 10;

        public (Transform transform, Vector3 centerOffset, IDamagable idamagable) target;

        public Vector3 TargetPosition => this.target.transform.position + this.target.centerOffset;

        protected virtual void Awake()
        {
            OnReactivated += InitializeProjectile;
            InitializeProjectile();
        }

        /// <summary>
        /// Runs again each time the projectile is handed out by the pool.
        /// </summary>
        protected virtual void InitializeProjectile()
        {
            this.target = default;
        }

        public virtual void SetTarget(Vector3 startPosition, (Transform transform, Vector3 centerOffset, IDamagable idamagable) target)
        {
            this.transform.position = startPosition;
            this.target = target;
        }

        private void Update()
        {
            if (this.target.transform == null)
                return;

            MoveTowardsTarget();

            // Within one frame's flight of the target counts as a hit.
            if ((TargetPosition - this.transform.position).magnitude > this.speed * Time.deltaTime)
                return;

            // A target that has gone back to its pool in the meantime takes no damage.
            if (this.target.transform.gameObject.activeInHierarchy)
                this.target.idamagable.TakeDamage(this.damage);

            Finish();
        }

        /// <summary>
        /// Straight at the target at speed.
        /// </summary>
        protected virtual void MoveTowardsTarget()
        {
            this.transform.position = Vector3.MoveTowards(this.transform.position, TargetPosition, this.speed * Time.deltaTime);
        }
    }
}
