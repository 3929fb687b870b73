/*
 * Keeps a square board of tiles keyed by integer points and records which occupant holds each
 * tile. RegenerateGrid fills the tile array and clears the point lookup, which GetTileCache
 * rebuilds lazily on the next query; every point lookup goes through that cache. OccupyTiles
 * checks the requested points with TestCollision, clears the occupant's old tiles and then claims
 * the new ones. OccupyTiles and ReleaseOccupant raise OnGridInvalidated only when tiles actually
 * change. Occupancy is written onto the Tile objects themselves, so the array and the cache always
 * see the same state.
 */
using Assets.Src.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Src.GridLayout
{

    /// <summary>
    /// One blocked point reported by TestCollision; TileOccupant is null when the point has no tile
    /// on the board.
    /// </summary>
    public struct TileCollision
    {
        public int X { get; }
        public int Y { get; }
        public ITileOccupant TileOccupant { get; }

        public TileCollision(int x, int y, ITileOccupant tileOccupant)
        {
            X = x;
            Y = y;
            TileOccupant = tileOccupant;
        }
    }

    public class Grid : MonoBehaviour
    {
        public int gridSize = 200;

        [SerializeField, HideInInspector]
        public Tile[] tiles;

        public delegate void OnGridInvalidatedDelegate();
        /// <summary>
        /// This event will fire whenever the any tile changed occupant (tower was built, destroyed, pickup etc)
        /// </summary>
        public event OnGridInvalidatedDelegate OnGridInvalidated;

        public bool debugOutput = true;

        /// <summary>
        /// Point-to-tile lookup built from tiles on first use; null means it must be rebuilt.
        /// </summary>
        private Dictionary<Point2D, Tile> tileCache;

        private void Awake()
        {
            // Fills the board before any lookups happen, then notifies listeners that are already
            // subscribed at this point.
            RegenerateGrid();
            OnGridInvalidated?.Invoke();
        }

        public void RegenerateGrid()
        {
            List<Tile> tiles = new List<Tile>(gridSize * gridSize);

            // Coordinates run from -half up to half - 1 on both axes; gridSize 200 gives -100..99,
            // i.e. 40000 tiles. An odd size rounds down, so 201 also gives -100..99.
            int halfGridSize = gridSize / 2;
            for (int x = -halfGridSize; x < halfGridSize; x++)
            {
                for (int y = -halfGridSize; y < halfGridSize; y++)
                {
                    tiles.Add(new Tile() { location = new Point2D(x, y) });
                }
            }

            this.tiles = tiles.ToArray();
            // Drops the old lookup so the next query rebuilds it from the new tiles.
            tileCache = null;
        }

        public bool IsWithinBounds(Point2D point)
        {
            Dictionary<Point2D, Tile> tileCache = GetTileCache();
            // Points with no tile count as out of bounds.
            if (!tileCache.TryGetValue(point, out Tile tile))
            {
                return false;
            }

            return tile.location.x == point.x && tile.location.y == point.y;
        }

        public Tile[] GetTilesForOccupant(TileOccupant tileOccupant)
        {
            var tileCache = GetTileCache();
            // The dictionary indexer throws KeyNotFoundException if any of the occupant's points
            // has no tile.
            return tileOccupant.GetGridPoints().Select(g => tileCache[g]).ToArray();
        }

        public TileCollision[] TestCollision(Point2D[] collisionTestPoints, TileOccupant tileOccupant)
        {
            List<TileCollision> occupiedCollisions = new List<TileCollision>();

            if (collisionTestPoints == null)
            {
                return occupiedCollisions.ToArray();
            }

            // A point blocks when it has no tile or its tile is held by a different occupant.
            // Tiles already held by tileOccupant itself do not count, so an occupant can be placed
            // again over its own footprint.
            foreach (Point2D collisionTestPoint in collisionTestPoints)
            {
                // We want to allow partial out of bounds - Move this to occupant later if necessary,
                // so that we allow myself to be partially out of bounds but not my neighbour (GetOccupant
                // test would not work for that)
                GetTileCache().TryGetValue(collisionTestPoint, out Tile tile);

                // This should never happen - But don't repeat 3 times for null != occupied != same occupant, 
                // just flip if it doesn't
                if (tile == null || tile.tileOccupant != null)
                { 
                    if (tile?.tileOccupant != tileOccupant)
                    {
                        // Occupied
                        occupiedCollisions.Add(new TileCollision(collisionTestPoint.x, collisionTestPoint.y, tile?.tileOccupant));
                    }
                }
            }

            return occupiedCollisions.ToArray();
        }

        public bool OccupyTiles(Point2D[] points, TileOccupant occupant)
        {
            TileCollision[] tileCollisions = TestCollision(points, occupant);
            if (tileCollisions.Length > 0)
            {
                return false;
            }

            // Clears the occupant's previous tiles first, so moving an occupant frees where it
            // was. No event is raised here because one follows once the new tiles are set.
            ReleaseOccupantWithoutEvent(occupant);

            List<Tile> tilesToUpdate = new List<Tile>();
            foreach (Point2D p in points)
            {
                if (!GetTileCache().TryGetValue(p, out Tile tile))
                {
                    return false;
                }

                tilesToUpdate.Add(tile);
            }

            // Tiles are assigned only after every point has resolved to a tile.
            tilesToUpdate.ForEach(t => t.tileOccupant = occupant);

            Debug.Log("Invalidate grid: occupy");
            OnGridInvalidated?.Invoke();

            return true;
        }

        public void ReleaseOccupant(TileOccupant occupant)
        {
            // No event is raised when the occupant held no tile, so listeners are not told about
            // an unchanged grid.
            if (!ReleaseOccupantWithoutEvent(occupant))
            {
                return;
            }

            Debug.Log("Invalidate grid: release");
            OnGridInvalidated?.Invoke();
        }

        private bool ReleaseOccupantWithoutEvent(TileOccupant occupant)
        {
            bool didRelease = false;
            // Scans every tile because the grid keeps no reverse index from occupant to tiles.
            foreach (Tile tile in tiles)
            {
                if (tile.tileOccupant == occupant)
                {
                    tile.tileOccupant = null;
                    didRelease = true;
                }
            }

            return didRelease;
        }

        public bool IsOccupantPlaced(ITileOccupant occupant)
        {
            // The null-conditional makes null array entries count as unoccupied.
            return tiles.Any(t => t?.tileOccupant == occupant);
        }

        public bool TryGetTile(Point2D point, out Tile tile)
        {
            return GetTileCache().TryGetValue(point, out tile);
        }

        public ITileOccupant GetOccupant(Point2D point)
        {
            // Returns null both for an empty tile and for a point off the board.
            GetTileCache().TryGetValue(point, out Tile tile);
            return tile?.tileOccupant;
        }

        private Dictionary<Point2D, Tile> GetTileCache()
        {
            if (tileCache != null)
            {
                return tileCache;
            }

            // DEBUG INFO: If we construct a dictionary while another tile has the same point
            // this will raise, so log the duplicates first.
            Debug.Log("Duplicates: " + string.Join(",", tiles
                .GroupBy(t => t.location)
                .Where(g => g.Count() > 1)
                .Select(g => (g.Key, Count: g.Count())).OrderByDescending(x => x.Count)));

            // ToDictionary throws ArgumentException on a duplicate location, which is why
            // duplicates are logged just before the lookup is built.
            tileCache = tiles.ToDictionary(k => k.location, v => v);
            return tileCache;
        }
    }
}
