using UnityEngine;

/// <summary>
/// Moves the tower it sits on onto the grid point under a world position.
/// </summary>
public class GridSnap : MonoBehaviour
{
    /// <summary>
    /// TowerUi shifts the pointer by this much before snapping.
    /// </summary>
    public float snapValue = 0.5f;

    private TileOccupant tileOccupant;

    private void Awake()
    {
        this.tileOccupant = GetComponent<TileOccupant>();
    }

    public void Move(Vector3 position)
    {
        this.tileOccupant.MoveTo(new Point2D(position));
    }
}
