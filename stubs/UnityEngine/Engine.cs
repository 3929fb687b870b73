// Stands in for the game engine's player loop: the host (a console program, a test) builds a scene,
// loads it and runs frames. Messages (Awake, Start, Update, ...) are found by name, as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool booted;
        internal static bool loaded;

        /// <summary>Runs the static methods marked [RuntimeInitializeOnLoadMethod], once.</summary>
        public static void Boot(params Assembly[] scripts)
        {
            if (booted)
            {
                return;
            }

            booted = true;
            Application.isPlaying = true;
            // Unity calls these methods itself, by default after the first scene loads. Here they
            // run only when the host calls Boot.
            foreach (var method in scripts.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null))
            {
                method.Invoke(null, null);
            }
        }

        /// <summary>Leaves the current scene: its behaviours are disabled, then destroyed, and its objects count as destroyed.</summary>
        public static void NewScene()
        {
            foreach (var behaviour in ActiveComponents().OfType<Behaviour>().Where(b => b.awoken && b.enabled).ToList())
            {
                Send(behaviour, "OnDisable");
            }

            foreach (var behaviour in objects.SelectMany(g => g.components).OfType<Behaviour>().Where(b => b.awoken).ToList())
            {
                Send(behaviour, "OnDestroy");
            }

            foreach (var gameObject in objects)
            {
                gameObject.destroyed = true;
                gameObject.components.ForEach(c => c.destroyed = true);
            }

            objects.Clear();
            loaded = false;
            // Time.time restarts at zero with each new scene, while in Unity it counts from the
            // start of the game.
            Time.time = Time.deltaTime = 0;
            Input.Reset();
        }

        /// <summary>Wakes every behaviour of the active objects, then raises SceneManager.sceneLoaded.</summary>
        public static void LoadScene()
        {
            loaded = true;
            foreach (var component in objects.ToList().SelectMany(g => g.components.ToList()))
            {
                if (component.gameObject.activeInHierarchy)
                {
                    Wake(component);
                }
            }

            SceneManager.RaiseSceneLoaded();
        }

        /// <summary>One frame: Start where due, Update, LateUpdate, then the Animators step.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // Advances by the frame step, not by wall-clock time as in Unity.
            Time.realtimeSinceStartup += deltaTime;
            var behaviours = ActiveComponents().OfType<Behaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                if (Live(behaviour))
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }

            behaviours.ForEach(b => SendIfLive(b, "Update"));
            behaviours.ForEach(b => SendIfLive(b, "LateUpdate"));
            // Animators step after LateUpdate here, while Unity evaluates animation between Update
            // and LateUpdate.
            foreach (var animator in behaviours.OfType<Animator>().Where(Live))
            {
                animator.Step(deltaTime);
            }

            Input.EndFrame();
        }

        private static bool Live(Behaviour behaviour) => behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy;

        private static void SendIfLive(Behaviour behaviour, string message)
        {
            if (Live(behaviour))
            {
                Send(behaviour, message);
            }
        }

        internal static void Register(GameObject gameObject) => objects.Add(gameObject);

        internal static IEnumerable<Component> ActiveComponents() => objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components);

        /// <summary>The object and its descendants; with activeOnly, only the children that are active themselves.</summary>
        internal static IEnumerable<GameObject> Subtree(GameObject root, bool activeOnly)
        {
            yield return root;
            for (var i = 0; i < root.transform.childCount; i++)
            {
                var child = root.transform.GetChild(i).gameObject;
                if (!activeOnly || child.activeSelf)
                {
                    foreach (var descendant in Subtree(child, activeOnly))
                    {
                        yield return descendant;
                    }
                }
            }
        }

        /// <summary>Calls the named parameterless method, private ones too; the most derived declaration wins.</summary>
        internal static bool Send(Behaviour behaviour, string message)
        {
            var type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(Behaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, Declared, null, Type.EmptyTypes, null);
                }

                messages[(type, message)] = method;
            }

            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }

            return method != null;
        }

        internal static void Wake(Component component)
        {
            if (!(component is Behaviour behaviour) || behaviour.destroyed)
            {
                return;
            }

            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }

            if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
            {
                Send(behaviour, "OnEnable");
            }
        }

        internal static void ActivationChanged(GameObject gameObject, bool active)
        {
            if (!loaded)
            {
                return;
            }

            foreach (var component in Subtree(gameObject, true).SelectMany(g => g.components).ToList())
            {
                if (active)
                {
                    Wake(component);
                }
                else if (component is Behaviour behaviour && behaviour.awoken && behaviour.enabled)
                {
                    Send(behaviour, "OnDisable");
                }
            }
        }

        /// <summary>
        /// An active copy with its children and components. Serialized fields (public, or marked
        /// [SerializeField]) hold the original's values; a reference into the original points at the
        /// copy's own part. Events and other fields keep their initial values.
        /// </summary>
        internal static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(source, null, map);
            copy.name = source.name + "(Clone)";
            // The clone is always active, while Unity's clone of an inactive object stays
            // inactive.
            copy.activeSelf = true;
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }

            if (loaded)
            {
                foreach (var component in Subtree(copy, true).SelectMany(g => g.components).ToList())
                {
                    Wake(component);
                }
            }

            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, activeSelf = source.activeSelf };
            copy.transform.SetParent(parent);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            }

            for (var i = 0; i < source.transform.childCount; i++)
            {
                CloneTree(source.transform.GetChild(i).gameObject, copy.transform, map);
            }

            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(Declared))
                {
                    // Unlike Unity, public readonly fields are copied too. Other non-Object
                    // values, such as lists and instances of serializable classes, are shared with
                    // the original rather than deep-copied.
                    var serialized = (field.IsPublic && (field.Attributes & FieldAttributes.NotSerialized) == 0) || field.GetCustomAttribute<SerializeField>() != null;
                    if (serialized && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(to, Remap(field.GetValue(from), map));
                    }
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object reference && map.TryGetValue(reference, out var mapped))
            {
                return mapped;
            }

            if (value is Object[] references)
            {
                var array = (Object[])references.Clone();
                for (var i = 0; i < array.Length; i++)
                {
                    array[i] = (Object)Remap(array[i], map);
                }

                return array;
            }

            return value;
        }
    }
}
