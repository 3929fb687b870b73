using System;

namespace Assets.Src.GridLayout
{
    /// <summary>
    /// One grid tile and the occupant standing on it, if any.
    /// </summary>
    [Serializable]
    public class Tile
    {
        public Point2D location;
        public ITileOccupant tileOccupant;
    }
}
