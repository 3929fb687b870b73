/*
 * Runs a level's rounds from Update. Rounds start in order, and each round not yet completed
 * builds spawners for its waves once their delays pass. It then spawns pooled mobs and reports
 * each spawn and death to its ActiveRound so completion can be checked. A round that waits for the
 * previous to start is gated by nextRoundTimeout. A round that waits for the previous to finish
 * needs every started round completed. Spawners are kept per Wave object until StartLevel clears
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Src;
using Assets.Src.Mobs;
using UnityEngine;

public class LevelSpawner : MonoBehaviour
{
    [SerializeField]
    public Round[] rounds;
    private List<ActiveRound> activeRounds = new List<ActiveRound>();

    public Transform[] defaultWaypoints;

    private Dictionary<Wave, MobSpawner[]> mobSpawners = new Dictionary<Wave, MobSpawner[]>();

    /// <summary>
    /// Counts the rounds started so far rather than being an index. After the first StartRound it
    /// is 1, which is also the index of the next round to start.
    /// </summary>
    public int currentRound => activeRounds.Count;

    private float? nextRoundTimeout;

    public bool AllRoundsInitiated => currentRound == rounds.Length;
    
    public bool IsLevelCompleted => AllRoundsInitiated && activeRounds.All(r => r.IsCompleted());

    private void Awake()
    {
        var mobs = rounds
            .SelectMany(r => r.waves)
            .SelectMany(w => w.mobs);

        foreach (var mob in mobs)
        {
            PoolManager.CreatePool(mob.MobPrefab, 10);
        }

    }
    
    private void Start()
    {
    }

    private void Update()
    {
        // Completed rounds are skipped, so their spawners stop being polled while other rounds
        // keep spawning.
        foreach (var activeRound in activeRounds)
        {
            if (activeRound.IsCompleted())
            {
                continue;
            }
            UpdateRound(activeRound);
        }

        if (AllRoundsInitiated)
        {
            return;
        }
        
        // If no timeout is pending and the first round waits for the previous to start, its
        // roundDelay acts as an absolute Time.time. With 30, no round starts before the game clock
        // reaches 30 seconds.
        nextRoundTimeout = NextRoundTimeoutOrFallback(nextRoundTimeout);
        
        if (nextRoundTimeout != null && Time.time < nextRoundTimeout)
        {
            return;
        }

        var nextRound = GetNextRound();
        
        if (!ShouldStartRound(nextRound))
        {
            return;
        }

        StartRound(nextRound);
    }

    private float? NextRoundTimeoutOrFallback(float? nextRoundTimeout)
    {
        if (nextRoundTimeout != null)
        {
            return nextRoundTimeout;
        }

        var firstRound = rounds.FirstOrDefault();
        
        if (firstRound != null
            && firstRound.roundStart == RoundStart.WaitForPreviousToStart)
        {
            return firstRound.roundDelay;
        }

        return null;
    }

    private Round GetNextRound()
    {
        // Call only while AllRoundsInitiated is false; otherwise the index equals rounds.Length
        // and throws.
        return rounds[activeRounds.Count];
    }

    private void StartRound(Round round)
    {
        activeRounds.Add(new ActiveRound(round, Time.time));
        if (AllRoundsInitiated)
        {
            return;
        }

        var nextRound = GetNextRound();
        // A delayed next round counts from this start. A round started at 12 seconds followed by
        // one with roundDelay 30 lets that one start at 42. Other modes clear the timeout.
        if (nextRound.roundStart == RoundStart.WaitForPreviousToStart)
        {
            nextRoundTimeout = Time.time + nextRound.roundDelay;
        }
        else
        {
            nextRoundTimeout = null;
        }
    }

    public bool ShouldStartRound(Round round)
    {
        if (round.roundStart == RoundStart.WaitForPreviousToFinish)
        {
            // Any started round still unfinished blocks this mode; other start modes always pass.
            if (!activeRounds.All(r => r.IsCompleted()))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Starts the level over from its first round. Throws if rounds is empty.
    /// </summary>
    public void StartLevel()
    {
        activeRounds.Clear();
        mobSpawners.Clear();
        // The first round starts at once, bypassing ShouldStartRound and any first-round delay.
        var nextRound = GetNextRound();
        StartRound(nextRound);
    }

    private void UpdateRound(ActiveRound activeRound)
    {
        foreach (var wave in activeRound.round.waves)
        {
            // A wave gets its spawners on the first frame after its delay past the round start.
            // The dictionary entry keeps them from being rebuilt.
            if (mobSpawners.ContainsKey(wave) || Time.time <= activeRound.timeStarted + wave.waveDelay)
            {
                continue;
            }

            mobSpawners.Add(wave, wave.mobs
                .Select(m =>
                {
                    var waypoints = wave.waypoints;
                    // Each mob entry gets its own spawner, sharing the wave's waypoints and start
                    // time.
                    return new MobSpawner(m.MobPrefab, m.mobCount, m.spawnRate,
                        activeRound.timeStarted + wave.waveDelay,
                        waypoints);
                })
                .ToArray());
        }

        // Only this round's waves' spawners are walked, so the spawns count for this round.
        foreach (var roundMobSpawners in activeRound.round.waves.Where(mobSpawners.ContainsKey).Select(w => mobSpawners[w]))
        {

            foreach (var mobSpawner in roundMobSpawners)
            {
                if (mobSpawner.ShouldSpawnNextMob())
                {
                    var mob = PoolManager.GetObject(mobSpawner.mobPrefab);
                    var waypoints = mobSpawner.waypoints;
                    if (waypoints == null || waypoints.Length == 0)
                    {
                        waypoints = defaultWaypoints;
                    }
                    
                    var creature = mob.GetComponent<Creature>();
                    creature.FollowWaypoints(waypoints);

                    // The handler is declared first so the lambda can remove itself after the
                    // first death, so a pooled creature dying again later is not counted twice for
                    // this round.
                    OnDiedDelegate handler = null;
                    handler = (damagable) =>
                    {
                        activeRound.AddDeadMob(mob.name);
                        creature.OnDied -= handler;
                    };
                    creature.OnDied += handler;
                    // Counts are keyed by the pooled object's name, so completion depends on
                    // matching names rather than on instances.
                    activeRound.AddSpawnedMob(mob.name);
                }
            }
        }
    }
}
