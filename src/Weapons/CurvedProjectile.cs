/*
 * Projectile that flies in an arc. On SetTarget, it starts with a purely upward velocity that is
 * smaller the further the target direction points away from straight up. Each MoveTowardsTarget
 * step accelerates that velocity toward the target, caps it at the base speed and turns it toward
 * the target. Within moveTowardsAtRange of the target, it moves straight along the target
 * direction at the current speed. The first child transform is turned to face the velocity while
 * the projectile arcs.
 */
using Assets.Src;
using UnityEngine;
using UnityEngine.UI;

namespace Weapons
{
    public class CurvedProjectile : Assets.Src.Weapons.Projectile
    {
        public int moveTowardsAtRange = 2;
        public float launchSpeed = 6;
        public float directionChangeSpeed = 2f;
        public float acceleration = 1.2f;

        private Vector3 currentVelocity;
        private Transform rockSprite;

        protected override void Awake()
        {
            base.Awake();
            this.rockSprite = this.transform.GetChild(0);
        }

        protected override void InitializeProjectile()
        {
            base.InitializeProjectile();
        }

        private void SetLaunchSpeed()
        {
            var towardsTarget = this.TargetPosition - this.transform.position;
            var direction = towardsTarget.normalized;

            var currentLaunchSpeed = this.launchSpeed;

            var angle = Vector3.Angle(direction, Vector3.up) / 180;
            // An angle of 0° keeps the full launch speed and 180° halves it; for example,
            // launchSpeed 6 with the target level to the side (90°) gives 6 - 0.5*6*0.5 = 4.5.
            currentLaunchSpeed -= 0.5f * this.launchSpeed * angle;

            this.currentVelocity = new Vector3(0, currentLaunchSpeed, 0);
        }

        protected override void MoveTowardsTarget()
        {
            this.MoveTowardsCurved();
        }

        private void MoveTowardsCurved()
        {
            var towardsTarget = this.TargetPosition - this.transform.position;
            var direction = towardsTarget.normalized;

            this.currentVelocity += this.acceleration * direction * Time.deltaTime;
            this.currentVelocity = Vector3.ClampMagnitude(this.currentVelocity, speed);

            // directionChangeSpeed is in degrees per second and is converted to radians for
            // RotateTowards; the zero magnitude delta leaves the speed unchanged.
            var anglePerTick = Mathf.Deg2Rad * this.directionChangeSpeed * Time.deltaTime;
            this.currentVelocity = Vector3.RotateTowards(this.currentVelocity, direction, anglePerTick, 0);

            if (towardsTarget.magnitude < this.moveTowardsAtRange)
            {
                var toMove = direction * this.currentVelocity.magnitude * Time.deltaTime;
                // Translate with no Space argument moves in local space, so this direction is
                // applied relative to the projectile's own rotation.
                this.transform.Translate(toMove);
                return;
            }

            this.transform.position += this.currentVelocity * Time.deltaTime;

            //rotate the child transform so that he rock looks like it has physics 
            this.rockSprite.up = currentVelocity.normalized;
        }

        public override void SetTarget(Vector3 startPosition, (Transform transform, Vector3 centerOffset, IDamagable idamagable) target)
        {
            base.SetTarget(startPosition, target);
            // The launch velocity depends on the target just set, so it is computed after the base
            // call.
            this.SetLaunchSpeed();
        }
    }
}
