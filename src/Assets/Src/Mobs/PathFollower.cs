using Assets.Src.GridLayout;
using Assets.Src.Pathfinding;
using System.Collections.Generic;
using UnityEngine;
using Assets.Src.Extensions;
using System.Linq;
using Grid = Assets.Src.GridLayout.Grid;

namespace Assets.Src.Mobs
{
    /// <summary>
    /// Walks from waypoint to waypoint along grid paths computed on the TicketMaster workers,
    /// attacking destroyable occupants blocking the next step.
    /// </summary>
    public class PathFollower : PoolObject
    {
        /// <summary>
        /// The speed this creature walks at.
        /// </summary>
        public float movementSpeed = 3.0f;

        /// <summary>
        /// The acceleration of the creature. Basically how fast it reaches full speed.
        /// </summary>
        public float acceleration = 2.0f;

        /// <summary>
        /// The mob will alter it's X position to be ahead or below the path randomly.
        /// This is the part max offset in the negative and positive direction.
        /// </summary>
        public float pathMaxOffsetX = 0.2f;

        /// <summary>
        /// The mob will alter it's Y position to be ahead or below the path randomly.
        /// This is the part max offset in the negative and positive direction.
        /// </summary>
        public float pathMaxOffsetY = 0.2f;

        private Transform[] waypoints;
        private float currentMovementSpeed;
        private Grid grid;
        private Pathfinder pathfinder;
        private Stack<Point2D> path;
        private int waypointIndex;
        private Point2D? currentPathPoint;
        private Vector3 currentTargetLocation;
        private float pathMaxOffsetXCalc, pathMaxOffsetYCalc;
        private Tile allowedPassThrough;
        private TicketMaster ticketMaster;
        private Ticket pathfindingTicket;

        /// <summary>
        /// With no path yet this is int.MaxValue, so pathless followers compare as farthest away.
        /// </summary>
        public int DistanceToTarget => path?.Count ?? int.MaxValue;

        public Vector3 CurrentDirection => currentPathPoint == null 
            ? Vector3.zero 
            : (currentTargetLocation - transform.position).normalized;

        protected virtual void GoalReached()
        {
            Finish();
        }

        public new void Finish()
        {
            // Unsubscribes before being pooled; otherwise a pooled follower would keep requesting
            // paths on invalidation.
            pathfinder.OnPathsInvalidated -= GetPath;
            base.Finish();
        }

        public void Awake()
        {
            grid = FindObjectOfType<Grid>();
            pathfinder = FindObjectOfType<Pathfinder>();
            ticketMaster = FindObjectOfType<TicketMaster>();
            OnReactivated += InitializePathFollower;
        }

        protected void Update()
        {
            // Before any path arrives nothing moves; each frame just retries taking a point.
            if (currentPathPoint == null)
            {
                if (GetNextTargetLocation() == null)
                {
                    return;
                }
            }

            if (DidReachPathPoint(currentTargetLocation, transform.position))
            {
                // If there are no more path nodes, go to the next waypoint
                if (path.Count == 0)
                {
                    waypointIndex += 1;

                    // if there are no more waypoints, the mob has successfully reached the base and is destroyed
                    if (waypointIndex >= waypoints.Length)
                    {
                        GoalReached();
                        return;
                    }

                    // Otherwise wait here for the path of the next leg
                    GetPath();
                    currentPathPoint = null;
                }
                else
                {
                    GetNextTargetLocation();
                }
            }

            // Target tile isn't the same as the regular path because we can never move diagonally
            TileOccupant newAttackTarget = GetAttackTarget();

            SkipStepIfTargetDied(newAttackTarget);

            currentAttackTarget = newAttackTarget;
            // A follower waiting for a new path does not attack; it moves straight to its current
            // target.
            if (pathfindingTicket == null && currentAttackTarget != null)
            {
                UpdateAttackBehaviour(currentAttackTarget);
                // Stops 0.35 units from the path point toward the target, so the mob stands
                // against the blocker instead of inside it.
                Vector3 attackTargetWithOffsetApplied = (currentAttackTarget.transform.position - currentTargetLocation)
                    .normalized * 0.35f + currentTargetLocation;
                MoveTowards(attackTargetWithOffsetApplied);
            }
            else
            {
                MoveTowards(currentTargetLocation);
            }
        }

        /// <summary>
        /// When the blocker dies, its tile is popped as the next target so the mob walks on.
        /// </summary>
        private void SkipStepIfTargetDied(TileOccupant newAttackTarget)
        {
            // Need to lose the target while still chasing it
            if (currentAttackTarget != null && newAttackTarget == null)
            {
                // Target tile isn't the same as the regular path because we can never move diagonally
                GetNextTargetLocation();
            }
        }

        private void MoveTowards(Vector3 target)
        {
            // Speed rises by acceleration per second up to movementSpeed; it is never reset here,
            // so after a stop the mob resumes at full speed.
            currentMovementSpeed = Mathf.Clamp(currentMovementSpeed + Time.deltaTime * acceleration, 0f, movementSpeed);
            transform.position = Vector3.MoveTowards(transform.position, target, currentMovementSpeed * Time.deltaTime);
        }

        private TileOccupant currentAttackTarget;
        /// <summary>
        /// Method called to update this path follower
        /// Override this to make your own mob
        /// </summary>
        public virtual void UpdateAttackBehaviour(TileOccupant attackTarget)
        {
            // 1 damage per second, scaled by frame time.
            float damage = 1.0f * Time.deltaTime;
            attackTarget.TakeDamage(damage);
        }

        /// <summary>
        /// This function is given the waypoints the mob must walk along, places the mob on the first one
        /// and requests a path towards the next one.
        /// </summary>
        /// <param name="waypoints">An array of path points that are generated by the level.</param>
        public void FollowWaypoints(Transform[] waypoints)
        {
            this.waypoints = waypoints;

            // One random offset per follower, kept for its whole walk so each mob stays in its own
            // lane.
            pathMaxOffsetXCalc = Random.Range(-pathMaxOffsetX, pathMaxOffsetX);
            pathMaxOffsetYCalc = Random.Range(-pathMaxOffsetY, pathMaxOffsetY);

            transform.position = new Vector3(waypoints[0].position.x, waypoints[0].position.y);
            // The mob starts at waypoint 0, so its first path leads to waypoint 1.
            waypointIndex = 1;
            GetPath();
        }

        /// <summary>
        /// Takes the next point off the path and makes it the current target location,
        /// applying this mob's random offset.
        /// </summary>
        /// <returns>Returns the next path point, or null if there are no more points to walk to</returns>
        private Point2D? GetNextTargetLocation()
        {
            if (path == null || path.Count <= 0)
            {
                return null;
            }

            currentPathPoint = path.Pop();
            // Z is fixed at 1 for every path point.
            currentTargetLocation = new Vector3(currentPathPoint.Value.x + pathMaxOffsetXCalc, currentPathPoint.Value.y + pathMaxOffsetYCalc, 1);
            return currentPathPoint;
        }

        private void InitializePathFollower()
        {
            // Reset on reuse from the pool; FollowWaypoints must be called again before the
            // follower moves.
            waypointIndex = 0;
            path = null;
            currentPathPoint = null;
            pathfinder.OnPathsInvalidated += GetPath;
        }

        private TileOccupant GetAttackTarget()
        {
            // Assumes path is set; Update only gets here after a path point was taken.
            if (path.Count == 0)
            {
                // Wait for the new waypoint
                return null;
            }

            Point2D nextPathPoint = path.Peek();

            ITileOccupant occupant = grid.GetOccupant(nextPathPoint);
            if (occupant == null)
            {
                return null;
            }

            // The tile the path was started from is not treated as a blocker, so the mob is not
            // stuck on its own starting tile.
            if (occupant == allowedPassThrough?.tileOccupant)
            {
                return null;
            }

            // Can't attack it so just wait
            TileOccupant tileOccupant = occupant as TileOccupant;
            if (tileOccupant != null && tileOccupant.Destroyable)
            {
                return tileOccupant;
            }

            return null;
        }

        private bool DidReachPathPoint(Vector3 target, Vector3 position)
        {
            return Mathf.Approximately(position.x, target.x) && Mathf.Approximately(position.y, target.y);
        }

        /// <summary>
        /// Also the OnPathsInvalidated handler; the list of invalidated paths is not read.
        /// </summary>
        private void GetPath(IReadOnlyList<IReadOnlyList<Point2D>> invalidatedPaths = null)
        {
            if (waypoints == null || waypointIndex >= waypoints.Length)
            {
                return;
            }

            // The current path point wins over the rounded position, since the mob may be between
            // tiles.
            Point2D startingPoint = currentPathPoint ?? new Point2D(
                (int)Mathf.Round(transform.position.x),
                (int)Mathf.Round(transform.position.y));

            Tile startWaypointTile;
            if (!grid.TryGetTile(startingPoint, out Tile startTile))
            {
                Debug.LogWarning("Could not get starting point for PathFollower " + name);
                return;
            }

            if (waypointIndex >= waypoints.Length)
            {
                Debug.LogWarning($"Waypoint index {waypointIndex} invalid for list with {waypoints.Length} waypoints");
                return;
            }

            // We need to start behind the last waypoint we took so we don't get stuck in tile occupant while recalculating
            // This avoids a scenario where we are about to reach a new tile, recalculate the path and have our starting position
            // be next to the entry, if the recalculated path pops the next tile off we continue normally, however if the recalculated
            // path picks up the entry node again we will retrace our steps
            if (!grid.TryGetTile(new Point2D(
                waypoints[waypointIndex - 1].position.x,
                waypoints[waypointIndex - 1].position.y), out startWaypointTile))
            {
                Debug.LogWarning("Could not get ending point for PathFollower " + name);
                return;
            }

            if (!grid.TryGetTile(new Point2D(
                waypoints[waypointIndex].position.x, 
                waypoints[waypointIndex].position.y), out Tile endTile))
            {
                Debug.LogWarning("Could not get ending point for PathFollower " + name);
                return;
            }

            // Cancels any request still in flight, so only the newest path ever reaches
            // SetNewPath.
            ticketMaster.ReturnTicket(pathfindingTicket);
            pathfindingTicket = ticketMaster.GetTicket(new TicketRequest
            {
                id = GetInstanceID(),
                ticketPriority = GetPathfindingPriority(),
                processingRequest = () =>
                {
                    // Runs on a worker thread; the start, end and starting point are captured here
                    // on the main thread.
                    Stack<Point2D> newPath = pathfinder.GetPath(startWaypointTile, endTile);

                    // If the path from the previous waypoint passes the mob's position, the path
                    // is trimmed to start there.
                    var indexOfExistingTile = newPath.FindIndex(p => p == startingPoint);
                    if (indexOfExistingTile != -1)
                    {
                        // Skip enumerates top-first; the inner Stack reverses that order and the
                        // outer Stack restores it, so the start point is on top again.
                        return new Stack<Point2D>(new Stack<Point2D>(newPath.Skip(indexOfExistingTile)));
                    }

                    // Otherwise the path is computed straight from the mob's own tile.
                    return pathfinder.GetPath(startTile, endTile);
                },
                listener = result => SetNewPath(result as Stack<Point2D>, startTile)
            });
        }

        private void SetNewPath(Stack<Point2D> path, Tile startTile)
        {
            // Cleared first, which lets the attack behaviour run again in Update.
            pathfindingTicket = null;
            if (currentPathPoint != null)
            {
                RemoveBacktrackingSteps(path, (Point2D)currentPathPoint);
            }
            this.path = path;
            allowedPassThrough = startTile;
            // Clearing this makes the next Update pop the first point of the new path.
            currentPathPoint = null;
        }

        /// <summary>
        /// If the current point appears within the next three free steps of the new path, those
        /// steps are popped so the mob does not turn back.
        /// </summary>
        private void RemoveBacktrackingSteps(Stack<Point2D> path, Point2D currentPathPoint)
        {
            if (path?.Count > 1)
            {
                // Skip the first entry as that's the current tile
                int stepsToRemove = 0;
                bool foundCurrentPathPoint = false;
                // Looks at entries 2 to 4; entry 1 is the tile being stood on.
                foreach (Point2D nextTile in path.Skip(1).Take(3))
                {
                    if (!grid.TryGetTile(nextTile, out Tile nextTileWithCollisionData))
                    {
                        break;
                    }

                    if (nextTileWithCollisionData.tileOccupant != null)
                    {
                        break;
                    }

                    stepsToRemove++;

                    if (currentPathPoint == nextTile)
                    {
                        foundCurrentPathPoint = true;
                        break;
                    }
                }

                // Nothing is removed unless the current point was actually found before an
                // occupied or missing tile.
                if (foundCurrentPathPoint == false)
                {
                    return;
                }

                for (int i = 0; i < stepsToRemove; i++)
                {
                    path.Pop();
                }
            }
        }

        /// <summary>
        /// Paths that leave the mob stuck jump the queue; others wait behind them.
        /// </summary>
        private TicketPriority GetPathfindingPriority()
        {
            if (path == null || path.Count <= 1)
            {
                // Need this ASAP as otherwise we are stuck
                return TicketPriority.High;
            }

            Point2D nextTile = path.Peek();
            if (!grid.TryGetTile(nextTile, out Tile nextTileWithCollisionData))
            {
                // Next tile is out of bounds, high prio that we find a new tile
                return TicketPriority.High;
            }

            if (nextTileWithCollisionData.tileOccupant != null)
            {
                // Need to find a way around the next tile since it is blocked
                return TicketPriority.High;
            }

            // Not blocking - Do it when you can
            return TicketPriority.Low;
        }
    }
}
