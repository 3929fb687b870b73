using System;
using System.Collections.Generic;
using Assets.Src.GridLayout;
using UnityEngine;

namespace Assets.Src.Pathfinding
{
    /// <summary>
    /// Finds the cheapest grid routes. It only reads the grid, so it runs on the TicketMaster's workers.
    /// </summary>
    public class Pathfinder : MonoBehaviour
    {
        /// <summary>
        /// The level's spawn marker.
        /// </summary>
        public TileOccupant defaultStartingPoint;

        /// <summary>
        /// The level's goal marker.
        /// </summary>
        public TileOccupant endPoint;

        public delegate void OnPathsInvalidatedDelegate(IReadOnlyList<IReadOnlyList<Point2D>> invalidatedPaths);

        /// <summary>
        /// Fires each time the grid changes, so routes can be computed again.
        /// </summary>
        public event OnPathsInvalidatedDelegate OnPathsInvalidated;

        private static readonly Point2D[] Steps = { new Point2D(1, 0), new Point2D(-1, 0), new Point2D(0, 1), new Point2D(0, -1) };

        private Grid grid;

        private void Awake()
        {
            grid = FindObjectOfType<Grid>();
            grid.OnGridInvalidated += () => OnPathsInvalidated?.Invoke(null);
        }

        public Stack<Point2D> GetPath(Tile start, Tile end, ITileOccupant additionalTileOccupant = null)
        {
            return GetPath(start, end, additionalTileOccupant, out _);
        }

        /// <summary>
        /// The cheapest route in 4-neighbour steps inside the grid, start on top and end at the bottom;
        /// empty when the end can't be reached. A step onto a tile costs 1 plus its occupant's traversal
        /// cost, plus the additional occupant's where that one would stand.
        /// </summary>
        public Stack<Point2D> GetPath(Tile start, Tile end, ITileOccupant additionalTileOccupant, out long pathCost)
        {
            var additionalPoints = new HashSet<Point2D>(additionalTileOccupant?.GetGridPoints() ?? new Point2D[0]);
            var costs = new Dictionary<Point2D, long> { [start.location] = 0 };
            var cameFrom = new Dictionary<Point2D, Point2D>();
            var done = new HashSet<Point2D>();
            var open = new PriorityQueue<Point2D, long>();
            open.Enqueue(start.location, 0);

            // A*: the Manhattan distance never overestimates, as every step costs at least 1.
            while (open.TryDequeue(out Point2D point, out _) && point != end.location)
            {
                if (!done.Add(point))
                {
                    continue;
                }

                foreach (Point2D step in Steps)
                {
                    var next = new Point2D(point.x + step.x, point.y + step.y);
                    if (!grid.TryGetTile(next, out Tile tile))
                    {
                        continue;
                    }

                    long cost = costs[point] + 1 + (tile.tileOccupant?.GetTraversalCost() ?? 0)
                        + (additionalPoints.Contains(next) ? additionalTileOccupant.GetTraversalCost() : 0);
                    if (costs.TryGetValue(next, out long known) && known <= cost)
                    {
                        continue;
                    }

                    costs[next] = cost;
                    cameFrom[next] = point;
                    open.Enqueue(next, cost + Math.Abs(next.x - end.location.x) + Math.Abs(next.y - end.location.y));
                }
            }

            var path = new Stack<Point2D>();
            if (!costs.TryGetValue(end.location, out pathCost))
            {
                return path;
            }

            for (Point2D point = end.location; point != start.location; point = cameFrom[point])
            {
                path.Push(point);
            }

            path.Push(start.location);
            return path;
        }
    }
}
