using System;
using UnityEngine;

namespace Assets.Src.Utility
{
    public enum OneOffAnimationType
    {
        RockExplosion
    }

    /// <summary>
    /// One prefab per OneOffAnimationType; each needs a OneOffAnimation on it.
    /// </summary>
    [Serializable]
    public class OneOffAnimationPrefabs
    {
        public GameObject rockExplosion;
    }

    /// <summary>
    /// Plays once: its animation's end event hands the object back to the pool.
    /// </summary>
    public class OneOffAnimation : PoolObject
    {
        private void AnimationEnded()
        {
            Finish();
        }
    }
}
