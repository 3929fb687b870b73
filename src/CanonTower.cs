using Assets.Src.Mobs;
using Assets.Src.Utility;
using System.Linq;
using UnityEngine;

public class CanonTower : Assets.Src.Towers.Tower
{
    private Animator animator;

    protected void Awake()
    {
        base.Awake();
        this.animator = GetComponent<Animator>();
    }

    protected void Update()
    {
        base.Update();
        if (this.fixedFireRate)
            return;

        this.animator.SetBool("IsShooting", this.CanFire());
        // The animator plays at the fire-rate multiplier, so a fireRate of 2 runs the shooting
        // animation twice as fast.
        this.animator.speed = this.towerSpecifications.fireRate;
    }

    private void ThrowProjectile()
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
