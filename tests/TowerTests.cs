/*
 * Checks tower placement and shooting on the level. Program.Run feeds drag and drop commands, and
 * the tests check where the tower snaps, whether it is placed and paid for, the placement
 * indicators, and the buttons once money runs short. The shooting tests spawn towers and goblins
 * directly and check the damage, the explosion's drop-off and the arrow's straight flight.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Src.Mobs;
using Assets.Src.Towers;
using Assets.Src.Utility;
using Assets.Src.Weapons;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TowerTests
{
    [Fact]
    public void ADroppedTowerIsPlacedWhereThePointerSnapsAndPaidFor()
    {
        var level = Play.Level();
        var dragCamera = level.camera.GetComponent<DragCamera>();
        Program.Run("drag", "0", "-5.8", "8.2");
        var tower = level.towerList.GetCurrentPlacingTower();
        Assert.Equal(new Vector3(-6, 9), tower.transform.position);
        // The pointer at (-5.8, 8.2) puts the tower at (-6, 9). Camera dragging is off while
        // placing, so the camera stays at its start.
        Assert.False(dragCamera.enabled);

        Program.Run("drag", "0", "-3.8", "8.2");
        Assert.Equal(new Vector3(-4, 9), tower.transform.position);
        Assert.Equal(new Vector3(0, 0, -10), level.camera.transform.position);

        Program.Run("drop");
        Assert.True(tower.IsPlaced);
        Assert.Same(tower, level.grid.GetOccupant(new Point2D(-3, 10)));
        // The tower cost 100 of the starting 250.
        Assert.Equal(150, level.currency.CurrentCurrency);
        Assert.True(dragCamera.enabled);
        Assert.Null(level.towerList.GetCurrentPlacingTower());
    }

    [Fact]
    public void TowersOnTakenTilesOrWithoutTheMoneyAreRefused()
    {
        var level = Play.Level();
        Program.Run("drag", "0", "-1.8", "8.2");
        var onWall = level.towerList.GetCurrentPlacingTower();
        Program.Run("drop");
        // Over the wall the drop is refused: the tower is disabled and nothing is charged.
        Assert.False(onWall.gameObject.activeSelf);
        Assert.Equal(250, level.currency.CurrentCurrency);

        Program.Run("drag", "0", "5.8", "8.2");
        var unpaid = level.towerList.GetCurrentPlacingTower();
        // Spending after the drag starts leaves 70, too little for this tower, so the drop is
        // refused.
        level.currency.DoSpend(180);
        Program.Run("drop");
        Assert.False(unpaid.gameObject.activeSelf);
        Assert.Equal(70, level.currency.CurrentCurrency);

        var canonButton = level.towerList.towers[0];
        Assert.False(canonButton.towerButton.interactable);
        // The first button can no longer be afforded, so it is disabled and its icon takes the
        // button's disabled colour. The second tower can still be bought for 70.
        Assert.Equal(canonButton.towerButton.colors.disabledColor, canonButton.icon.color);
        Assert.True(level.towerList.towers[1].towerButton.interactable);
        Program.Run("drag", "0", "5.8", "8.2");
        // Dragging a disabled button starts no placement, and the drop charges nothing.
        Assert.Null(level.towerList.GetCurrentPlacingTower());
        Program.Run("drop");
        Assert.Equal(70, level.currency.CurrentCurrency);
    }

    [Fact]
    public void TheCanonHitsItsTargetWithTheTowersDamageAndTheRockExplosionPlaysOnce()
    {
        var level = Play.Level(l => l.canonSpecification.damage = 12);
        Play.Spawn<Tower>(level.canonTower, 0, -4);
        var target = Play.Spawn<Creature>(level.goblin, 2, -4);

        Assert.True(Play.Run(4, () => target.GetCurrentHealth() < 30));
        // 30 health less the tower's 12 damage.
        Assert.Equal(18, target.GetCurrentHealth());
        var explosion = Object.FindObjectsOfType<OneOffAnimation>().Single();
        // The rock's explosion animation plays at the target and disables itself within 0.6 s.
        Assert.True(Vector2.Distance(explosion.transform.position, target.transform.position) < 0.5f);
        Assert.True(Play.Run(0.6f, () => !explosion.gameObject.activeSelf));
    }

    [Fact]
    public void TheExplosionHurtsOtherMobsByDropOffBandButNotTheTargetAgain()
    {
        var level = Play.Level(l => l.canonSpecification.damage = 12);
        Play.Spawn<Tower>(level.canonTower, 0, -4);
        var target = Play.Spawn<Creature>(level.goblin, 2, -4);
        var inner = Play.Spawn<Creature>(level.goblin, 2.3f, -4);
        var outer = Play.Spawn<Creature>(level.goblin, 2.9f, -4);
        var far = Play.Spawn<Creature>(level.goblin, 3.9f, -4);

        Assert.True(Play.Run(4, () => target.GetCurrentHealth() < 30));
        // The target loses the full 12 only once. inner, 0.3 away, ends at 30 - 0.7 x 12 = 21.6,
        // and outer, 0.9 away, at 30 - 0.3 x 12 = 26.4.
        Assert.Equal(18, target.GetCurrentHealth());
        // The tower's 12 damage: 70% within 0.5, 30% within 1.5, nothing beyond.
        Assert.Equal(21.6, inner.GetCurrentHealth(), 4);
        Assert.Equal(26.4, outer.GetCurrentHealth(), 4);
        Assert.Equal(30, far.GetCurrentHealth());

        // A rock set not to explode on disable only hits its target.
        level = Play.Level(l => l.rock.GetComponent<Explosion>().explodeOnGameObjectDisable = false);
        Play.Spawn<Tower>(level.canonTower, 0, -4);
        target = Play.Spawn<Creature>(level.goblin, 2, -4);
        inner = Play.Spawn<Creature>(level.goblin, 2.3f, -4);
        Assert.True(Play.Run(4, () => target.GetCurrentHealth() < 30));
        // Two more frames give any explosion time to hit or to show before the checks.
        Play.Run(0.04f);
        Assert.Equal(30, inner.GetCurrentHealth());
        Assert.Empty(Object.FindObjectsOfType<OneOffAnimation>());
    }

    [Fact]
    public void TheArrowTowerShootsStraightAtTheMobNearestItsGoal()
    {
        var level = Play.Level();
        var standing = Play.Spawn<Creature>(level.goblin, 2, -4);
        var walking = Play.Spawn<Creature>(level.goblin, 0, 0);
        // Held still at (0, 0) while it follows waypoints, so it gets a distance to its target.
        // The standing goblin never follows any.
        walking.movementSpeed = 0;
        walking.FollowWaypoints(new[] { new GameObject("From").transform, new GameObject("To").transform }
            .Select((t, i) => { t.position = new Vector3(3 + 13 * i, -4 + 4 * i); return t; }).ToArray());
        Assert.True(Play.Run(1, () => walking.DistanceToTarget < int.MaxValue));

        Play.Spawn<Tower>(level.arrowTower, 0, -4);
        var flight = new List<Vector3>();
        Assert.True(Play.Run(2, () =>
        {
            flight.AddRange(Object.FindObjectsOfType<Projectile>().Select(p => p.transform.position));
            return walking.GetCurrentHealth() < 30;
        }));

        // The arrow takes 8. The standing goblin is nearer the tower but is not shot.
        Assert.Equal(22, walking.GetCurrentHealth());
        Assert.Equal(30, standing.GetCurrentHealth());
        var start = new Vector3(0.5f, -2.5f);
        var direction = (walking.transform.position - start).normalized;
        Assert.True(flight.Count > 2);
        // Every recorded projectile position has a zero cross product with the line from (0.5,
        // -2.5) to the unmoving goblin, so the arrow flies straight.
        Assert.All(flight, p => Assert.True(Mathf.Approximately(0, (p - start).x * direction.y - (p - start).y * direction.x)));
    }

    [Fact]
    public void PlacementIndicatorsShowWhilePlacingAndHideOncePlaced()
    {
        var level = Play.Level();
        Program.Run("drag", "0", "5.8", "8.2");
        var tower = level.towerList.GetCurrentPlacingTower();
        var range = tower.GetComponentsInChildren<RangeIndicator>().Single().GetComponent<SpriteRenderer>();
        var tiles = tower.GetComponentsInChildren<Image>().Where(i => i.name == "GridTile").ToArray();
        var axes = tower.GetComponentsInChildren<RawImage>();
        Assert.True(range.enabled);
        Assert.Equal(new Vector3(5, 5, 1), range.transform.localScale);
        Assert.Equal(Level.Green, range.color);
        Assert.Equal(4, tiles.Count(t => t.enabled && t.color.Equals(Level.Red)));
        Assert.Equal(12, tiles.Count(t => t.enabled && t.color.Equals(Level.Green)));
        Assert.All(axes, a => Assert.True(a.enabled));

        Program.Run("drag", "0", "-1.8", "8.2");
        // Over the wall the range turns red, and so do more tile markers.
        Assert.Equal(Level.Red, range.color);
        Assert.Equal(8, tiles.Count(t => t.color.Equals(Level.Red)));

        Program.Run("drag", "0", "5.8", "8.2");
        Assert.Equal(Level.Green, range.color);
        Program.Run("drop");
        Assert.False(range.enabled);
        Assert.All(tiles, t => Assert.False(t.enabled));
        Assert.All(axes, a => Assert.False(a.enabled));
    }
}
