// Stand-in for the Unity engine (UnityEngine, UnityEngine.U2D). It is not the engine: nothing is drawn
// or simulated. It holds the members the game's scripts call and a plain player loop, EngineLoop, that
// the host drives a frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.U2D;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original)
        {
            var go = new GameObject(original.name);
            foreach (Type type in original.prefabTypes)
            {
                go.AddComponent(type);
            }

            return go;
        }

        /// <summary>The active components of type T in the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return GameObject.scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>())
                .ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal Type[] prefabTypes;
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        /// <summary>A prefab: the component types Instantiate adds. It is not in the scene.</summary>
        internal GameObject(string name, Type[] types)
        {
            this.name = name;
            prefabTypes = types;
        }

        public Transform transform { get; }

        public bool activeSelf => _active;

        public bool activeInHierarchy =>
            _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            _active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T) AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component) Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            EngineLoop.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    /// <summary>Positions are world positions; parent only passes on activity.</summary>
    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Transform parent { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Collider2D : Behaviour
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<IEnumerator> routines = new List<IEnumerator>();

        /// <summary>Runs the routine at once up to its first yield, then resumes it each frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                routines.Add(routine);
            }
        }
    }

    /// <summary>An orthographic camera over a screen of Screen.width by Screen.height.</summary>
    public class Camera : Behaviour
    {
        public static Camera main { get; private set; }
        public float orthographicSize = 5;

        public Camera()
        {
            main = this;
        }

        public Vector3 WorldToViewportPoint(Vector3 point)
        {
            Vector3 at = transform.position;
            float height = 2 * orthographicSize;
            float width = height * Screen.width / Screen.height;
            return new Vector3((point.x - at.x) / width + .5f, (point.y - at.y) / height + .5f, point.z - at.z);
        }
    }

    public static class Screen
    {
        public static int width = 480;
        public static int height = 800;
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed)
        {
            _random = new System.Random(seed);
        }

        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int min, int max)
        {
            return _random.Next(min, max);
        }

        /// <summary>Both bounds are included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * _random.Next(1 << 24) / ((1 << 24) - 1);
        }
    }

    public enum KeyCode
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    /// <summary>The host sets a press or a key for one frame.</summary>
    public static class Input
    {
        public static bool mouseDown;
        public static KeyCode? keyDown;

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && mouseDown;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keyDown == key;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine(exception.GetType().Name + ": " + exception.Message);
        }
    }

    /// <summary>Kept in memory for the life of the process.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }
    }

    public enum SystemLanguage
    {
        Chinese, English, French, German, Japanese, Korean, Spanish, Unknown
    }

    public static class Application
    {
        /// <summary>The machine's language, from LANG.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                switch (lang.Length < 2 ? lang : lang.Substring(0, 2))
                {
                    case "zh": return SystemLanguage.Chinese;
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "es": return SystemLanguage.Spanish;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    /// <summary>A blank placeholder: its name and size, no pixels.</summary>
    public class Sprite : Object
    {
        public Bounds bounds;
    }

    /// <summary>The game's assets are text files under Resources/ beside the program.</summary>
    public static class Resources
    {
        /// <summary>
        /// A prefab's file names its component types, a line each, in the order they are added. The
        /// atlas's file names its sprites.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (!File.Exists(file))
            {
                return null;
            }

            string[] lines = File.ReadAllLines(file);
            if (typeof(T) == typeof(SpriteAtlas))
            {
                return new SpriteAtlas(lines) as T;
            }

            Type[] types = lines.Select(line => AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(line)).First(type => type != null)).ToArray();
            return new GameObject(Path.GetFileName(path), types) as T;
        }
    }

    /// <summary>The host's side: Unity's player loop, driven one frame at a time.</summary>
    public static class EngineLoop
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _methods =
            new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Empties the scene and the engine's state for a new one.</summary>
        public static void Reset()
        {
            GameObject.scene.Clear();
            PlayerPrefs.ints.Clear();
            Time.timeScale = 1;
            Input.mouseDown = false;
            Input.keyDown = null;
            FairyGUI.Timers.inst = new FairyGUI.Timers();
        }

        /// <summary>
        /// Start for behaviours new to the loop, then Update for every active behaviour, then their
        /// coroutines, then the UI's timers on real time. The press and key last this one frame.
        /// </summary>
        public static void Frame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            Time.deltaTime = seconds * Time.timeScale;
            MonoBehaviour[] behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }

            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.started && b.gameObject.activeInHierarchy))
            {
                Send(behaviour, "Update");
            }

            foreach (MonoBehaviour behaviour in Behaviours())
            {
                behaviour.routines.RemoveAll(routine => !routine.MoveNext());
            }

            FairyGUI.Timers.inst.Update(seconds);
            Input.mouseDown = false;
            Input.keyDown = null;
        }

        /// <summary>Calls the method named message on every active behaviour that has it.</summary>
        public static void SendToAll(string message, object argument)
        {
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                Send(behaviour, message, argument);
            }
        }

        private static MonoBehaviour[] Behaviours()
        {
            return Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
        }

        /// <summary>An exception is logged and the caller goes on, as in Unity.</summary>
        internal static void Send(Component component, string message, params object[] arguments)
        {
            var key = (component.GetType(), message);
            if (!_methods.TryGetValue(key, out MethodInfo method))
            {
                method = _methods[key] = key.Item1.GetMethod(message,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }

            try
            {
                method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        /// <summary>A line a sprite: its name and its width and height in pixels, at 100 pixels a unit.</summary>
        internal SpriteAtlas(string[] lines)
        {
            foreach (string[] words in lines.Select(line => line.Split(' ')))
            {
                var size = new Vector3(float.Parse(words[1]) / 100, float.Parse(words[2]) / 100, 0);
                _sprites[words[0]] = new Sprite {name = words[0], bounds = new Bounds {size = size}};
            }
        }

        /// <summary>Null for a name the atlas lacks.</summary>
        public Sprite GetSprite(string name)
        {
            return _sprites.TryGetValue(name, out Sprite sprite) ? sprite : null;
        }
    }
}
