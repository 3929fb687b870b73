/*
 * xUnit tests that check what a player of the Unity level sees: HUD text and tower buttons,
 * scrolling route lines, camera panning limits, the path log and frame pacing. Each test builds a
 * level with Play.Level, sends commands through Program.Run, advances play time with Play.Run and
 * then inspects scene objects, with Lines and Points reading route lines back out of the scene.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ViewTests
{
    [Fact]
    public void HudTextsFollowTheGameAndButtonsShowPriceAndIcon()
    {
        var level = Play.Level();
        Assert.Equal("250", level.money.text);
        Assert.Equal("round 0/3", level.roundNumber.text);
        var canonButton = level.towerList.towers[0];
        Assert.Equal("100", canonButton.price.text);
        Assert.Same(level.canonSpecification.SpriteUi, canonButton.icon.sprite);

        // After "start" the round counter reads 1, and the 5 added to the starting 250 shows as
        // 255 once a 0.04 s frame has passed.
        Program.Run("start");
        level.currency.AddCurrency(5);
        Play.Run(0.04f);
        Assert.Equal("255", level.money.text);
        Assert.Equal("round 1/3", level.roundNumber.text);
    }

    /// <summary>
    /// Route lines are found by their clone name, so "Routes" matches objects named
    /// "RoutesLine(Clone)".
    /// </summary>
    private static LineRenderer[] Lines(string renderer) =>
        UnityEngine.Object.FindObjectsOfType<LineRenderer>().Where(l => l.name == renderer + "Line(Clone)").ToArray();

    /// <summary>
    /// Positions come back in drawing order, so First and Last give the two ends of a leg.
    /// </summary>
    private static Vector3[] Points(LineRenderer line) => Enumerable.Range(0, line.positionCount).Select(line.GetPosition).ToArray();

    [Fact]
    public void OneScrollingLineIsDrawnForEachLegOfEachDistinctRoute()
    {
        Play.Level();
        // Play.Run with a condition returns whether it held during the 2 s run; routes are drawn
        // some time after the level starts.
        Assert.True(Play.Run(2, () => Lines("Routes").Length == 3));
        var legs = Lines("Routes").Select(l => (Points(l).First(), Points(l).Last())).ToArray();
        Assert.Contains((new Vector3(-15.5f, -9.5f, -13), new Vector3(16.5f, 0.5f, -13)), legs);
        Assert.Contains((new Vector3(-15.5f, 0.5f, -13), new Vector3(-7.5f, -5.5f, -13)), legs);
        Assert.Contains((new Vector3(-7.5f, -5.5f, -13), new Vector3(16.5f, 0.5f, -13)), legs);

        // A growing texture offset over 0.2 s shows that the line scrolls.
        var offset = Lines("Routes")[0].material.mainTextureOffset.x;
        Play.Run(0.2f);
        Assert.True(Lines("Routes")[0].material.mainTextureOffset.x > offset);

        // A line keeps scrolling after the line that was enabled before it goes.
        var lines = Lines("Routes");
        Array.ForEach(lines, l => l.gameObject.SetActive(false));
        lines[0].gameObject.SetActive(true);
        lines[1].gameObject.SetActive(true);
        lines[0].gameObject.SetActive(false);
        offset = lines[1].material.mainTextureOffset.x;
        Play.Run(0.2f);
        Assert.True(lines[1].material.mainTextureOffset.x > offset);
    }

    [Fact]
    public void RoutesAreRedrawnForTheTowerBeingPlacedAndOnceItIsPlaced()
    {
        // The placing-route prefab gets its scrolling number before the level is built.
        var level = Play.Level(l => l.placingRoutes.linePrefab.GetComponent<ScrollingTexture>().staticNumber = 1);
        Assert.True(Play.Run(2, () => Lines("Routes").Length == 3));
        // The tile is the point at x 10.5 on the leg that starts at x -7.5; crossesTower tests for
        // any point in a box about one tile wide around it.
        var tile = Points(Lines("Routes").Single(l => Points(l)[0].x == -7.5f)).First(p => p.x == 10.5f);
        Func<LineRenderer, bool> crossesTower = l => Points(l).Any(p => p.x > 10.4f && p.x < 11.6f && p.y > tile.y - 0.1f && p.y < tile.y + 1.1f);
        var crossing = Lines("Routes").Count(crossesTower);
        Assert.InRange(crossing, 1, 2);

        // Dragging to x 10.3, 0.8 below the tile, holds a tower over it; the placing routes must
        // avoid it while the drawn routes stay unchanged.
        Program.Run("drag", "0", "10.3", (tile.y - 0.8f).ToString());
        Assert.True(Play.Run(2, () => Lines("PlacingRoutes").Length == 3 && !Lines("PlacingRoutes").Any(crossesTower)));
        Assert.Equal(crossing, Lines("Routes").Count(crossesTower));
        // These lines have their own scrolling number; both kinds scroll.
        var offsets = new[] { "Routes", "PlacingRoutes" }.Select(r => Lines(r)[0].material.mainTextureOffset.x).ToArray();
        Play.Run(0.2f);
        Assert.True(Lines("Routes")[0].material.mainTextureOffset.x > offsets[0]);
        Assert.True(Lines("PlacingRoutes")[0].material.mainTextureOffset.x > offsets[1]);

        Program.Run("drop");
        Assert.Empty(Lines("PlacingRoutes"));
        Assert.True(Play.Run(2, () => Lines("Routes").Length == 3 && !Lines("Routes").Any(crossesTower)));

        // Placing again over the same tiles draws the routes again.
        Play.Run(0.5f);
        Program.Run("drag", "0", "10.3", (tile.y - 0.8f).ToString());
        Assert.True(Play.Run(2, () => Lines("PlacingRoutes").Length == 3));
    }

    [Fact]
    public void DraggingPansTheMapAndTheCameraStaysOverTheBackground()
    {
        var level = Play.Level();
        Program.Run("pan", "3", "1");
        Assert.Equal(-3, level.camera.transform.position.x, 3);
        Assert.Equal(-1, level.camera.transform.position.y, 3);

        // Panning moves the camera the opposite way, so -30 pushes it to +30 and it clamps at
        // about 8.833 across and 13.5 up.
        Program.Run("pan", "-30", "-30");
        // The background's right and top edges: -0.5 + 20 less the camera's half width and height.
        Assert.Equal(-0.5f + 20 - 6 * 16f / 9, level.camera.transform.position.x, 3);
        Assert.Equal(-0.5f + 20 - 6, level.camera.transform.position.y, 3);
        Assert.Equal(-10, level.camera.transform.position.z);
    }

    [Fact]
    public void KeyPLogsThePathsComputedAndTheirRate()
    {
        Play.Level();
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured, and the finally block restores it so that later tests write
        // to the real console.
        Console.SetOut(output);
        try
        {
            Program.Run("key", "P");
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Matches(@"Calculated 3 paths in \S+s with \S+ path/s", output.ToString());
    }

    [Fact]
    public void StartUpSettingsPaceTheFrames()
    {
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal(100, Application.targetFrameRate);
        Play.Level();
        var before = Time.time;
        // At 0.01 s per frame, 0.5 s of waiting is 50 frames.
        Program.Run("wait", "0.5");
        Assert.Equal(0.01f, Time.deltaTime);
        Assert.Equal(0.5f, Time.time - before, 3);
    }
}
