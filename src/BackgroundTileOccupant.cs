/*
 * Keeps the grid points and traversal cost that a given tile occupant reports when constructed,
 * and hands those stored values back through ITileOccupant.
 */
using Assets.Src.Pathfinding;

internal class BackgroundTileOccupant : ITileOccupant
{
    private Point2D[] gridPoints;
    private uint traversalCost;

    public BackgroundTileOccupant(ITileOccupant currentPlacingTower)
    {
        gridPoints = currentPlacingTower.GetGridPoints();

        // Except avoid becoming a wall for mobs
        traversalCost = currentPlacingTower.GetTraversalCost();
    }

    public Point2D[] GetGridPoints()
    {
        return gridPoints;
    }

    public uint GetTraversalCost()
    {
        return traversalCost;
    }
}
