/*
 * Groups mobs with a route. Spawning begins waveDelay seconds after its round starts, with default
 * waypoints used when none are set.
 */
using System;
using UnityEngine;

[Serializable]
public class Wave
{
    [Tooltip("The number of seconds between each wave")]
    public float waveDelay;
    public Mob[] mobs;
    [Tooltip("Must assign at least two waypoints. The first waypoint will be treated as the spawnpoints while the last waypoint will be treated as the goal state")]
    public Transform[] waypoints;
}
