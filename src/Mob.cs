/*
 * Describes one mob type in a wave: prefab, spawn count and seconds between spawns.
 */
using System;
using UnityEngine;

[Serializable]
public class Mob
{
    public GameObject MobPrefab;

    public string mobPrefabName => MobPrefab.name;

    public int mobCount;

    [Tooltip("the number of seconds between each mob")]
    public float spawnRate;
}
