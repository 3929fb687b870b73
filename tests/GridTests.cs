/*
 * Exercises the level's grid and pathfinder: which tiles an occupant may take, where the grid
 * ends, the route and cost a path gets past the wall and its gap, and when the grid and the paths
 * report changes. Each test starts from a fresh Play.Level, since the engine's state is shared.
 */
using System;
using System.Linq;
using Assets.Src.Towers;
using UnityEngine;
using Xunit;

public class GridTests
{
    [Fact]
    public void GridRefusesTakenAndOffGridTilesAndReleaseFreesThem()
    {
        var level = Play.Level();
        var grid = level.grid;
        var invalidations = 0;
        grid.OnGridInvalidated += () => invalidations++;
        var wallPoints = level.wall[0].GetGridPoints();

        // The wall still holds these tiles and (20, 0) lies past the grid's edge, so both requests
        // fail, and a failed request raises no invalidation.
        Assert.False(grid.OccupyTiles(wallPoints, level.goal));
        Assert.False(grid.OccupyTiles(new[] { new Point2D(20, 0) }, level.goal));
        Assert.Equal(0, invalidations);

        grid.ReleaseOccupant(level.wall[0]);
        Assert.All(wallPoints, p => Assert.Null(grid.GetOccupant(p)));
        Assert.True(grid.OccupyTiles(wallPoints, level.goal));
        Assert.Same(level.goal, grid.GetOccupant(wallPoints[3]));
        Assert.Null(grid.GetOccupant(new Point2D(16, 0)));
        // One invalidation comes from the release and one from the successful occupy. (16, 0),
        // where paths to the goal end, holds nothing once the goal takes the wall's tiles.
        Assert.Equal(2, invalidations);
    }

    [Fact]
    public void GridEdgesAndPartlyOffGridCollisions()
    {
        var level = Play.Level();
        var grid = level.grid;
        Assert.True(grid.IsWithinBounds(new Point2D(-20, 19)));
        Assert.False(grid.IsWithinBounds(new Point2D(20, 0)));
        Assert.False(grid.IsWithinBounds(new Point2D(0, -21)));

        // (19, 19) is free and on the grid, so only the off-grid point comes back, as a collision
        // with no occupant.
        var collisions = grid.TestCollision(new[] { new Point2D(19, 19), new Point2D(20, 19) }, level.goal);
        Assert.Equal((20, 19), (collisions.Single().X, collisions.Single().Y));
        Assert.Null(collisions.Single().TileOccupant);
        Assert.Empty(grid.TestCollision(null, null));
    }

    [Fact]
    public void PathGoesAroundTheWallThroughItsGapInFourNeighbourSteps()
    {
        var level = Play.Level();
        var path = level.pathfinder.GetPath(level.Tile(-16, 0), level.Tile(16, 0)).ToArray();

        Assert.Equal(new Point2D(-16, 0), path.First());
        Assert.Equal(new Point2D(16, 0), path.Last());
        Assert.All(path.Zip(path.Skip(1)), s => Assert.Equal(1, Math.Abs(s.First.x - s.Second.x) + Math.Abs(s.First.y - s.Second.y)));
        // The wall's columns at x = -2 and -1 are crossed only at y 4 or 5.
        Assert.All(path.Where(p => p.x == -2 || p.x == -1), p => Assert.InRange(p.y, 4, 5));
        // 32 steps across and 4 up to the gap and back down.
        Assert.Equal(41, path.Length);
    }

    [Fact]
    public void PathCrossesADestroyableOccupantOnlyWhenTheDetourCostsMore()
    {
        var level = Play.Level();
        // The tower blocks the gap, and the cost asserted below shows that the path goes through
        // it.
        var inGap = Play.Spawn<Tower>(level.canonTower, -2, 4);
        level.pathfinder.GetPath(level.Tile(-16, 0), level.Tile(16, 0), null, out var cost);
        // 40 steps, two of them onto the tower: 2 x (100 health + 50).
        Assert.Equal(40 + 2 * 150, cost);

        var inField = Play.Spawn<Tower>(level.canonTower, 8, -1);
        // Crossing the tower would add 150 for each of its tiles stepped onto. Going up one row
        // and back adds only 2 steps to the straight 8, hence 10.
        var path = level.pathfinder.GetPath(level.Tile(4, 0), level.Tile(12, 0), null, out cost);
        Assert.DoesNotContain(path, p => inField.GetGridPoints().Contains(p));
        Assert.Equal(10, cost);
    }

    [Fact]
    public void PlannedOccupantChangesTheRouteAndGridChangesInvalidatePaths()
    {
        var level = Play.Level();
        var invalidations = 0;
        level.pathfinder.OnPathsInvalidated += paths => invalidations++;
        // A pooled tower that is moved but not locked in stays off the grid, so plain paths ignore
        // it and nothing is invalidated.
        var planned = PoolManager.GetObject(level.canonTower).GetComponent<Tower>();
        planned.MoveTo(new Point2D(8, -1));

        Assert.Contains(new Point2D(8, 0), level.pathfinder.GetPath(level.Tile(4, 0), level.Tile(12, 0)));
        // Passing it as the extra occupant makes the pathfinder treat its tiles as taken, so the
        // route leaves (8, 0).
        Assert.DoesNotContain(new Point2D(8, 0), level.pathfinder.GetPath(level.Tile(4, 0), level.Tile(12, 0), planned));
        Assert.Equal(0, invalidations);

        planned.LockInPlace();
        planned.TakeDamage(1000);
        // Locking in counts once, and the death that frees its tiles counts once.
        Assert.Equal(2, invalidations);
    }

    [Fact]
    public void LevelOccupantsLockOnLoadAndADestroyableOneDiesAndFreesItsTiles()
    {
        var level = Play.Level(l => l.wall[0].Destroyable = true);
        Assert.All(level.wall, w => Assert.True(w.IsPlaced));
        Assert.Same(level.wall[1], level.grid.GetOccupant(new Point2D(-1, -17)));

        var died = 0;
        level.wall[0].OnDied += d => died++;
        // 99 damage leaves it alive. The next point brings the total to 100 and kills it, which
        // disables it and frees (-2, -20).
        level.wall[0].TakeDamage(99);
        Assert.Equal(0, died);
        level.wall[0].TakeDamage(1);
        Assert.Equal(1, died);
        Assert.False(level.wall[0].gameObject.activeSelf);
        Assert.Null(level.grid.GetOccupant(new Point2D(-2, -20)));

        // Once its scene is left, the dead occupant does not lock in again when another one loads.
        Play.Level();
        Assert.Null(level.grid.GetOccupant(new Point2D(-2, -20)));
    }

    [Fact]
    public void TraversalCostsFollowTheOccupantKind()
    {
        var level = Play.Level();
        Assert.Equal(0u, level.spawn.GetTraversalCost());
        Assert.Equal(1000000u, level.wall[0].GetTraversalCost());
        var tower = PoolManager.GetObject(level.canonTower).GetComponent<Tower>();
        tower.TraversalCost = 7;
        // 157 is the 7 set here plus the 100 health and the 50 counted per tower tile in the cost
        // test above. The spawn costs nothing and a wall costs 1000000.
        Assert.Equal(157u, tower.GetTraversalCost());
    }

    [Fact]
    public void OccupantsResnapOnceASecondOnlyInTheEditorOutsidePlayMode()
    {
        var level = Play.Level();
        var occupant = level.wall[5];
        occupant.transform.position = new Vector3(6.2f, 3.7f);
        Play.Run(1.1f);
        // In play mode, moving the transform does not move the wall's entry on the grid.
        Assert.Null(level.grid.GetOccupant(new Point2D(6, 4)));

        Application.isPlaying = false;
        Application.isEditor = true;
        try
        {
            // Outside play mode in the editor, the wall snaps to (6, 4) within a second, the grid
            // lists it there, and (-2, -10) is left empty.
            Assert.True(Play.Run(1.1f, () => ReferenceEquals(level.grid.GetOccupant(new Point2D(6, 4)), occupant)));
            Assert.Equal(new Vector3(6, 4), occupant.transform.position);
            Assert.Null(level.grid.GetOccupant(new Point2D(-2, -10)));
        }
        finally
        {
            // The flags are static engine state, so they are restored even when an assertion
            // fails.
            Application.isPlaying = true;
            Application.isEditor = false;
        }
    }
}
