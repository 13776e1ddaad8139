// A stand-in for the Unity engine, not Unity itself: only the members that the game's scripts,
// the example host and the tests call, behaving as Unity does where the scripts rely on it. It
// knows nothing of the game. EngineHost at the end does the player loop's part for the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool alive;
        string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        // As in Unity, a destroyed object, and a component made with new, count as null.
        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && exists.alive;
        }

        public static bool operator ==(Object x, Object y)
        {
            return x ? (object)x == (object)y : !y;
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // Copies the object with its children and their components, pointing references into the
        // copied hierarchy at the copies.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, null, copies);
            foreach (KeyValuePair<Object, Object> pair in copies.Where(pair => pair.Key is Component && !(pair.Key is Transform)))
            {
                // Only public instance fields are copied here, unlike Unity, which also copies
                // private fields marked SerializeField and leaves out fields it cannot serialize.
                foreach (FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = field.GetValue(pair.Key);
                    if (value is Object reference && copies.ContainsKey(reference))
                    {
                        value = copies[reference];
                    }
                    field.SetValue(pair.Value, value);
                }
                if (pair.Key is Behaviour behaviour)
                {
                    ((Behaviour)pair.Value).enabled = behaviour.enabled;
                }
            }
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            GameObject.Wake(copy);
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(original.name);
            copy.activeSelf = original.activeSelf;
            copy.tag = original.tag;
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (Component component in original.components.Where(component => !(component is Transform)))
            {
                copies[component] = copy.Attach(component.GetType());
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copy.transform, copies);
            }
            return copy;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                EngineHost.toDestroy.Add(obj);
            }
        }

        /// <summary>
        /// No OnDisable or OnDestroy is called on the destroyed scripts in this stub, unlike Unity,
        /// which calls both.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
            {
                return;
            }
            obj.alive = false;
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                return;
            }
            GameObject gone = (GameObject)obj;
            foreach (Transform child in gone.transform.children.ToArray())
            {
                DestroyImmediate(child.gameObject);
            }
            gone.transform.parent?.children.Remove(gone.transform);
            foreach (Component part in gone.components)
            {
                part.alive = false;
            }
            EngineHost.objects.Remove(gone);
        }

        // A script of the type on an active object, whether or not its Awake has run.
        public static T FindObjectOfType<T>() where T : Object
        {
            return EngineHost.objects.Where(found => found.activeInHierarchy).SelectMany(found => found.components).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// A component passed here throws an invalid cast in this stub, unlike Unity, which keeps
        /// the component's GameObject across loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).kept = true;
        }
    }

    public class GameObject : Object
    {
        internal bool activeSelf = true;
        internal bool kept;
        internal readonly List<Component> components = new List<Component>();
        /// <summary>
        /// Any string can be set as a tag here, unlike Unity, which raises an error for a tag not
        /// defined in the project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            alive = true;
            this.name = name;
            transform = (Transform)Attach(typeof(Transform));
            EngineHost.objects.Add(this);
        }

        public Transform transform { get; }

        public bool active
        {
            get { return activeSelf; }
            set
            {
                activeSelf = value;
                // Only Awake runs on activation in this stub, unlike Unity, which also calls
                // OnEnable, and OnDisable when an object is switched off.
                Wake(this);
            }
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public static GameObject Find(string name)
        {
            // Only an exact name matches here, unlike Unity, where a name containing '/' is looked
            // up as a path through the hierarchy.
            return EngineHost.objects.FirstOrDefault(found => found.name == name && found.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component
        {
            T added = (T)Attach(typeof(T));
            Wake(this);
            return added;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        // How native code reaches a script: every script on the object with that method gets it.
        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in components.ToArray())
            {
                EngineHost.Call(component, methodName, value);
            }
        }

        internal Component Attach(Type type)
        {
            Component added = (Component)Activator.CreateInstance(type, true);
            added.gameObject = this;
            added.alive = true;
            components.Add(added);
            return added;
        }

        // Awake runs once a component is on an active object.
        internal static void Wake(GameObject woken)
        {
            if (!woken || !woken.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in woken.components.ToArray().Where(component => !component.awoken))
            {
                component.awoken = true;
                if (component)
                {
                    EngineHost.Call(component, "Awake");
                }
            }
            foreach (Transform child in woken.transform.children.ToArray())
            {
                Wake(child.gameObject);
            }
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    // Positions only: the world position is the parent's plus localPosition.
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation;
        public Vector3 localScale = new Vector3(1, 1, 1);

        // Setting the parent keeps the world position.
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return EngineHost.objects.Where(found => found.tag == "MainCamera" && found.activeInHierarchy).Select(found => found.GetComponent<Camera>()).FirstOrDefault(camera => camera != null); }
        }

        // The screen point is taken as the world x, y.
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray { origin = position };
        }
    }

    public struct Ray
    {
        public Vector3 origin;
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public static class Physics2D
    {
        // The first active box that holds the ray's x, y.
        public static RaycastHit2D GetRayIntersection(Ray ray)
        {
            foreach (GameObject found in EngineHost.objects.Where(found => found.activeInHierarchy))
            {
                BoxCollider2D box = found.GetComponent<BoxCollider2D>();
                Vector3 at = found.transform.position;
                // The box's size is not scaled by the object's localScale in this stub, unlike
                // Unity, where a BoxCollider2D scales with its transform.
                if (box != null && box.enabled && Math.Abs(ray.origin.x - at.x) <= box.size.x / 2 && Math.Abs(ray.origin.y - at.y) <= box.size.y / 2)
                {
                    return new RaycastHit2D { collider = box };
                }
            }
            return new RaycastHit2D();
        }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public static Vector3 up
        {
            get { return new Vector3(0, 1, 0); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"({x:F1}, {y:F1}, {z:F1})");
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    // Nothing in the game turns, so a rotation carries nothing.
    public struct Quaternion
    {
    }

    public enum KeyCode
    {
        None,
        Escape
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android
    }

    // The host sets what the device delivers, for one frame.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseButtonDown;
        public static KeyCode keyDown;

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && mouseButtonDown;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return key == keyDown;
        }
    }

    public static class Time
    {
        public static float timeScale = 1;

        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }
    }

    // Kept in memory.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key)
        {
            return values.TryGetValue(key, out object value) && value is int number ? number : 0;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static string GetString(string key)
        {
            return values.TryGetValue(key, out object value) && value is string text ? text : "";
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void DeleteAll()
        {
            values.Clear();
        }
    }

    public static class Application
    {
        // Android is the game's target.
        public static RuntimePlatform platform = RuntimePlatform.Android;

        public static string loadedLevelName { get; internal set; } = "";

        public static int loadedLevel
        {
            get { return Array.IndexOf(EngineHost.levels, loadedLevelName); }
        }

        // Takes effect after the frame.
        public static void LoadLevel(string name)
        {
            // Any name is handed to buildLevel here, unlike Unity, which logs an error and loads
            // nothing for a scene missing from the build settings.
            EngineHost.levelToLoad = name;
        }

        public static void LoadLevel(int index)
        {
            LoadLevel(EngineHost.levels[index]);
        }

        public static void Quit()
        {
            // Only a flag is raised here that the host's loop reads; no OnApplicationQuit is sent,
            // unlike Unity, which sends it to the scripts.
            EngineHost.quit = true;
        }
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        // The upper bound is excluded.
        public static int Range(int min, int max)
        {
            return generator.Next(min, max);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    // For the host alone: Unity's player loop around the scripts.
    public static class EngineHost
    {
        public static float frameTime = 0.05f;
        // The build's scenes, by index; buildLevel builds the scene of a name.
        public static string[] levels = { };
        public static Action<string> buildLevel;
        public static bool quit;
        public static readonly List<GameObject> objects = new List<GameObject>();
        // What native code sends, delivered at the start of the next frame.
        public static readonly List<Action> nextFrame = new List<Action>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static string levelToLoad;

        // One frame: native messages, Start where due, Update of every live script, then the
        // frame's destroys and any scene load.
        public static void RunFrame()
        {
            Time.unscaledDeltaTime = frameTime;
            Time.deltaTime = frameTime * Time.timeScale;
            Action[] messages = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action message in messages)
            {
                message();
            }
            // No FixedUpdate, LateUpdate, coroutines or OnEnable run in this loop, unlike Unity's
            // player loop, which runs all of them.
            List<MonoBehaviour> scripts = objects.SelectMany(found => found.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour script in scripts.Where(script => !script.started))
            {
                if (Running(script))
                {
                    script.started = true;
                    Call(script, "Start");
                }
            }
            foreach (MonoBehaviour script in scripts)
            {
                if (Running(script))
                {
                    Call(script, "Update");
                }
            }
            Input.mouseButtonDown = false;
            Input.keyDown = KeyCode.None;
            foreach (Object dead in toDestroy.ToArray())
            {
                Object.DestroyImmediate(dead);
            }
            toDestroy.Clear();
            if (levelToLoad != null)
            {
                string name = levelToLoad;
                levelToLoad = null;
                foreach (GameObject found in objects.Where(found => found.transform.parent == null && !found.kept).ToArray())
                {
                    Object.DestroyImmediate(found);
                }
                Application.loadedLevelName = name;
                buildLevel(name);
            }
        }

        // Empties the scene and the prefs, between tests.
        public static void Reset()
        {
            foreach (GameObject found in objects.ToArray())
            {
                Object.DestroyImmediate(found);
            }
            nextFrame.Clear();
            toDestroy.Clear();
            levelToLoad = null;
            quit = false;
            Time.timeScale = 1;
            PlayerPrefs.DeleteAll();
            AndroidJavaObject.activity = new AndroidJavaObject("activity");
        }

        static bool Running(MonoBehaviour script)
        {
            return script && script.enabled && script.gameObject.activeInHierarchy;
        }

        // As Unity does, an exception in a script is logged and the frame goes on.
        internal static void Call(Component component, string methodName, params object[] args)
        {
            MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(component, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(string.Join("\n", e.InnerException.ToString().Split('\n').Take(2)));
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
    }
}
