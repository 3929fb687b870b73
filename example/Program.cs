/*
 * Runs the level as a console loop: it fixes the culture, boots the engine, builds the Level,
 * loads the scene and runs one frame, then reads commands until input ends. Each command becomes
 * simulated mouse or key input, or calls on a tower button's drag methods, followed by one or more
 * frames. Frames paces them against the shared Stopwatch so game time and real time advance
 * together. The dragging field carries a tower button from the first drag command to the drop.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The start: boots the engine stand-in, builds and loads the level, then runs frames paced by
/// Application.targetFrameRate, reading typed commands in place of mouse and keyboard.
/// </summary>
public static class Program
{
    private const string Commands = "commands: wait S | start | drag N X Y | drop | pan DX DY | key K | show";
    private static readonly Stopwatch Clock = Stopwatch.StartNew();
    /// <summary>
    /// The loaded level; a test may set its own.
    /// </summary>
    public static Level level;
    /// <summary>
    /// Set by the first drag and cleared by drop; while set, later drag commands ignore their
    /// button index.
    /// </summary>
    private static TowerUi dragging;

    public static void Main()
    {
        // Invariant culture makes float.Parse accept "1.5" and printed numbers use dots, whatever
        // the machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.Boot(typeof(LevelSpawner).Assembly);
        level = new Level();
        Engine.LoadScene();
        Frames(1);
        Console.WriteLine(Commands);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped so repeated spaces don't yield blank words, and blank
            // lines are neither echoed nor run.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0)
            {
                Console.WriteLine("> " + line.Trim());
                Run(words);
            }
        }
    }

    /// <summary>
    /// Known commands return early; an unknown word, or a parse error, missing word, bad index or
    /// unknown key name caught below, ends by printing the command list. Other exceptions
    /// propagate.
    /// </summary>
    public static void Run(params string[] words)
    {
        try
        {
            switch (words[0])
            {
                case "wait":
                    // Seconds become whole frames: wait 1.5 at 60 frames a second runs 90 frames.
                    Frames((int)Math.Round(float.Parse(words[1]) * FrameRate));
                    return;
                case "start":
                    level.spawner.StartLevel();
                    Frames(1);
                    return;
                case "drag":
                    // The world point is turned into a screen point and the mouse held there;
                    // OnDrag runs on every drag command, OnBeginDrag only on the first.
                    PointAt(level.camera.WorldToScreenPoint(new Vector3(float.Parse(words[2]), float.Parse(words[3]))));
                    if (dragging == null)
                    {
                        dragging = level.towerList.towers[int.Parse(words[1])];
                        dragging.OnBeginDrag(new PointerEventData());
                    }

                    dragging.OnDrag(new PointerEventData());
                    Frames(1);
                    return;
                case "drop":
                    // Drop without a drag still releases the mouse and runs a frame.
                    dragging?.OnEndDrag(new PointerEventData());
                    dragging = null;
                    Input.SetMouseButton(false);
                    Frames(1);
                    return;
                case "pan":
                    Pan(float.Parse(words[1]), float.Parse(words[2]));
                    return;
                case "key":
                    // Key names are matched ignoring case, so "space" parses as KeyCode.Space.
                    Input.PressKey(Enum.Parse<KeyCode>(words[1], true));
                    Frames(1);
                    return;
                case "show":
                    Show();
                    return;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Console.WriteLine(e.Message);
        }

        Console.WriteLine(Commands);
    }

    /// <summary>
    /// A target of 0 or less falls back to 60.
    /// </summary>
    private static int FrameRate => Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;

    /// <summary>
    /// Runs frames of 1/targetFrameRate seconds, each taking that long in real time too, so the
    /// background path work keeps pace with the game.
    /// </summary>
    private static void Frames(int count)
    {
        var frameRate = FrameRate;
        var start = Clock.Elapsed.TotalSeconds;
        for (var i = 1; i <= count; i++)
        {
            Engine.Frame(1f / frameRate);
            // Lateness is measured from the batch's start, not from each frame, so one slow frame
            // is made up by shorter sleeps later: at 60 a second frame 3 is due 0.05 s in; at 0.03
            // s the loop sleeps 0.02 s, and if late it doesn't sleep.
            var ahead = start + (double)i / frameRate - Clock.Elapsed.TotalSeconds;
            if (ahead > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }
    }

    private static void PointAt(Vector3 screenPoint)
    {
        Input.mousePosition = screenPoint;
        Input.SetMouseButton(true);
    }

    /// <summary>
    /// Presses the mouse in the middle of the screen and moves it by the given world units.
    /// </summary>
    private static void Pan(float dx, float dy)
    {
        var centre = new Vector3(Screen.width / 2f, Screen.height / 2f);
        // Screen height over the view's height in world units: with size 6 a 720-pixel screen
        // gives 720 / 12 = 60 pixels per unit.
        var pixelsPerUnit = Screen.height / (2 * level.camera.orthographicSize);
        PointAt(centre);
        // One frame with the button down at the centre lets DragCamera record its origin before
        // the pointer moves in ten equal steps.
        Frames(1);
        for (var step = 1; step <= 10; step++)
        {
            PointAt(centre + new Vector3(dx, dy) * (pixelsPerUnit * step / 10));
            Frames(1);
        }

        Input.SetMouseButton(false);
        Frames(1);
    }

    /// <summary>
    /// Prints what the screen holds: the camera, then every visible sprite, image, text and line.
    /// </summary>
    private static void Show()
    {
        var camera = level.camera;
        Console.WriteLine($"camera at {camera.transform.position} size {camera.orthographicSize} on {Screen.width}x{Screen.height}, time {Time.time:0.##}s, level completed: {level.spawner.IsLevelCompleted}");
        foreach (var sprite in Object.FindObjectsOfType<SpriteRenderer>().Where(s => s.enabled))
        {
            Console.WriteLine($"sprite {sprite.name} '{sprite.sprite?.name}' at {sprite.transform.position} scale {sprite.transform.localScale} {sprite.color}{(sprite.flipX ? " flipped" : "")}");
        }

        foreach (var image in Object.FindObjectsOfType<Image>().Where(i => i.enabled))
        {
            Console.WriteLine($"image {image.name} at {image.transform.position} {image.color} fill {image.fillAmount:0.##}{(image.sprite != null ? " sprite '" + image.sprite.name + "'" : "")}");
        }

        foreach (var rawImage in Object.FindObjectsOfType<RawImage>().Where(i => i.enabled))
        {
            Console.WriteLine($"raw image {rawImage.name} at {rawImage.transform.position} {rawImage.color}");
        }

        foreach (var button in Object.FindObjectsOfType<Button>())
        {
            Console.WriteLine($"button {button.name} at {button.transform.position} {(button.interactable ? "interactable" : "not interactable")}");
        }

        foreach (var text in Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.enabled))
        {
            Console.WriteLine($"text {text.name} at {text.transform.position} \"{text.text}\"");
        }

        foreach (var line in Object.FindObjectsOfType<LineRenderer>().Where(l => l.enabled && l.positionCount > 0))
        {
            Console.WriteLine($"line {line.name} {line.positionCount} points from {line.GetPosition(0)} to {line.GetPosition(line.positionCount - 1)}, texture offset {line.material?.mainTextureOffset}");
        }
    }
}
