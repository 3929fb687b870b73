/*
 * Draws each distinct waypoint route as pooled line renderers that follow the pathfinder's paths
 * between consecutive waypoints. Routes come from every round's waves and are deduplicated.
 * Together with an optional snapshot of the tower being placed, they go to the TicketMaster inside
 * a processing delegate whose result callback replaces all drawn lines. Redraws follow each path
 * invalidation and, in placing mode, each change of the placed tower's footprint. Outside placing
 * mode, lines are also drawn once at Awake.
 */
using Assets.Src.GridLayout;
using Assets.Src.Pathfinding;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WaypointPathRenderer : MonoBehaviour
{
    public GameObject linePrefab;
    public TowerListUi towerListUi;
    /// <summary>
    /// When true, Update clears lines while no tower is being placed and redraws them with the
    /// placed tower as an extra occupant. When false, lines are drawn at Awake and on each
    /// invalidation.
    /// </summary>
    public bool onlyWhenActivelyPlacingTowers;
    public Vector3 lineOffset = new Vector3(0.5f, 0.5f, -13);

    private List<LineWrapper> lines = new List<LineWrapper>();
    private TicketMaster ticketMaster; 
    private LevelSpawner levelSpawner;
    private Pathfinder pathfinder;
    private Grid grid;
    /// <summary>
    /// Holds the last drawn footprint, sorted by Magnitude; null forces a redraw once a tower is
    /// being placed.
    /// </summary>
    private Point2D[] currentGridPoints;

    private Ticket waypointPathsTicket;

    private void Awake()
    {
        ticketMaster = FindObjectOfType<TicketMaster>();
        levelSpawner = FindObjectOfType<LevelSpawner>();
        pathfinder = FindObjectOfType<Pathfinder>();
        grid = FindObjectOfType<Grid>();

        pathfinder.OnPathsInvalidated += SetLineRenderers;

        if (!onlyWhenActivelyPlacingTowers)
        {
            SetLineRenderers(null);
        }

        PoolManager.CreatePool(linePrefab, 3);
    }

    private void Update()
    {
        if (!onlyWhenActivelyPlacingTowers)
        {
            return;
        }

        var currentPlacingTower = towerListUi?.GetCurrentPlacingTower();

        if (currentPlacingTower == null)
        {
            ClearRenderers();
            currentGridPoints = null;
            return;
        }

        // Sorting gives a stable order for the comparison below, so only a changed footprint
        // triggers a redraw.
        var gridPoints = currentPlacingTower.GetGridPoints()
            .OrderBy(g => g.Magnitude)
            .ToArray();

        if (currentGridPoints == null || !gridPoints.SequenceEqual(currentGridPoints))
        {
            Debug.Log("Redraw line renderers");
            SetLineRenderers(null, currentPlacingTower);
            currentGridPoints = gridPoints;
        }
    }

    /// <summary>
    /// In placing mode the routes are drawn with the tower being placed, if any.
    /// </summary>
    private void SetLineRenderers(IReadOnlyList<IReadOnlyList<Point2D>> invalidatedPaths)
    {
        SetLineRenderers(invalidatedPaths, onlyWhenActivelyPlacingTowers ? towerListUi?.GetCurrentPlacingTower() : null);
    }

    private void SetLineRenderers(IReadOnlyList<IReadOnlyList<Point2D>> invalidatedPaths, ITileOccupant currentPlacingTower = null)
    {
        // Routes and z are read here and captured by the processing delegate, which works from
        // those values. The tower is likewise frozen into a snapshot of its current footprint and
        // cost.
        var uniqueWaypointLists = GetUniqueWaypointLists();
        var zPosition = transform.position.z;

        BackgroundTileOccupant backgroundTileOccupant = null;
        if (currentPlacingTower != null)
        {
            backgroundTileOccupant = new BackgroundTileOccupant(currentPlacingTower);
        }

        Debug.Log("Get ticket");
        // The earlier ticket is returned before its replacement is requested and stored.
        ticketMaster.ReturnTicket(waypointPathsTicket);
        waypointPathsTicket = ticketMaster.GetTicket(new TicketRequest(
                GetInstanceID(),
                TicketPriority.Medium,
                result =>
                {
                    Debug.Log("Ticket response");
                    // The result arrives untyped and is cast to the nested list shape that
                    // GetAllWaypointPaths builds.
                    CreateWaypointRenderers(result as List<List<List<Vector3>>>);
                }, 
                () =>
                {
                    Debug.Log("Ticket request processing");
                    return GetAllWaypointPaths(backgroundTileOccupant, uniqueWaypointLists, zPosition);
                }));
    }

    private void CreateWaypointRenderers(List<List<List<Vector3>>> waypointPaths)
    {
        Debug.Log("Create waypoint renderers");
        // Old lines go back to the pool first, so only the latest result stays drawn.
        ClearRenderers();

        foreach (var paths in waypointPaths)
        {
            CreateWaypointRenderers(paths, linePrefab).ForEach(w => lines.Add(w));
        }
    }

    private List<List<List<Vector3>>> GetAllWaypointPaths(ITileOccupant currentPlacingTower, List<List<Point2D>> uniqueWaypointLists, float zPosition)
    {
        var allWaypointPaths = new List<List<List<Vector3>>>();
 
        for (int i = 0; i < uniqueWaypointLists.Count; i++)
        {
            var paths = GetPaths(
                uniqueWaypointLists[i].ToArray(),
                zPosition,
                additionalTileOccupant: currentPlacingTower);

            // Routes that yield no segments are left out, so every entry has something to draw.
            if (paths?.Count > 0)
            {
                allWaypointPaths.Add(paths);
            }
        }

        return allWaypointPaths;
    }

    private List<List<Point2D>> GetUniqueWaypointLists()
    {
        var allWaypointLists = levelSpawner.rounds
            .SelectMany(r =>
            {
                var waypointLists = r.waves
                    .Select(w => w.waypoints)
                    .ToList();

                // A round without waves falls back to the default waypoints. A wave with an empty
                // waypoint array still adds an empty route, which the segment filter later drops.
                if (waypointLists?.Count <= 0)
                {
                    waypointLists = new List<Transform[]> { levelSpawner.defaultWaypoints };
                }

                return waypointLists.Select(w => w.Select(t => new Point2D(t.position.x, t.position.y)));
            })
            .ToList();

        var uniqueWaypointList = new List<List<Point2D>>();

        foreach (var path in allWaypointLists)
        {
            // Routes equal point for point are kept once, so three waves sharing waypoints draw
            // one set of lines.
            if (!uniqueWaypointList.Any(p => p.SequenceEqual(path)))
            {
                uniqueWaypointList.Add(path.ToList());
            }
        }

        return uniqueWaypointList;
    }

    private List<LineWrapper> CreateWaypointRenderers(List<List<Vector3>> paths, GameObject waypointRendererPrefab)
    {
        var waypointRenderers = new List<LineWrapper>();

        foreach (var path in paths)
        {
            var waypointRendererObject = PoolManager.GetObject(waypointRendererPrefab);
            var lineRenderer = waypointRendererObject.GetComponent<LineRenderer>();
            waypointRenderers.Add(new LineWrapper(waypointRendererObject, lineRenderer));
            // Each path segment gets its own pooled line holding exactly its positions.
            lineRenderer.positionCount = path.Count;
            lineRenderer.SetPositions(path.ToArray());
        }

        return waypointRenderers;
    }

    private List<List<Vector3>> GetPaths(Point2D[] waypoints, float zPosition, ITileOccupant additionalTileOccupant = null)
    {
        var waypointPaths = new List<List<Vector3>>();
        
        // n waypoints give up to n − 1 segments; fewer than two give none, and segments whose ends
        // are not on a tile are skipped.
        for (int j = 0; j < waypoints.Length - 1; j++)
        {
            var waypointStart = waypoints[j];
            var waypointEnd = waypoints[j + 1];
            
            var path = GetPath(waypointStart, waypointEnd, zPosition, additionalTileOccupant);

            if (path != null)
            {
                waypointPaths.Add(path);
            }
        }

        return waypointPaths;
    }

    private List<Vector3> GetPath(Point2D waypointStart, Point2D waypointEnd, float zPosition, ITileOccupant additionalTileOccupant = null)
    {
        if (!grid.TryGetTile(waypointStart, out var startTiles))
        {
            return null;
        }

        if (!grid.TryGetTile(waypointEnd, out var endTiles))
        {
            return null;
        }

        // Grid points become world positions at the renderer's z, shifted by lineOffset, then get
        // extra points filled in.
        var path = pathfinder.GetPath(startTiles, endTiles, additionalTileOccupant)
            .Select(p => new Vector3(p.x, p.y, zPosition) + lineOffset)
            .ToList();
        
        FillBetweenPoints(path, 10);

        return path;
    }

    private void FillBetweenPoints(List<Vector3> path, int pointsBetweenPointsInclusive)
    {
        // Walks backward so insertions never shift pairs still to be processed. Each pair gains
        // eight points at 0.1 through 0.8 of the way, so from x 0 to x 10 they sit at x 1 to 8.
        // Paths under two points stay unchanged.
        for (var i = path.Count - 1; i >= 1 ; i--)
        {
            var start = path[i - 1];
            var stepVector = (path[i] - start) / pointsBetweenPointsInclusive;

            for (int j = 1; j < pointsBetweenPointsInclusive - 1; j++)
            {
                var newPoint = start + stepVector * j;
                path.Insert(i + j - 1, newPoint);
            }
        }
    }

    private void ClearRenderers()
    {
        lines.ToList().ForEach(l =>
        {
            PoolManager.Instance.ReturnObjectToQueue(l.WaypointRenderer);
        });
        lines.Clear();
    }
}

/// <summary>
/// Pairs a pooled line object with its LineRenderer; clearing returns only the GameObject to the
/// pool.
/// </summary>
class LineWrapper
{
    public LineWrapper(GameObject waypointRenderer, LineRenderer lineRendrer)
    {
        WaypointRenderer = waypointRenderer;
        LineRendrer = lineRendrer;
    }

    public GameObject WaypointRenderer { get; }
    public LineRenderer LineRendrer { get; }
}
