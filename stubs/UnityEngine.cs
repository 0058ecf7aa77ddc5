// Stand-in for the Unity engine, the host that loads the game's scripts. Not the engine: only the members
// that the scripts call, and Engine, through which the host (example/) runs frames, clicks and loads a new scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> world = new List<GameObject>();
        internal static List<GameObject> destroyed = new List<GameObject>();
        static List<(IEnumerator routine, object wait)> coroutines = new List<(IEnumerator, object)>();
        static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        internal static bool mouseDown;

        // Empties the world, as loading a scene does
        public static void Clear()
        {
            world.Clear();
            destroyed.Clear();
            coroutines.Clear();
            started.Clear();
        }

        internal static void Start(IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add((routine, routine.Current));
        }

        // One frame: Start on new active scripts, a step of each coroutine, then the Destroys. True while the game moves.
        public static bool Frame()
        {
            foreach (MonoBehaviour script in Scripts().ToList())
            {
                if (started.Add(script))
                    script.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, null);
            }
            foreach (var coroutine in coroutines.ToList())
            {
                if (coroutine.wait is WaitUntil until && !until.predicate()) continue;
                coroutines.Remove(coroutine);
                Start(coroutine.routine);
            }
            foreach (GameObject gameObject in destroyed)
            {
                gameObject.transform.SetParent(null);
                world.Remove(gameObject);
            }
            destroyed.Clear();
            return coroutines.Any(c => !(c.wait is WaitUntil until) || until.predicate()) || Scripts().Any(s => !started.Contains(s));
        }

        static IEnumerable<MonoBehaviour> Scripts() => world.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>());

        public static void Click()
        {
            mouseDown = true;
            Frame();
            mouseDown = false;
        }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Only a GameObject original works here. Components are copied shallowly, so their
        /// references still point into the source hierarchy, where Unity would point them at the
        /// copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject copy = Copy(original as GameObject, parent);
            copy.name += "(Clone)";
            return copy as T;
        }

        static GameObject Copy(GameObject source, Transform parent)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            copy.transform.SetParent(parent);
            copy.transform.localPosition = source.transform.localPosition;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }

        // Takes effect at the end of the frame
        public static void Destroy(Object obj)
        {
            // Only GameObjects are removed here; Unity's Destroy also removes a single component.
            if (obj is GameObject gameObject)
            {
                Engine.destroyed.Add(gameObject);
                foreach (Transform child in gameObject.transform.children) Destroy(child.gameObject);
            }
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.world.Add(this);
        }

        /// <summary>
        /// Checks only the object's own active flag; Unity also skips objects under an inactive
        /// parent.
        /// </summary>
        public static GameObject Find(string name) => Engine.world.FirstOrDefault(o => o.name == name && o.activeSelf);
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public int childCount => children.Count;

        /// <summary>
        /// Searches direct children only; Unity's Find also accepts a path such as a/b.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

        /// <summary>
        /// Keeps localPosition as it is; Unity's SetParent keeps the world position by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => Engine.Start(routine);
    }

    public class Animator : Component
    {
        public string trigger;
        public void SetTrigger(string name) => trigger = name;
    }

    public class Sprite : Object { }

    public class TextAsset : Object
    {
        public string text;
    }

    // Reads the files of Resources beside the build
    public static class Resources
    {
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(file + ".txt")) return new TextAsset { text = File.ReadAllText(file + ".txt") };
            if (File.Exists(file + ".png")) return new Sprite();
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public static class Application
    {
        /// <summary>
        /// A settable field here, which the tests point at temporary folders; in Unity it is a
        /// read-only property.
        /// </summary>
        public static string persistentDataPath = Directory.CreateDirectory(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CEO")).FullName;
    }

    public static class Input
    {
        /// <summary>
        /// Ignores button and stays true for the whole Click frame; Unity checks the given button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => Engine.mouseDown;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForSeconds
    {
        /// <summary>
        /// Ignores seconds, so the coroutine resumes on the next frame, where Unity would wait that
        /// long.
        /// </summary>
        public WaitForSeconds(float seconds) { }
    }

    public class WaitUntil
    {
        internal Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public class HideInInspector : Attribute { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
        public float fillAmount;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Button : Component
    {
        public bool interactable = true;
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action calls;
        public void AddListener(Action call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 delta;
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
