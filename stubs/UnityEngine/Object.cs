// Stands in for the game engine (UnityEngine): objects, components and the scene they live in.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;
        private readonly int instanceId = Interlocked.Increment(ref lastInstanceId);

        /// <summary>Set when the object's scene is left; such an object then compares equal to null.</summary>
        internal bool destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() => instanceId;

        /// <summary>
        /// Only components are searched, so asking for GameObject finds nothing, unlike in Unity.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>Components of the active objects only.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.ActiveComponents().OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original);

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => instanceId;

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public int layer;

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = Attach(new Transform());
            Engine.Register(this);
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = Attach(new T());
            if (Engine.loaded && activeInHierarchy)
            {
                Engine.Wake(component);
            }

            return component;
        }

        public void SetActive(bool value)
        {
            var wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy)
            {
                Engine.ActivationChanged(this, value);
            }
        }

        /// <summary>Also finds components by an interface they implement.</summary>
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Includes inactive children, which Unity's overload without arguments leaves out.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => Engine.Subtree(this, false).SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>Calls the named method on every behaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
            var received = components.OfType<Behaviour>().ToList().Count(b => Engine.Send(b, methodName));
            if (received == 0)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver on {name}");
            }
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 up = Vector3.up;

        public Transform parent { get; private set; }

        public int childCount => children.Count;

        /// <summary>The parent's position plus the local one: no rotation or scale is summed.</summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Keeps the local position, so the world position changes, while Unity's SetParent keeps
        /// the world position by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void Translate(Vector3 translation) => position += translation;
    }
}
