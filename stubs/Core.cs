// Stand-in for the Unity engine's core: objects, game objects, components, transforms,
// behaviours and coroutines, with Instantiate copying as the engine's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public abstract class PropertyAttribute : Attribute { }
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }

    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static Object Instantiate(Object original) => Serializer.Clone(original);
        public static T Instantiate<T>(T original) where T : Object => (T)Serializer.Clone(original);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Serializer.Clone(original);
            Transform t = copy is GameObject g ? g.transform : ((Component)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t)
        {
            if (obj) EngineHost.destroys.Add((obj, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is GameObject g ? g : ((Component)target).gameObject;
            go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineHost.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset, keepOnLoad;
        bool active = true;
        public int layer;

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            EngineHost.objects.Add(this);
            foreach (Type t in types.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsScene => !destroyed && !transform.root.gameObject.isAsset;

        /// <summary>
        /// Unlike Unity, turning an object back on calls no OnEnable, so an AudioSource set to play
        /// on awake stays silent. Turning it off does stop coroutines on it and its children, as
        /// Unity does.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (!value) EngineHost.StopCoroutines(this);
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is Behaviour b) EngineHost.behaviours.Add(b);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            if (IsScene) c.OnEnable();
            return c;
        }

        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t is not null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            transform.Tree().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components).OfType<T>().ToArray();

        internal void ActivateCopy(bool value) => active = value;
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        internal virtual void OnEnable() { }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                bool enabling = value && !m_Enabled;
                m_Enabled = value;
                if (enabling && gameObject.IsScene) OnEnable();
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = this };
            c.stack.Push(routine);
            EngineHost.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.stopped = true;
        }

    }

    public class Transform : Component
    {
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.normalized; }
        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform is null ? this : parentTransform.root;

        // A screen-space canvas lies on the screen whatever its parent.
        Transform Space => this is RectTransform && go.GetComponent<Canvas>() is Canvas c && c.renderMode == RenderMode.ScreenSpaceOverlay ? null : parentTransform;

        public Vector3 position
        {
            // Position composes only the parent's position and rotation, with no scale, unlike
            // Unity, where a parent's scale also moves its children.
            get => Space is null ? m_LocalPosition : Space.position + Space.rotation * m_LocalPosition;
            set => m_LocalPosition = Space is null ? value : Quaternion.Inverse(Space.rotation) * (value - Space.position);
        }

        public Quaternion rotation
        {
            get => Space is null ? m_LocalRotation : Space.rotation * m_LocalRotation;
            set => m_LocalRotation = Space is null ? value.normalized : Quaternion.Inverse(Space.rotation) * value.normalized;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);

        public bool IsChildOf(Transform other) => this == other || (parentTransform is not null && parentTransform.IsChildOf(other));

        /// <summary>
        /// Looks only at direct children by exact name, so unlike Unity a path such as "a/b" is not
        /// followed.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Tree()));
    }

    // A UI object's transform: anchoredPosition is its screen point (centre), sizeDelta its size.
    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta;
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition { get => position; set => position = new Vector3(value.x, value.y, position.z); }
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool stopped, done;
        object waiting;
        double resumeAt;

        internal bool Ready => waiting switch
        {
            WaitForSeconds _ => Time.now >= resumeAt - 1e-6,
            WaitUntil u => u.predicate(),
            Coroutine c => c.done || c.stopped,
            _ => true
        };

        internal void Step()
        {
            while (!stopped && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waiting = top.Current;
                if (waiting is WaitForSeconds w) resumeAt = Time.now + w.seconds;
                return;
            }
            done = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("error: " + message);
    }

    public static class Time
    {
        internal static double now;
        public static float deltaTime { get; internal set; } = 1f / 60;
        /// <summary>
        /// Unscaled delta equals the fixed 1/60 s step, so a frame rate derived from it reads 60
        /// however long the frame really took.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        public static float time => (float)now;
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// A wall-clock stopwatch, separate from the simulated Time.time, which advances 1/60 s per
        /// Frame() whatever the real time.
        /// </summary>
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        public static bool isEditor => false;
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2022.3";
        public static bool isQuitting { get; private set; }
        /// <summary>
        /// Quit only sets isQuitting and the program keeps running, where a built Unity player
        /// would close.
        /// </summary>
        public static void Quit() => isQuitting = true;
        internal static void Reset() => isQuitting = false;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080 screen, where Unity reports the actual window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; } = Convert.ToHexString(
            System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }

    // Prefabs are assets: the host registers them under a path; they don't run, aren't found and
    // don't collide.
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, GameObject prefab)
        {
            prefab.isAsset = true;
            assets[path] = prefab;
        }

        public static Object Load(string path) => assets.TryGetValue(path, out Object o) ? o : null;
        internal static void Clear() => assets.Clear();
    }

    public enum KeyCode
    {
        None, Mouse0, Mouse1, Mouse2, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Escape, Space, Return, Tab, Backspace, Delete,
        UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, LeftControl, LeftAlt
    }

    // Key and mouse state set by the host; a key's down and up edges hold for one frame.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>(), pending = new HashSet<KeyCode>();
        static float scroll, pendingScroll;
        public static Vector3 mousePosition { get; set; } = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) pending.Add(key);
            else pending.Remove(key);
        }

        public static void SetScroll(float value) => pendingScroll = value;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && previous.Contains(key);
        /// <summary>
        /// Only the scroll wheel axis has a value and any other name gives 0, where Unity reads
        /// every configured axis and throws on an undefined name.
        /// </summary>
        public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? scroll : 0;

        internal static void NextFrame()
        {
            previous.Clear();
            previous.UnionWith(held);
            held.Clear();
            held.UnionWith(pending);
            scroll = pendingScroll;
            pendingScroll = 0;
        }

        internal static void Reset()
        {
            held.Clear();
            previous.Clear();
            pending.Clear();
            scroll = pendingScroll = 0;
            mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        }
    }

    // The host's side of the engine: it runs the frames and keeps what exists.
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        internal static string sceneToLoad;
        static readonly Dictionary<Type, (MethodInfo start, MethodInfo update)> messages = new Dictionary<Type, (MethodInfo, MethodInfo)>();

        public static IEnumerable<GameObject> SceneObjects() => objects.Where(g => g.IsScene).ToList();

        // One frame of 1/60 s: input edges, Start, Update, coroutines, agents and animators, then
        // deferred destroys and scene loads.
        public static void Frame()
        {
            Time.now += Time.deltaTime;
            Input.NextFrame();
            List<MonoBehaviour> live = behaviours.OfType<MonoBehaviour>().Where(Runs).ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                if (!Runs(b)) continue;
                b.started = true;
                MethodInfo start = Messages(b.GetType()).start;
                if (start?.Invoke(b, null) is IEnumerator routine) b.StartCoroutine(routine);
            }
            foreach (MonoBehaviour b in live)
            {
                if (Runs(b)) Messages(b.GetType()).update?.Invoke(b, null);
            }
            // Routines started during this frame's Start or Update are in this list too, so a
            // first yield return null or WaitForSeconds(0) resumes in the same frame, where Unity
            // resumes on the next.
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.stopped && !c.done && c.Ready) c.Step();
            }
            coroutines.RemoveAll(c => c.stopped || c.done);
            foreach (Behaviour b in behaviours.ToList())
            {
                if (b.isActiveAndEnabled && b.gameObject.IsScene) (b as IFrameUpdate)?.Tick(Time.deltaTime);
            }
            foreach (var d in destroys.ToList())
            {
                if (d.at > Time.time + 1e-4f) continue;
                destroys.Remove(d);
                DestroyNow(d.obj);
            }
            if (sceneToLoad != null)
            {
                foreach (GameObject g in SceneObjects().Where(g => g.transform.parent is null && !g.keepOnLoad)) DestroyNow(g);
                Console.WriteLine("scene: " + sceneToLoad);
                sceneToLoad = null;
            }
        }

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.IsScene && b.gameObject.activeInHierarchy;

        static (MethodInfo start, MethodInfo update) Messages(Type type)
        {
            if (!messages.TryGetValue(type, out var m))
            {
                // Only Start and Update are looked up, so unlike Unity, Awake, OnEnable,
                // OnDisable, LateUpdate, FixedUpdate and OnDestroy methods on game scripts are
                // never called.
                m = (Find(type, "Start"), Find(type, "Update"));
                messages[type] = m;
            }
            return m;
        }

        static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static void StopCoroutines(GameObject root)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner.transform.IsChildOf(root.transform)) c.stopped = true;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject g)
            {
                StopCoroutines(g);
                g.transform.SetParent(null, false);
                foreach (Transform t in g.transform.Tree().ToList())
                {
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                    foreach (Component c in t.gameObject.components) Remove(c);
                }
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.go.components.Remove(c);
                Remove(c);
            }
        }

        static void Remove(Component c)
        {
            c.destroyed = true;
            if (c is Behaviour b) behaviours.Remove(b);
            if (c is MonoBehaviour m) coroutines.ForEach(r => { if (r.owner == m) r.stopped = true; });
            (c as IDestroyNotify)?.OnDestroyed();
        }

        // Destroys every object and clears the engine's state, for a new scene.
        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) DestroyNow(g);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroys.Clear();
            sceneToLoad = null;
            Resources.Clear();
            Input.Reset();
            Application.Reset();
            Time.now = 0;
        }
    }

    internal interface IFrameUpdate { void Tick(float deltaTime); }
    internal interface IDestroyNotify { void OnDestroyed(); }

    // Instantiate's copy: a new object tree, each component created fresh, then its public and
    // [SerializeField] fields copied; references into the tree point at the copies.
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original)
        {
            GameObject source = original is GameObject g ? g : ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source.transform, null, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToList()) CopyFields(pair.Key, pair.Value, map);
            foreach (Component c in copy.transform.Tree().SelectMany(t => t.gameObject.components).ToList())
            {
                if (c.gameObject.activeInHierarchy) c.OnEnable();
            }
            return map[original];
        }

        static GameObject CopyTree(Transform source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, source is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.layer = source.gameObject.layer;
            copy.ActivateCopy(source.gameObject.activeSelf);
            map[source.gameObject] = copy;
            map[source] = copy.transform;
            if (parent is not null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            foreach (Component c in source.gameObject.components.Skip(1))
            {
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (Transform child in source.children) CopyTree(child, copy.transform, map);
            return copy;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.Attributes.HasFlag(FieldAttributes.NotSerialized) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)));
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool Serializable(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsArray && Serializable(t.GetElementType())) ||
            (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])) ||
            (t.IsClass && t.Attributes.HasFlag(TypeAttributes.Serializable) && !typeof(Delegate).IsAssignableFrom(t));

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType())) f.SetValue(target, Copy(f.GetValue(source), map));
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                // Structs are returned whole, so an object reference held inside a struct field
                // still points at the original rather than the copy, where Unity remaps it. Any
                // struct is copied here, while Unity copies only structs marked Serializable.
                case ValueType _:
                    return value;
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map), i);
                    return array;
                case IList list:
                    IList newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list) newList.Add(Copy(item, map));
                    return newList;
                default:
                    object copy = Activator.CreateInstance(value.GetType(), true);
                    CopyFields(value, copy, map);
                    return copy;
            }
        }
    }
}
