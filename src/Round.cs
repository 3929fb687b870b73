/*
 * Holds a round's waves, a free-text warning and its start rule; LevelSpawner reads roundDelay
 * only for rounds that wait for the previous to start.
 */
using System;
using UnityEngine;

[Serializable]
public class Round
{
    public Wave[] waves;

    [Tooltip("This can be any warning really. Maybe this wave contains an especially hard mob?")]
    public string roundWarning;

    public RoundStart roundStart;
    [Tooltip("The delay in seconds until this round begins after the previous round began")]
    public float roundDelay = 30;
}
