using Assets.Src.Utility;
using Assets.Src.Weapons;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Src.Weapons
{
    public class Explosion : MonoBehaviour
    {
        [Tooltip("The explosition prefab will be triggered when the gameobject is disabled")]
        public bool explodeOnGameObjectDisable;
        public GameObject explosionPrefab;
        [Tooltip("The explosive will deal 100% to its initial target and then a percentage of damage on each dropoff distance")]
        [SerializeField]
        public List<ExplosionDropOff> explosionDropOffs = new List<ExplosionDropOff>()
        { new ExplosionDropOff(70, 0.5f), new ExplosionDropOff(30, 1.5f) };
        public LayerMask layerMask;
        [Tooltip("The damage to apply to targets in range. Will be taken from a Projectile component on this GameObject if it exist AND the overridden damage is 0 or less")]
        public float overrideDamage;

        private Projectile projectile;

        // An override above 0.001 wins; otherwise the projectile's damage as it explodes is used, or
        // 0 when there is no projectile.
        private float damage => this.overrideDamage > 0.001 ? this.overrideDamage : this.projectile?.damage ?? 0;

        //the first disable happens right after spawning, so it must not trigger an explosion
        private bool wasInitialized;

        void Awake()
        {
            //order the explosionDropOffs by distance, descending order, eg. the longest distance will be first and the
            //closest distance/center will be last
            this.explosionDropOffs = explosionDropOffs.OrderByDescending(d => d.distance).ToList();

            this.projectile = this.GetComponent<Projectile>();
        }

        private void OnDrawGizmosSelected()
        {
            foreach (var explosionDropOff in this.explosionDropOffs)
            {
                Gizmos.DrawWireSphere(this.transform.position, explosionDropOff.distance);
            }
        }

        private void OnDisable()
        {
            // Only an explosive set to explode on disable explodes; if the object is still active, only
            // this component was disabled, and that must not cause an explosion.
            if (!this.explodeOnGameObjectDisable || this.gameObject.activeInHierarchy)
                return;

            if (!this.wasInitialized)
            {
                this.wasInitialized = true;
                return;
            }

            this.Explode();
        }

        private void Explode()
        {
            AnimationHelper.PlayOneOffAnimation(OneOffAnimationType.RockExplosion, this.transform.position, Quaternion.identity);

            // Sorted again so edits made after Awake still keep the widest band first.
            var dropoff = this.explosionDropOffs.OrderByDescending(d => d.distance).ToList();
            // With no drop-offs the animation still plays, but no damage is dealt.
            var biggestDropOff = dropoff.FirstOrDefault();
            if (biggestDropOff == null)
                return;

            // The search radius is the largest drop-off distance, so every band fits inside it.
            var hits = Physics2D.OverlapCircleAll(this.transform.position, biggestDropOff.distance, this.layerMask);

            foreach (var hit in hits)
            {
                var distance = (this.transform.position - hit.bounds.center).magnitude;
                // Picks the tightest band that contains the hit, measured to the centre of its
                // bounds. With the defaults, 0.3 gives 70%, 1.0 gives 30%, and 1.5 or more gives
                // nothing.
                var toApplyDropOff = dropoff.LastOrDefault(d => distance < d.distance);

                if (toApplyDropOff == null) continue;

                var damagable = hit.transform.GetComponent<IDamagable>();
                if (damagable == null) continue;

                //if the objecthit equals the target the projectile was initiatlly targetting, we dont want to run this i
                //because the projectile will hit the target and apply damage to it
                //we only want to apply the explosion damage to other targets, to avoid double hits
                if (this.projectile?.target.idamagable != damagable)
                    damagable.TakeDamage(toApplyDropOff.percentage * this.damage * 0.01f);
            }
        }
    }

    [System.Serializable]
    public class ExplosionDropOff
    {
        /// <summary>
        /// Percentage is on a 0..100 scale; 70 with damage 15 gives 10.5.
        /// </summary>
        public int percentage;
        public float distance;

        public ExplosionDropOff(int percentage, float distance)
        {
            this.percentage = percentage;
            this.distance = distance;
        }
    }
}
