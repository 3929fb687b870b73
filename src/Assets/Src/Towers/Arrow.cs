using System.Linq;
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
            this.UpdateShootingAnimation(this.animator);
        }

        public void FireProjectile()
        {
            this.FireAtNearestCreature();
        }
    }
}
