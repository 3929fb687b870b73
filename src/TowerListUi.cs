/*
 * Returns the tower being dragged from the first list entry that has one, or null when no entry
 * has one.
 */
using System.Linq;
using UnityEngine;

public class TowerListUi : MonoBehaviour
{
    public TowerUi[] towers;

    public TileOccupant GetCurrentPlacingTower() =>
        this.towers.FirstOrDefault(t => t.CurrentPlacingTower != null)
                   ?.CurrentPlacingTower;
}
