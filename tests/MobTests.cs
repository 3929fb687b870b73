/*
 * Checks creatures on the level: walking their legs to the goal, going round or attacking towers
 * in the way, taking damage and paying on death, coming back from the pool reset, and showing a
 * health bar after damage. Most tests let Play.Run step frames until a condition holds and then
 * assert on what was recorded along the way.
 */
using System;
using System.Linq;
using Assets.Src.Mobs;
using Assets.Src.Towers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MobTests
{
    /// <summary>
    /// The level with one round of one fast goblin on the default waypoints, towers that don't shoot,
    /// and the goblin's first frame run.
    /// </summary>
    private static (Level, Creature) OneGoblin(float speed, Action<Level> setup = null)
    {
        // An acceleration of 1000 gets the goblin to full speed almost at once. The single round
        // has no delays and spawns one goblin.
        var level = Play.Level(l =>
        {
            var creature = l.goblin.GetComponent<Creature>();
            creature.movementSpeed = speed;
            creature.acceleration = 1000;
            l.canonTower.GetComponent<Tower>().fixedFireRate = true;
            l.spawner.rounds = new[] { RoundTests.Round(RoundStart.WaitForPreviousToStart, 0, 0, new Transform[0], l.goblin, 1, 1) };
            setup?.Invoke(l);
        });
        // Two frames let the round start and spawn the goblin, so exactly one Creature exists.
        Play.Run(0.04f);
        return (level, UnityEngine.Object.FindObjectsOfType<Creature>().Single());
    }

    /// <summary>
    /// Compares in 2D, so the z of the transform is ignored.
    /// </summary>
    private static float Distance(Creature creature, float x, float y) => Vector2.Distance(creature.transform.position, new Vector2(x, y));

    [Fact]
    public void AMobWalksEveryLegAndDiesAtTheGoalWithoutPaying()
    {
        // A sprite drawn facing left, and a turn waypoint off the tile centre that rounds to (-8, -6).
        var (level, goblin) = OneGoblin(20, l =>
        {
            l.goblin.GetComponent<Creature>().mobSpriteIsFacingRight = false;
            l.spawner.defaultWaypoints[1].position = new Vector3(-7.6f, -5.6f);
        });
        float nearTurn = 100, nearGap = 100;
        int facingTheWay = 0, facingBack = 0;
        Assert.True(Play.Run(8, () =>
        {
            nearTurn = Math.Min(nearTurn, Distance(goblin, -8, -6));
            nearGap = Math.Min(nearGap, Distance(goblin, -1.5f, 4.5f));
            // While the goblin walks right, a sprite drawn facing left must be flipped. facingBack
            // counts the frames where it was not.
            if (goblin.CurrentDirection.x > 0.1f)
            {
                _ = goblin.mainSprite.flipX ? facingTheWay++ : facingBack++;
            }

            return !goblin.gameObject.activeSelf;
        }));

        // Passing within 0.5 of (-8, -6) shows the goblin walks to the rounded tile. Passing
        // within 1 of (-1.5, 4.5) shows it goes through the wall's gap.
        Assert.InRange(nearTurn, 0, 0.5f);
        Assert.InRange(nearGap, 0, 1);
        Assert.True(facingTheWay > 0);
        Assert.Equal(0, facingBack);
        // The currency is still the starting 250: dying at the goal pays nothing, unlike the 5
        // that a death by damage pays below.
        Assert.Equal(250, level.currency.CurrentCurrency);
    }

    [Fact]
    public void AMobRepathsAroundATowerThatLandsOnItsPath()
    {
        var (level, goblin) = OneGoblin(6);
        Assert.True(Play.Run(8, () => goblin.transform.position.x > 0));
        // The goblin is already past x = 0, so the first tile at x = 10 on the route lies ahead of
        // it.
        var path = level.pathfinder.GetPath(level.Tile(-8, -6), level.Tile(16, 0)).ToArray();
        var ahead = path.First(p => p.x == 10);
        var tower = Play.Spawn<Tower>(level.canonTower, ahead.x, ahead.y);
        Assert.True(tower.IsPlaced);

        Assert.True(Play.Run(8, () => !goblin.gameObject.activeSelf));
        // The tower keeps full health, so the goblin walked round it rather than attacking it.
        Assert.Equal(tower.GetMaxHealth(), tower.GetCurrentHealth());
    }

    [Fact]
    public void AMobAttacksADestroyableTowerInItsWayUntilItDies()
    {
        // A tower with 1 health blocks the gap. The goblin destroys it, its tile is freed, and the
        // goblin then goes on to the goal.
        var (level, goblin) = OneGoblin(20, l => l.canonTower.GetComponent<Tower>().Health = 1);
        var tower = Play.Spawn<Tower>(level.canonTower, -2, 4);
        Assert.True(tower.IsPlaced);

        Assert.True(Play.Run(10, () => !tower.gameObject.activeSelf));
        Assert.Null(level.grid.GetOccupant(new Point2D(-2, 4)));
        Assert.True(goblin.gameObject.activeSelf);
        Assert.True(Play.Run(8, () => !goblin.gameObject.activeSelf));
        Assert.True(Distance(goblin, 16, 0) < 0.5f);
    }

    [Fact]
    public void DamageLowersHealthAndADeathByDamagePaysCoins()
    {
        var level = Play.Level();
        var goblin = Play.Spawn<Creature>(level.goblin, 0, 0);
        var died = 0;
        goblin.OnDied += d => died++;

        goblin.TakeDamage(10);
        Assert.Equal(20, goblin.GetCurrentHealth());
        Assert.Equal(0, died);
        goblin.TakeDamage(20);
        Assert.Equal(1, died);
        // 250 plus the 5 that this goblin pays.
        Assert.Equal(255, level.currency.CurrentCurrency);
        Assert.False(goblin.gameObject.activeSelf);
    }

    [Fact]
    public void PooledObjectsComeBackReinitialised()
    {
        var level = Play.Level();
        var tower = Play.Spawn<Tower>(level.canonTower, 6, 6);
        tower.TakeDamage(100);
        // The killed tower went back to the pool and is the copy handed out again, unlocked and
        // healed to 100.
        Assert.Same(tower.gameObject, PoolManager.GetObject(level.canonTower));
        Assert.False(tower.IsPlaced);
        Assert.Equal(100, tower.GetCurrentHealth());

        var goblin = Play.Spawn<Creature>(level.goblin, 0, 0);
        goblin.FollowWaypoints(level.spawner.defaultWaypoints);
        // Following waypoints sets DistanceToTarget below int.MaxValue, so its reset can be seen
        // below.
        Assert.True(Play.Run(1, () => goblin.DistanceToTarget < int.MaxValue));
        goblin.TakeDamage(10);
        goblin.TakeDamage(100);
        // Copies are drawn until this goblin's own object is handed out.
        GameObject again;
        do
        {
            again = PoolManager.GetObject(level.goblin);
        }
        while (again != goblin.gameObject);

        Assert.Equal(30, goblin.GetCurrentHealth());
        Assert.Equal(int.MaxValue, goblin.DistanceToTarget);
    }

    [Fact]
    public void HealthBarsShowTheFillAndHideAtFullHealthAndAfterAWhile()
    {
        var level = Play.Level();
        var goblin = Play.Spawn<Creature>(level.goblin, 0, 0);
        var images = goblin.GetComponentsInChildren<Image>();
        Play.Run(0.04f);
        Assert.All(images, i => Assert.False(i.enabled));

        goblin.TakeDamage(15);
        Play.Run(0.04f);
        Assert.All(images, i => Assert.True(i.enabled));
        // 15 of 30 health gives a fill of 0.5.
        Assert.Equal(0.5f, images.Single(i => i.name == "HealthFill").fillAmount);
        Play.Run(2.8f);
        Assert.All(images, i => Assert.True(i.enabled));
        // The bar hides somewhere between 2.84 and 3.14 seconds after the damage.
        Assert.True(Play.Run(0.3f, () => images.All(i => !i.enabled)));
    }
}
