/*
 * Tower that keeps the base tower's Awake and Update work and, each frame, passes its own Animator
 * to the base shooting-animation update.
 */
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
        this.UpdateShootingAnimation(this.animator);
    }

    private void ThrowProjectile()
    {
        this.FireAtNearestCreature();
    }
}
