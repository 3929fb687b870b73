/*
 * Checks the level spawner's rounds. It covers when each round starts by its delay and start rule,
 * when its waves spawn and on which waypoints, how StartLevel restarts them, and when a round and
 * the level count as completed. The Round helper builds one-wave rounds that replace the level's
 * own before it loads.
 */
using System.Linq;
using Assets.Src.Mobs;
using UnityEngine;
using Xunit;

public class RoundTests
{
    /// <summary>
    /// A round of one wave that spawns count copies of mob, spawnRate seconds apart, as the orc
    /// timings below show.
    /// </summary>
    public static Round Round(RoundStart start, float delay, float waveDelay, Transform[] waypoints, GameObject mob, int count, float spawnRate)
    {
        var wave = new Wave { waveDelay = waveDelay, waypoints = waypoints, mobs = new[] { new Mob { MobPrefab = mob, mobCount = count, spawnRate = spawnRate } } };
        return new Round { roundStart = start, roundDelay = delay, waves = new[] { wave } };
    }

    private static Creature[] Mobs(string name) => Object.FindObjectsOfType<Creature>().Where(c => c.name.StartsWith(name)).ToArray();

    [Fact]
    public void TheFirstRoundStartsAfterItsDelayAndSpawnsOnTheDefaultWaypoints()
    {
        // With a 1 second delay no round has started at 0.9 s, and round 1 starts by 1.1 s.
        var level = Play.Level(l => l.spawner.rounds[0].roundDelay = 1);
        Play.Run(0.9f);
        Assert.Equal(0, level.spawner.currentRound);
        Assert.Empty(Mobs("Goblin"));

        Assert.True(Play.Run(0.2f, () => level.spawner.currentRound == 1));
        Play.Run(0.04f);
        Assert.Equal(new Vector3(-16, 0), Mobs("Goblin").Single().transform.position);
    }

    [Fact]
    public void RoundsStartByTheirRuleAndWavesSpawnOnTime()
    {
        Transform[] ownWaypoints = null;
        var level = Play.Level(l =>
        {
            // These are read before rounds is replaced, so the new second round keeps the level's
            // own second-round waypoints, which start at (-16, -10).
            ownWaypoints = l.spawner.rounds[1].waves[0].waypoints;
            l.spawner.rounds = new[]
            {
                Round(RoundStart.WaitForPreviousToStart, 0.2f, 0, new Transform[0], l.goblin, 1, 1),
                Round(RoundStart.WaitForPreviousToStart, 0.5f, 0.3f, ownWaypoints, l.orc, 2, 0.4f),
                Round(RoundStart.WaitForPreviousToFinish, 0, 0, l.spawner.defaultWaypoints, l.goblin, 1, 1),
            };
        });
        var spawner = level.spawner;

        // Round 1 waits 0.2 s. Round 2 starts 0.5 s after round 1 starts. Round 3 waits for round
        // 2 to finish.
        Assert.True(Play.Run(0.3f, () => spawner.currentRound == 1));
        Assert.InRange(Time.time, 0.2f, 0.25f);
        var started = Time.time;
        Assert.True(Play.Run(0.6f, () => spawner.currentRound == 2));
        Assert.InRange(Time.time - started, 0.5f, 0.53f);
        Assert.Single(Mobs("Goblin"));

        started = Time.time;
        Assert.True(Play.Run(0.4f, () => Mobs("Orc").Length == 1));
        // The orc wave waits 0.3 s after its round starts, and the second orc follows 0.4 s later,
        // at 0.7 s.
        Assert.InRange(Time.time - started, 0.3f, 0.33f);
        Assert.Equal(new Vector3(-16, -10), Mobs("Orc").Single().transform.position);
        Assert.True(Play.Run(0.5f, () => Mobs("Orc").Length == 2));
        Assert.InRange(Time.time - started, 0.7f, 0.73f);

        Play.Run(0.2f);
        // Mobs are still alive, so round 3, which waits for round 2 to finish, has not begun.
        Assert.Equal(2, spawner.currentRound);
        KillAll();
        Assert.True(Play.Run(0.1f, () => spawner.currentRound == 3));
        // Round 3 has started, but its goblin has yet to spawn and die.
        Assert.False(spawner.IsLevelCompleted);
        Assert.True(Play.Run(0.1f, () => Mobs("Goblin").Length == 1));
        Mobs("Goblin").Single().TakeDamage(1000);
        Assert.True(spawner.IsLevelCompleted);
    }

    [Fact]
    public void StartLevelStartsTheFirstRoundAtOnce()
    {
        var level = Play.Level();
        level.spawner.StartLevel();
        // currentRound is 1 straight after the call, before any frame runs.
        Assert.Equal(1, level.spawner.currentRound);
        Assert.True(Play.Run(0.1f, () => Mobs("Goblin").Length == 1));

        // Pressed again, the level starts over: the first round spawns anew.
        level.spawner.StartLevel();
        Assert.Equal(1, level.spawner.currentRound);
        Assert.True(Play.Run(0.1f, () => Mobs("Goblin").Length == 2));
    }

    private static void KillAll()
    {
        foreach (var mob in Object.FindObjectsOfType<Creature>())
        {
            mob.TakeDamage(1000);
        }
    }

    [Fact]
    public void OverlappingRoundsCountTheirOwnMobsAndWaitForTheirLaterWaves()
    {
        var level = Play.Level(l =>
        {
            var first = Round(RoundStart.WaitForPreviousToStart, 0, 0, new Transform[0], l.goblin, 1, 1);
            // The first round gets a second wave: an orc 0.6 s after the round starts.
            first.waves = first.waves.Append(Round(RoundStart.WaitForPreviousToStart, 0, 0.6f, new Transform[0], l.orc, 1, 1).waves[0]).ToArray();
            l.spawner.rounds = new[] { first, Round(RoundStart.WaitForPreviousToStart, 0.2f, 0, new Transform[0], l.goblin, 2, 0.2f) };
        });

        // The second round's second goblin spawns while the first round is still running.
        Assert.True(Play.Run(0.5f, () => Mobs("Goblin").Length == 3));
        KillAll();
        // The orc wave has not spawned yet, so killing every goblin does not complete the level.
        Assert.False(level.spawner.IsLevelCompleted);
        Assert.True(Play.Run(0.3f, () => Mobs("Orc").Length == 1));
        Assert.False(level.spawner.IsLevelCompleted);
        KillAll();
        Assert.True(level.spawner.IsLevelCompleted);
    }

    [Fact]
    public void ARoundIsCompletedWhenEveryMobItSpawnedHasDied()
    {
        // A round that expects no mobs is completed at once.
        var empty = new ActiveRound(Round(RoundStart.WaitForPreviousToStart, 0, 0, null, null, 0, 1), 0);
        Assert.True(empty.IsCompleted());

        var round = new ActiveRound(Round(RoundStart.WaitForPreviousToStart, 0, 0, null, null, 2, 1), 0);
        Assert.False(round.IsCompleted());
        round.AddSpawnedMob("a");
        round.AddSpawnedMob("a");
        round.AddDeadMob("a");
        // Two mobs spawned and one died, so one is still alive.
        Assert.False(round.IsCompleted());
        round.AddDeadMob("a");
        Assert.True(round.IsCompleted());
        round.AddSpawnedMob("b");
        // A further spawn makes the round incomplete again.
        Assert.False(round.IsCompleted());
    }
}
