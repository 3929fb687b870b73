/*
 * Colours the tile images under a tower that is being placed. A tile gets the occupied colour when
 * its world position matches one of the tower's grid points or a collision reported by the scene's
 * Grid, and the free colour otherwise. The tiles show only until the tower is placed, and the
 * colouring is recomputed every frame.
 */
using Assets.Src.GridLayout;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GridUi : MonoBehaviour
{
    public Assets.Src.Towers.Tower tower;
    public Image[] tiles;

    public Color notOccupiedColor;
    public Color occupiedColor;

    private Grid grid;

    private void Awake()
    {
        this.grid = FindObjectOfType<Grid>();
    }

    private void Update()
    {
        if (this.tower.IsPlaced)
        {
            this.Hide();
            return;
        }

        this.Show();

        // ToDictionary throws if two tiles produce equal Point2D keys.
        var tilesInWorldSpace = tiles.ToDictionary(t => new Point2D(t.transform.position));
        var tileCollisions = this.grid.TestCollision(tilesInWorldSpace.Keys.ToArray(), this.tower);
        var towerGridPoints = this.tower.GetGridPoints();

        foreach (var tileAndPoint in tilesInWorldSpace)
        {
            if (towerGridPoints.Any(g => g == tileAndPoint.Key))
                tileAndPoint.Value.color = this.occupiedColor;
            else if (tileCollisions.Any(c => c.X == tileAndPoint.Key.x && c.Y == tileAndPoint.Key.y))
                tileAndPoint.Value.color = this.occupiedColor;
            else
                tileAndPoint.Value.color = this.notOccupiedColor;
        }
    }

    private void Show()
    {
        foreach(var tile in tiles)
            tile.enabled = true;
    }

    private void Hide()
    {
        foreach (var tile in tiles)
            tile.enabled = false;
    }
}
