/*
 * Creates every object of one tower-defence level in the constructor: named GameObjects get
 * components whose fields are filled in here. Private static helpers make a positioned object, an
 * inactive template or a blank sprite, and build occupants, mobs, health bars, towers and tower
 * buttons from those. The constructor then links their results to each other. Order matters
 * wherever one object is stored in another: the explosion template exists before the
 * AnimationHelper takes it, the projectiles before the towers that fire them, and towerList before
 * Routes reads it.
 */
using System.Linq;
using Assets.Src;
using Assets.Src.Mobs;
using Assets.Src.Pathfinding;
using Assets.Src.Player;
using Assets.Src.Towers;
using Assets.Src.Utility;
using Assets.Src.Weapons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Weapons;
using Grid = Assets.Src.GridLayout.Grid;

/// <summary>
/// Builds the one level, the part a scene plays in the engine. Everything is made before the scene
/// loads; prefabs are kept inactive. Art is blank: sprites carry only a name and a size.
/// </summary>
public class Level
{
    /// <summary>
    /// Mob templates are put on this layer, and the rock's Explosion masks with 1 &lt;&lt; 8 = 256,
    /// so it reaches only objects on this layer.
    /// </summary>
    public const int MobLayer = 8;
    /// <summary>
    /// Green and Red are half transparent (alpha 0.5) for indicators drawn over the map; Red also
    /// fills health bars, over an opaque Grey back.
    /// </summary>
    public static readonly Color Green = new Color(0, 1, 0, 0.5f), Red = new Color(1, 0, 0, 0.5f), Grey = new Color(0.3f, 0.3f, 0.3f);

    public readonly Camera camera;
    public readonly SpriteRenderer background;
    public readonly Grid grid;
    public readonly Pathfinder pathfinder;
    public readonly TicketMaster ticketMaster;
    public readonly PlayerCurrency currency;
    public readonly TileOccupant spawn, goal;
    public readonly TileOccupant[] wall;
    public readonly LevelSpawner spawner;
    public readonly GameObject goblin, orc, rock, arrow, rockExplosion, canonTower, arrowTower;
    public readonly ScriptableTower canonSpecification, arrowSpecification;
    public readonly TowerListUi towerList;
    public readonly TextMeshProUGUI money, roundNumber;
    public readonly WaypointPathRenderer routes, placingRoutes;

    public Level()
    {
        camera = Make("Main Camera", 0, 0).AddComponent<Camera>();
        // At z -10 the camera sits in front of the rest, which is made at z 0; an orthographic
        // size of 6 shows 12 world units from the bottom of the screen to the top.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.orthographicSize = 6;
        // The 40 by 40 sprite is centred on its pivot, so with the pivot at (-0.5, -0.5) the
        // background spans -20.5 to 19.5 on both axes; BoundedCamera receives this renderer as its
        // spriteBounds.
        background = Make("Background", -0.5f, -0.5f).AddComponent<SpriteRenderer>();
        background.sprite = Art("grass", 40, 40, 0);
        camera.gameObject.AddComponent<BoundedCamera>().spriteBounds = background;
        camera.gameObject.AddComponent<DragCamera>();

        grid = Make("Grid", 0, 0).AddComponent<Grid>();
        grid.gridSize = 40;
        pathfinder = Make("Pathfinder", 0, 0).AddComponent<Pathfinder>();
        ticketMaster = Make("TicketMaster", 0, 0).AddComponent<TicketMaster>();
        currency = Make("PlayerCurrency", 0, 0).AddComponent<PlayerCurrency>();
        // Replaces the field's default of 100, which PlayerCurrency.Awake copies into
        // CurrentCurrency; 250 buys two canons at 100 each and leaves 50, short of an arrow
        // tower's 60.
        currency.startingCurrency = 250;

        rockExplosion = Prefab("RockExplosion");
        rockExplosion.AddComponent<SpriteRenderer>().sprite = Art("rock explosion", 1.5f, 1.5f, 0);
        // The end message is AnimationEnded, the name of OneOffAnimation's private method that
        // calls Finish to hand the explosion back to the pool, so the two names must stay equal.
        var explosionClip = rockExplosion.AddComponent<Animator>();
        explosionClip.clipLength = 0.5f;
        explosionClip.eventMessage = "AnimationEnded";
        rockExplosion.AddComponent<OneOffAnimation>();
        Make("AnimationHelper", 0, 0).AddComponent<AnimationHelper>().oneOffAnimations = new OneOffAnimationPrefabs { rockExplosion = rockExplosion };

        // Walk-through spawn and goal markers, and a wall across the whole grid with one gap at y 4..5.
        spawn = Occupant("Spawn", -16, 0, 1);
        spawn.CanWalkThrough = true;
        goal = Occupant("Goal", 16, 0, 1);
        goal.CanWalkThrough = true;
        pathfinder.defaultStartingPoint = spawn;
        pathfinder.endPoint = goal;
        // Range(-10, 20) yields i = -10 through 9; dropping i = 2 leaves 19 two-by-two pieces at x
        // -2 and y -20, -18, ..., 18, each sprite centred half a unit up and right.
        wall = Enumerable.Range(-10, 20).Where(i => i != 2).Select(i => Occupant("Wall", -2, 2 * i, 2)).ToArray();

        // Arguments are health, coins paid on death and movement speed: an orc has 80 health to a
        // goblin's 30 and pays 12 coins to its 5.
        goblin = Mob("Goblin", 30, 5, 3);
        orc = Mob("Orc", 80, 12, 2);
        spawner = Make("LevelSpawner", 0, 0).AddComponent<LevelSpawner>();
        spawner.defaultWaypoints = Waypoints((-16, 0), (-8, -6), (16, 0));
        // Each Wave call takes a delay, its waypoints and (template, count, spawn rate) tuples.
        // The first round sends 3 goblins with an empty waypoint array. The second shows a warning
        // and sends 2 orcs on their own route from (-16, -10). The third waits for the previous
        // round to finish and mixes 2 goblins and 1 orc on the default route.
        spawner.rounds = new[]
        {
            new Round { roundStart = RoundStart.WaitForPreviousToStart, roundDelay = 5, waves = new[] { Wave(0, new Transform[0], (goblin, 3, 1.5f)) } },
            new Round { roundStart = RoundStart.WaitForPreviousToStart, roundDelay = 15, roundWarning = "Orcs take another road",
                waves = new[] { Wave(2, Waypoints((-16, -10), (16, 0)), (orc, 2, 2)) } },
            new Round { roundStart = RoundStart.WaitForPreviousToFinish, waves = new[] { Wave(0, spawner.defaultWaypoints, (goblin, 2, 1), (orc, 1, 1)) } },
        };

        rock = Prefab("Rock");
        var curvedProjectile = rock.AddComponent<CurvedProjectile>();
        curvedProjectile.speed = 8;
        curvedProjectile.damage = 15;
        curvedProjectile.directionChangeSpeed = 360;
        curvedProjectile.acceleration = 12;
        Make("RockSprite", 0, 0, rock.transform).AddComponent<SpriteRenderer>().sprite = Art("rock", 0.4f, 0.4f, 0);
        var explosion = rock.AddComponent<Explosion>();
        explosion.explodeOnGameObjectDisable = true;
        explosion.layerMask = 1 << MobLayer;

        arrow = Prefab("Arrow");
        arrow.AddComponent<SpriteRenderer>().sprite = Art("arrow", 0.6f, 0.1f, 0);
        // Projectile.Update counts a hit once the arrow is within one frame's flight: at speed 12
        // and 60 frames a second that is 0.2 units. Tower.FireAtNearestCreature overwrites this
        // damage on each shot with the specification's, also 8.
        var arrowProjectile = arrow.AddComponent<Projectile>();
        arrowProjectile.speed = 12;
        arrowProjectile.damage = 8;

        canonSpecification = new ScriptableTower { name = "Canon", price = 100, range = 5, damage = 15, fireRate = 1, SpriteUi = Art("canon icon", 1, 1, 0) };
        canonTower = Tower<CanonTower>("CanonTower", canonSpecification, rock).gameObject;
        var canonClip = canonTower.AddComponent<Animator>();
        canonClip.playWhile = "IsShooting";
        canonClip.eventMessage = "ThrowProjectile";

        arrowSpecification = new ScriptableTower { name = "ArrowTower", price = 60, range = 6, damage = 8, fireRate = 2, SpriteUi = Art("arrow icon", 1, 1, 0) };
        // The arrow tower's root gets no Animator, so the first Animator that Arrow.Awake finds
        // among its children is the bow's; UpdateShootingAnimation then sets that animator's speed
        // to fireRate 2.
        arrowTower = Tower<Arrow>("ArrowTower", arrowSpecification, arrow).gameObject;
        var bow = Make("Bow", 1, 2, arrowTower.transform);
        bow.AddComponent<SpriteRenderer>().sprite = Art("bow", 1, 1, 0);
        var bowClip = bow.AddComponent<Animator>();
        bowClip.playWhile = "IsShooting";
        bowClip.eventMessage = "FireProjectile";
        // The bow's FireProjectile event reaches the tower object through this forwarder, where
        // Arrow.FireProjectile shoots at the creature in range nearest its goal.
        bow.AddComponent<ArrowTowerEventForwarder>().target = arrowTower;

        towerList = Make("TowerList", 0, 0).AddComponent<TowerListUi>();
        // The program's drag command picks a button by its index in this array: 0 for the canon, 1
        // for the arrow tower.
        towerList.towers = new[] { TowerButton("CanonButton", 0, canonSpecification, canonTower), TowerButton("ArrowButton", 1, arrowSpecification, arrowTower) };
        money = Text("Money", -8, 5.5f);
        money.gameObject.AddComponent<MoneyUI>().money = money;
        roundNumber = Text("RoundNumber", 8, 5.5f);
        roundNumber.gameObject.AddComponent<RoundNumberUi>().roundText = roundNumber;

        // Routes reads towerList, so both renderers must be made after it; only the second is
        // limited to times when towers are being placed.
        routes = Routes("Routes", false);
        placingRoutes = Routes("PlacingRoutes", true);

        var performanceTest = Make("PathfinderPerformanceTest", 0, 0).AddComponent<PathfinderPerformanceTest>();
        performanceTest.pathfinder = pathfinder;
        performanceTest.grid = grid;
    }

    private static GameObject Make(string name, float x, float y, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    /// <summary>
    /// A template is deactivated at once; Tower.FireAtNearestCreature gets working copies through
    /// PoolManager.GetObject instead.
    /// </summary>
    private static GameObject Prefab(string name)
    {
        var prefab = Make(name, 0, 0);
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>
    /// A blank placeholder sprite; its bounds are centred centre units up from the pivot.
    /// </summary>
    private static Sprite Art(string name, float width, float height, float centre)
    {
        // The bounds' centre is offset by centre on both x and y, not only upward: a 2-unit sprite
        // with centre 0.5 spans -0.5 to 1.5 on each axis.
        return new Sprite { name = name, bounds = new Bounds(new Vector3(centre, centre), new Vector3(width, height)) };
    }

    private static TileOccupant Occupant(string name, int x, int y, uint size)
    {
        // Size sets both Width and Height, and the sprite offset (size - 1) / 2 is 0 for a
        // one-tile marker and 0.5 for a two-tile wall piece.
        var occupant = Make(name, x, y).AddComponent<TileOccupant>();
        occupant.Width = occupant.Height = size;
        occupant.gameObject.AddComponent<SpriteRenderer>().sprite = Art(name, size, size, (size - 1) / 2f);
        return occupant;
    }

    private static Transform[] Waypoints(params (int x, int y)[] points)
    {
        return points.Select(p => Make("Waypoint", p.x, p.y).transform).ToArray();
    }

    private static Wave Wave(float waveDelay, Transform[] waypoints, params (GameObject prefab, int count, float spawnRate)[] mobs)
    {
        var wave = new Wave { waveDelay = waveDelay, waypoints = waypoints };
        wave.mobs = mobs.Select(m => new Mob { MobPrefab = m.prefab, mobCount = m.count, spawnRate = m.spawnRate }).ToArray();
        return wave;
    }

    private static GameObject Mob(string name, float health, int coins, float speed)
    {
        var mob = Prefab(name);
        mob.layer = MobLayer;
        var sprite = mob.AddComponent<SpriteRenderer>();
        sprite.sprite = Art(name, 1, 1, 0);
        var creature = mob.AddComponent<Creature>();
        creature.health = health;
        creature.coinOnDeath = coins;
        creature.movementSpeed = speed;
        creature.mainSprite = sprite;
        mob.AddComponent<Collider2D>();
        HealthBar(mob, 0, 0.8f, 3);
        return mob;
    }

    private static void HealthBar(GameObject owner, float x, float y, float hideAfterSeconds)
    {
        var bar = Make("HealthBar", x, y, owner.transform);
        bar.AddComponent<Image>().color = Grey;
        var fill = Make("HealthFill", 0, 0, bar.transform).AddComponent<Image>();
        fill.color = Red;
        var healthBar = bar.AddComponent<HealthBar>();
        healthBar.damagableGameObject = owner;
        healthBar.healthImageFill = fill;
        healthBar.hideHealthBarAfterSeconds = hideAfterSeconds;
    }

    /// <summary>
    /// A destroyable 2x2 tower prefab with its placement indicators and health bar.
    /// </summary>
    private static T Tower<T>(string name, ScriptableTower specification, GameObject projectile) where T : Tower, new()
    {
        var go = Prefab(name);
        go.AddComponent<SpriteRenderer>().sprite = Art(name, 2, 2, 0.5f);
        var tower = go.AddComponent<T>();
        tower.Destroyable = true;
        tower.towerSpecifications = specification;
        tower.projectilePrefab = projectile;
        tower.projectileStartPosition = Make("Muzzle", 0.5f, 1.5f, go.transform).transform;
        go.AddComponent<GridSnap>();

        var range = Make("RangeIndicator", 0.5f, 0.5f, go.transform);
        range.AddComponent<SpriteRenderer>().sprite = Art("range circle", 2, 2, 0);
        var rangeIndicator = range.AddComponent<RangeIndicator>();
        rangeIndicator.tower = tower;
        rangeIndicator.greenColor = Green;
        rangeIndicator.redColor = Red;

        var footprint = Make("GridUi", 0, 0, go.transform);
        var gridUi = footprint.AddComponent<GridUi>();
        gridUi.tower = tower;
        gridUi.notOccupiedColor = Green;
        gridUi.occupiedColor = Red;
        // The 16 tiles form a 4 by 4 block from -1 to 2 on each axis around the 2 by 2 footprint:
        // i = 5 gives (0, 0), i = 15 gives (2, 2).
        gridUi.tiles = Enumerable.Range(0, 16).Select(i => Make("GridTile", i % 4 - 1, i / 4 - 1, footprint.transform).AddComponent<Image>()).ToArray();

        var axes = Make("CoordinateSystem", 0, 0, go.transform).AddComponent<CoordinateSystemUi>();
        axes.tower = tower;
        axes.axises = new[] { "XAxis", "YAxis" }.Select(n => Make(n, 0, 0, axes.transform).AddComponent<RawImage>()).ToArray();

        HealthBar(go, 1, 2.3f, 0);
        return tower;
    }

    private static TowerUi TowerButton(string name, int slot, ScriptableTower specification, GameObject prefab)
    {
        // Slot n puts the button at x = -9 + 2n: -9 for slot 0 and -7 for slot 1, both at y -5.
        var go = Make(name, -9 + 2 * slot, -5);
        var towerUi = go.AddComponent<TowerUi>();
        towerUi.tower = specification;
        // Tower derives from TileOccupant, so this finds the tower component on the template.
        towerUi.towerPrefab = prefab.GetComponent<TileOccupant>();
        towerUi.towerButton = go.AddComponent<Button>();
        towerUi.icon = go.AddComponent<Image>();
        towerUi.price = Make("Price", 0, -0.7f, go.transform).AddComponent<TextMeshProUGUI>();
        return towerUi;
    }

    private static TextMeshProUGUI Text(string name, float x, float y)
    {
        return Make(name, x, y).AddComponent<TextMeshProUGUI>();
    }

    private WaypointPathRenderer Routes(string name, bool onlyWhenActivelyPlacingTowers)
    {
        var line = Prefab(name + "Line");
        line.AddComponent<LineRenderer>().material = new Material { name = name + " dashes" };
        line.AddComponent<ScrollingTexture>();
        var routeRenderer = Make(name, 0, 0).AddComponent<WaypointPathRenderer>();
        routeRenderer.linePrefab = line;
        routeRenderer.towerListUi = towerList;
        routeRenderer.onlyWhenActivelyPlacingTowers = onlyWhenActivelyPlacingTowers;
        return routeRenderer;
    }
}
