/*
 * Paces the spawning of one wave of mobCount mobs, one slot every spawnRate seconds from
 * waveStart. The caller polls ShouldSpawnNextMob and must spawn a mob each time it returns true,
 * because the call has already counted that mob.
 */
using UnityEngine;

namespace Assets.Src.Mobs
{
    public class MobSpawner
    {
        public GameObject mobPrefab { get; }
        public Transform[] waypoints { get; }

        private float waveStart;
        private int mobCount;
        private float spawnRate;
        private int spawnedMobs;


        public MobSpawner(GameObject mobPrefab, int mobCount, float spawnRate, float waveStart, Transform[] waypoints)
        {
            this.mobPrefab = mobPrefab;
            this.mobCount = mobCount;
            this.spawnRate = spawnRate;
            this.waveStart = waveStart;
            this.waypoints = waypoints;
        }

        public bool ShouldSpawnNextMob()
        {
            if (spawnedMobs < mobCount)
            {
                // With waveStart 10, spawnRate 2 and mobCount 3, true comes after 10, 12 and 14
                // seconds, at most once per call.
                if (Time.time > waveStart + spawnedMobs * spawnRate)
                {
                    spawnedMobs += 1;
                    return true;
                }
            }
            return false;
        }
    }
}
