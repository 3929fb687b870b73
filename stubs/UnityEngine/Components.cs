// Stands in for the game engine's built-in components and services. Rendering draws nothing: the
// renderers hold their values. Input, Screen and Application hold what the host sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>
        /// Returns the first camera found on an active object and ignores the MainCamera tag and
        /// the enabled flag, both of which Unity's Camera.main checks.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();

        private float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        /// <summary>Orthographic: the screen centre is the camera's position; z is the distance from the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen) => transform.position + new Vector3(
            (screen.x - Screen.width / 2f) * UnitsPerPixel, (screen.y - Screen.height / 2f) * UnitsPerPixel, screen.z);

        /// <summary>
        /// This treats the camera as orthographic and unrotated, as ScreenToWorldPoint also does,
        /// while Unity also applies rotation and perspective.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 world) => new Vector3(
            (world.x - transform.position.x) / UnitsPerPixel + Screen.width / 2f,
            (world.y - transform.position.y) / UnitsPerPixel + Screen.height / 2f,
            world.z - transform.position.z);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class Sprite : Object
    {
        public Bounds bounds;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;

        /// <summary>
        /// Only the object's position is added, so the transform's scale and rotation are ignored,
        /// though Unity's world-space bounds include them.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position + (sprite?.bounds.center ?? Vector3.zero), sprite?.bounds.size ?? Vector3.zero);
    }

    public class Material : Object
    {
        public Vector2 mainTextureOffset;
    }

    public class LineRenderer : Renderer
    {
        public Material material;
        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] newPositions) => Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));

        public Vector3 GetPosition(int index) => positions[index];
    }

    /// <summary>
    /// Stands in for an animation controller: one looping clip of clipLength seconds that plays while
    /// the bool parameter named by playWhile is true (always, when it names none) and sends
    /// eventMessage to its GameObject at the end of each loop. speed scales it.
    /// </summary>
    public class Animator : Behaviour
    {
        public float speed = 1;
        public float clipLength = 1;
        public string playWhile;
        public string eventMessage;
        private readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        private float clipTime;

        public void SetBool(string name, bool value) => parameters[name] = value;

        private void OnEnable() => clipTime = 0;

        internal void Step(float deltaTime)
        {
            if (playWhile != null && !(parameters.TryGetValue(playWhile, out var playing) && playing))
            {
                clipTime = 0;
                return;
            }

            clipTime += deltaTime * speed;
            while (clipTime >= clipLength && gameObject.activeInHierarchy)
            {
                clipTime -= clipLength;
                if (eventMessage != null)
                {
                    gameObject.SendMessage(eventMessage);
                }
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public Vector2 size = Vector2.one;

        /// <summary>
        /// Every collider here is a box of the given size at the offset, with no scale or rotation,
        /// while Unity's bounds follow the real shape and transform.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position + (Vector3)offset, size);
    }

    public static class Physics2D
    {
        /// <summary>The enabled colliders of active objects whose layer is in the mask and whose bounds reach into the circle.</summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) =>
            Object.FindObjectsOfType<Collider2D>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0)
                .Where(c =>
                {
                    var bounds = c.bounds;
                    var dx = Math.Max(Math.Abs(point.x - bounds.center.x) - bounds.size.x / 2, 0);
                    var dy = Math.Max(Math.Abs(point.y - bounds.center.y) - bounds.size.y / 2, 0);
                    return dx * dx + dy * dy <= radius * radius;
                })
                .ToArray();
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these keys exist here, numbered from zero. Unity's KeyCode values differ: there, A
        /// is 97.
        /// </summary>
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Space, Escape
    }

    /// <summary>Holds what the host sets: the pointer, the left mouse button and the keys pressed this frame.</summary>
    public static class Input
    {
        private static bool mouseHeld, mouseHeldLastFrame;
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>
        /// Only the left button can be held here, while Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;

        public static bool GetMouseButtonDown(int button) => GetMouseButton(button) && !mouseHeldLastFrame;

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        public static void SetMouseButton(bool held) => mouseHeld = held;

        public static void PressKey(KeyCode key) => keysDown.Add(key);

        internal static void EndFrame()
        {
            mouseHeldLastFrame = mouseHeld;
            keysDown.Clear();
        }

        internal static void Reset()
        {
            mouseHeld = mouseHeldLastFrame = false;
            keysDown.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        public static bool isPlaying { get; set; }
        public static bool isEditor { get; set; }
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    /// <summary>Advanced by the frames the host runs.</summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to the console, not to Unity's log.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Gizmos
    {
        /// <summary>Editor drawing: nothing is drawn here.</summary>
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public class PropertyAttribute : Attribute { }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) => this.tooltip = tooltip;

        public readonly string tooltip;
    }

    /// <summary>
    /// AddComponent here ignores this attribute, while Unity adds the required component itself.
    /// </summary>
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) => this.requiredComponent = requiredComponent;

        public readonly Type requiredComponent;
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
