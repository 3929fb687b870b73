using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Assets.Src.GridLayout;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the engine once and plays the example's level for the tests.
/// </summary>
public static class Play
{
    static Play()
    {
        // Each level's TicketMaster holds its workers' pool threads until its scene is left; the
        // pool would add them only slowly.
        ThreadPool.SetMinThreads(256, 256);
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.Boot(typeof(LevelSpawner).Assembly);
    }

    /// <summary>
    /// A new scene with the level, changed by setup before it loads, and its first frame run.
    /// </summary>
    public static Level Level(Action<Level> setup = null)
    {
        Engine.NewScene();
        var level = Program.level = new Level();
        setup?.Invoke(level);
        Engine.LoadScene();
        Run(0.02f);
        return level;
    }

    /// <summary>
    /// Frames of 20 ms, paced to real time so the background path work keeps up; stops as soon as
    /// until holds and tells whether it did.
    /// </summary>
    public static bool Run(float seconds, Func<bool> until = null)
    {
        var clock = Stopwatch.StartNew();
        for (var frame = 1; frame <= Math.Round(seconds / 0.02f); frame++)
        {
            Engine.Frame(0.02f);
            if (until?.Invoke() == true)
            {
                return true;
            }

            var ahead = frame * 0.02 - clock.Elapsed.TotalSeconds;
            if (ahead > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }

        return until == null;
    }

    public static Tile Tile(this Level level, int x, int y)
    {
        level.grid.TryGetTile(new Point2D(x, y), out var tile);
        return tile;
    }

    /// <summary>
    /// A copy from the pool, placed at x, y as the game places it.
    /// </summary>
    public static T Spawn<T>(GameObject prefab, float x, float y) where T : Component
    {
        var go = PoolManager.GetObject(prefab, new Vector3(x, y), Quaternion.identity);
        (go.GetComponent<TileOccupant>())?.LockInPlace();
        return go.GetComponent<T>();
    }
}
