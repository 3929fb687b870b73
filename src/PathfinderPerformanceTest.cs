/*
 * Benchmarks the pathfinder when P is pressed. It takes the first tile under the pathfinder's
 * default start and under its end point, and times runs path searches between them with wall-clock
 * milliseconds. It then logs total seconds and paths per second. An exception during the runs is
 * logged instead of propagating.
 */
using Assets.Src.GridLayout;
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class PathfinderPerformanceTest : MonoBehaviour
{ 
    public Assets.Src.Pathfinding.Pathfinder pathfinder;
    public Grid grid;

    public int runs = 3;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            var startTile = grid.GetTilesForOccupant(pathfinder.defaultStartingPoint);
            var endTile = grid.GetTilesForOccupant(pathfinder.endPoint);

            DoPerformanceTest(startTile.First(), endTile.First());
        }
    }

    private void DoPerformanceTest(Tile startTiles, Tile endTiles)
    {
        Debug.Log("Start performance test");

        try
        {
            long start = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

            for (int i = 0; i < runs; i++)
            {
                pathfinder.GetPath(startTiles, endTiles, null, out _);
            }

            long end = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

            // With 3 runs over 600 ms this logs 0.6s and 5 path/s; zero elapsed milliseconds gives
            // a float division by zero.
            Debug.Log($"Calculated {runs} paths in {(end - start) / 1000f}s with {runs / ((float)(end - start) / 1000)} path/s");
        }
        catch (Exception e)
        {
            Debug.LogError("Failed with error: " + e);
        }
    }
}
