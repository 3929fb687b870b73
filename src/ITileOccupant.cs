/// <summary>
/// Anything that holds grid tiles and makes stepping onto them cost more.
/// </summary>
public interface ITileOccupant
{
    Point2D[] GetGridPoints();

    uint GetTraversalCost();
}
