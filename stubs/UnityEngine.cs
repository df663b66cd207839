// Stand-in for the Unity engine, not the engine itself: only the members that the game's scripts and
// the example call. Nothing is rendered or played; what Unity would show or play is one line on
// standard output. Engine at the bottom is the host's side: the scene and its frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        internal virtual bool dead => false;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.dead, bNull = b is null || b.dead;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        internal Object Clone() => (Object)MemberwiseClone();

        /// <summary>
        /// The rotation is ignored and only the position is set, unlike Unity, which applies both
        /// to the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            GameObject copy = Engine.Copy(original);
            copy.transform.position = position;
            return copy;
        }

        /// <summary>
        /// A GameObject is destroyed at once, not after the current frame as in Unity, and Destroy
        /// on a component does nothing here, unlike Unity, which removes it.
        /// </summary>
        public static void Destroy(Object obj) {
            if (obj is GameObject go) go.Destroy();
        }
    }

    public class GameObject : Object
    {
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        internal readonly List<Component> components = new List<Component>();
        bool destroyed;

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        internal override bool dead => destroyed;
        internal bool active => activeSelf && !destroyed && (transform.parent is null || transform.parent.gameObject.active);

        /// <summary>
        /// Only the flag changes: unlike Unity, no OnEnable or OnDisable is sent.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() {
            foreach (Component c in components) {
                if (c is T found) return found;
            }
            return default;
        }

        /// <summary>
        /// Awake is not sent here but in the next Engine.Frame, unlike Unity, which calls it during
        /// AddComponent on an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        internal void Destroy() {
            destroyed = true;
            Engine.objects.Remove(this);
            foreach (Transform child in transform.children) child.gameObject.Destroy();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override bool dead => gameObject == null;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        internal bool awoken, started;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
    }

    public class Transform : Component
    {
        /// <summary>
        /// Positions are world positions only: moving a parent leaves its children where they are,
        /// unlike Unity, where they move with it.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Vector3 eulerAngles { get; set; }
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 right {
            get {
                float angle = eulerAngles.z * MathF.PI / 180;
                return new Vector3(MathF.Cos(angle), MathF.Sin(angle), 0);
            }
        }

        public Transform parent {
            get => parentTransform;
            set {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform GetChild(int index) => children[index];
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);
        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 right => new Vector2(1, 0);

        public float magnitude => MathF.Sqrt(x * x + y * y);
        public static float Distance(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y).magnitude;
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object other) => other is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Ceil(float f) => MathF.Ceiling(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        // As in Unity, max is exclusive for integers.
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum RuntimePlatform { WindowsPlayer, Android, IPhonePlayer }

    public static class Application
    {
        // Set by the host; Unity reads it off the device.
        public static RuntimePlatform platform { get; set; }

        /// <summary>
        /// Prints the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("open url " + url);
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
        public int sortingOrder { get; set; }
        public Color color { get; set; }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Only prints the trigger's name; unlike Unity, there is no state machine behind it.
        /// </summary>
        public void SetTrigger(string name) => Console.WriteLine($"animator {gameObject.name}: {name}");
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// The volume scale is ignored here; Unity scales the clip's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => Console.WriteLine("sound " + clip.name);
    }

    public class Collider2D : Behaviour { }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// The host's side: the scene's objects and the frame loop that Unity runs.
    /// </summary>
    public static class Engine
    {
        public const float frameTime = 1f / 64;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float until;
            public int frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static HashSet<(Collider2D, Collider2D)> overlaps = new HashSet<(Collider2D, Collider2D)>();
        static int frame;

        /// <summary>
        /// Unloads the scene: its objects are destroyed and nothing of it runs any more.
        /// </summary>
        public static void Reset() {
            foreach (GameObject go in objects.ToArray()) go.Destroy();
            routines.Clear();
            invokes.Clear();
            overlaps.Clear();
        }

        /// <summary>
        /// Keeps a prefab out of the scene: it gets no messages and takes part in no trigger.
        /// </summary>
        public static GameObject Prefab(GameObject root) {
            objects.Remove(root);
            foreach (Transform child in root.transform.children) Prefab(child.gameObject);
            return root;
        }

        public static void Run(float seconds) {
            for (int i = (int)MathF.Round(seconds / frameTime); i > 0; i--) Frame();
        }

        public static void Frame() {
            frame++;
            Time.deltaTime = frameTime;
            Time.time += frameTime;
            List<Behaviour> behaviours = new List<Behaviour>();
            foreach (GameObject go in objects.ToArray()) {
                if (!go.active) continue;
                foreach (Component c in go.components) {
                    if (c is Behaviour b && b.enabled) behaviours.Add(b);
                }
            }
            foreach (Behaviour b in behaviours) {
                if (!b.awoken && Alive(b)) { b.awoken = true; Send(b, "Awake"); }
            }
            foreach (Behaviour b in behaviours) {
                if (!b.started && Alive(b)) { b.started = true; Send(b, "Start"); }
            }
            foreach (Behaviour b in behaviours) {
                if (Alive(b)) Send(b, "Update");
            }
            foreach (var call in invokes.ToArray()) {
                if (call.time > Time.time || !invokes.Remove(call)) continue;
                if (call.owner != null) Send(call.owner, call.method);
            }
            foreach (Routine r in routines.ToArray()) {
                if (!routines.Contains(r) || r.frame == frame) continue;
                if (!Alive(r.owner)) routines.Remove(r);
                else if (Time.time >= r.until) Advance(r);
            }
            Triggers();
        }

        static bool Alive(Behaviour b) => b != null && b.gameObject.active;

        static void Send(object target, string method, params object[] args) {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => invokes.Add((owner, method, Time.time + delay));

        // As in Unity, a coroutine runs to its first yield at once.
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps) {
            Routine r = new Routine { owner = owner, steps = steps };
            routines.Add(r);
            Advance(r);
        }

        static void Advance(Routine r) {
            r.frame = frame;
            if (!r.steps.MoveNext()) {
                routines.Remove(r);
                return;
            }
            r.until = r.steps.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        // Board pieces are a cell apart: two colliders overlap when less than one cell lies between them.
        static void Triggers() {
            List<Collider2D> colliders = new List<Collider2D>();
            foreach (GameObject go in objects) {
                Collider2D c = go.GetComponent<Collider2D>();
                if (c != null && c.enabled && go.active) colliders.Add(c);
            }
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            List<(Collider2D, Collider2D)> entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++) {
                for (int j = i + 1; j < colliders.Count; j++) {
                    Vector3 a = colliders[i].transform.position, b = colliders[j].transform.position;
                    if (new Vector2(a.x - b.x, a.y - b.y).magnitude >= 1) continue;
                    now.Add((colliders[i], colliders[j]));
                    if (!overlaps.Contains((colliders[i], colliders[j]))) entered.Add((colliders[i], colliders[j]));
                }
            }
            overlaps = now;
            // Only entering is reported, unlike Unity, which also sends OnTriggerStay2D and
            // OnTriggerExit2D; no Rigidbody2D is needed for a pair to trigger here, as it is in
            // Unity.
            foreach ((Collider2D a, Collider2D b) in entered) {
                Enter(a.gameObject, b);
                Enter(b.gameObject, a);
            }
        }

        static void Enter(GameObject go, Collider2D other) {
            if (!go.active || !other.gameObject.active) return;
            foreach (Component c in go.components.ToArray()) {
                if (c is MonoBehaviour script && script.enabled) Send(script, "OnTriggerEnter2D", other);
            }
        }

        /// <summary>
        /// Copies a prefab with its children and components; a reference that pointed inside the
        /// prefab points inside the copy.
        /// </summary>
        internal static GameObject Copy(GameObject original) {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(original, null, map);
            foreach (object clone in map.Values) {
                if (clone is GameObject || clone is Transform) continue;
                for (Type t = clone.GetType(); t != typeof(Object); t = t.BaseType) {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (f.GetValue(clone) is object value && map.TryGetValue(value, out object mapped)) f.SetValue(clone, mapped);
                    }
                }
            }
            return copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map) {
            GameObject go = new GameObject(source.name) { tag = source.tag };
            go.SetActive(source.activeSelf);
            go.transform.position = source.transform.position;
            go.transform.localScale = source.transform.localScale;
            go.transform.eulerAngles = source.transform.eulerAngles;
            go.transform.parent = parent;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components) {
                if (c is Transform) continue;
                // The copy is shallow: an array or list field stays shared with the prefab, while
                // Unity gives the copy its own copies of serialized arrays and lists.
                Component clone = (Component)c.Clone();
                clone.gameObject = go;
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, go.transform, map);
            return go;
        }
    }
}
