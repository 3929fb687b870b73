/*
 * Pools one-off effect prefabs at startup and spawns them by enum value. Awake reads every
 * instance field of the OneOffAnimationPrefabs held in oneOffAnimations, logs and skips any field
 * that is not a GameObject carrying OneOffAnimation, and calls PoolManager.CreatePool with 8 for
 * the rest. PlayOneOffAnimation goes through the lazily found scene instance, maps the enum to a
 * prefab and takes an object from PoolManager at the given position and rotation.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Assets.Src.Utility
{
    public class AnimationHelper : MonoBehaviour
    {
        public OneOffAnimationPrefabs oneOffAnimations = default;

        private static AnimationHelper _instance;
        public static AnimationHelper Instance
        {
            get
            {
                // Unity's null check is also true for a destroyed object, so a destroyed instance
                // triggers a new search. If no AnimationHelper is in the scene, this returns null
                // and static calls throw.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<AnimationHelper>();
                }

                return _instance;
            }
        }

        void Awake()
        {
            // Non-public fields are included so private serialized prefab fields are checked and
            // pooled too.
            var fields = typeof(OneOffAnimationPrefabs).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (var field in fields)
            {
                GameObject animationPrefab = field.GetValue(oneOffAnimations) as GameObject;
                if (animationPrefab == null)
                {
                    Debug.LogError($"One off animation {field.Name} was either not a GameObject or was not set. This will lead to errors when the animation is requested");
                    continue;
                }

                if (animationPrefab.GetComponent<OneOffAnimation>() == null)
                {
                    Debug.LogError($"One off animation { field.Name } needs to have the OneOffAnimation attached to it. This will lead to errors when the animation is requested");
                    continue;
                }

                PoolManager.CreatePool(animationPrefab, 8);
            }
        }

        public static void PlayOneOffAnimation(OneOffAnimationType oneOffAnimation, Vector3 position, Quaternion rotation)
        {
            Instance._PlayOneOffAnimation(oneOffAnimation, position, rotation);
        }

        void _PlayOneOffAnimation(OneOffAnimationType oneOffAnimation, Vector3 position, Quaternion rotation)
        {
            PoolManager.GetObject(GetPrefab(oneOffAnimation), position, rotation);
        }

        GameObject GetPrefab(OneOffAnimationType oneOffAnimation)
        {
            // RockExplosion is the only mapped case; any other value falls through to the
            // exception.
            switch (oneOffAnimation)
            {
                case OneOffAnimationType.RockExplosion:
                    return oneOffAnimations.rockExplosion;
            }

            throw new Exception($"No animation for {oneOffAnimation} could be found");
        }
    }
}
