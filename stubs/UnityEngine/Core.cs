// Stand-in for the Unity engine's core (objects, components, scenes, frame loop, input), written for
// this project so that its scripts run outside Unity. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Returns just the name here. Unity's Object.ToString adds the type in parentheses after
        /// the name.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object o)
        {
            if (o) Engine.pendingDestroy.Add(o);
        }

        public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);

        /// <summary>
        /// Marks the root of the given object's hierarchy here. Unity accepts only root objects, or
        /// components on them, and warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            go.transform.root.gameObject.keep = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>();
            List<GameObject> previous = Engine.BeginBuild();
            Engine.CloneTree(source, null, map);
            Engine.EndBuild(previous, true);
            return (T)map[original];
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = Instantiate(original);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeField = true, live, keep;
        public string tag = "Untagged";
        public int layer;

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.Register(this);
            foreach (Type t in types)
                AddComponent(t);
        }

        public bool activeSelf => activeField;
        public bool activeInHierarchy => activeField && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeField)
                return;

            bool was = activeInHierarchy;
            activeField = value;
            if (was != activeInHierarchy && live)
                Engine.Activate(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (t == typeof(RectTransform) && !(transform is RectTransform))
                {
                    var rect = new RectTransform { gameObject = this };
                    rect.CopyFrom(transform);
                    components[components.IndexOf(transform)] = rect;
                    transform = rect;
                }
                return transform;
            }

            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            components.Add(c);
            if (live && activeInHierarchy && c is MonoBehaviour mb)
                Engine.Wake(mb);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive, true);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive, bool top)
        {
            if (!top && !includeInactive && !activeField)
                return;

            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                child.gameObject.Collect(found, includeInactive, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (value == enabledField)
                    return;

                enabledField = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy)
                    Engine.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Engine.Method(GetType(), methodName);
            return Begin((IEnumerator)m.Invoke(this, null), methodName);
        }

        private Coroutine Begin(IEnumerator routine, string methodName)
        {
            var c = new Coroutine { routine = routine, methodName = methodName };
            if (c.Step())
                routines.Add(c);
            return c;
        }

        public void StopCoroutine(string methodName) => routines.RemoveAll(c => c.methodName == methodName);
        public void StopAllCoroutines() => routines.Clear();
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal string methodName;
        private int resumeFrame;
        private float resumeTime;

        // Runs the routine to its next yield; false once it has ended.
        internal bool Step()
        {
            if (Engine.frame < resumeFrame || Time.time < resumeTime)
                return true;

            if (!routine.MoveNext())
                return false;

            resumeFrame = Engine.frame + 1;
            // Only WaitForSeconds delays longer than one frame here. Yielding a Coroutine or any
            // other value resumes on the next frame, while Unity waits for a yielded Coroutine to
            // finish.
            if (routine.Current is WaitForSeconds wait)
                resumeTime = Time.time + wait.seconds;
            return true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentField;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentField; set => SetParent(value); }
        public Transform root => parentField is null ? this : parentField.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches only a direct child's name. Unity's Transform.Find also takes a slash-separated
        /// path to reach deeper children.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => parentField is null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField is null ? value : Quaternion.Inverse(parentField.rotation) * (value - parentField.position);
        }

        public Quaternion rotation
        {
            get => parentField is null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField is null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        /// <summary>
        /// Ignores localScale here, as the position getter and setter also do. In Unity,
        /// TransformPoint and world positions include the scale of the parents.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parentField?.children.Remove(this);
            parentField = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
        }

        internal void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            parentField = other.parentField;
            if (parentField != null)
                parentField.children[parentField.children.IndexOf(other)] = this;
            foreach (Transform child in other.children)
            {
                children.Add(child);
                child.parentField = this;
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
    }

    public static class Time
    {
        /// <summary>
        /// Set to a fixed 1/60 s by Engine.Frame, so every frame lasts equally long. In Unity it is
        /// the measured duration of the last frame.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    /// <summary>
    /// Members here are numbered by position from zero. Unity's KeyCode values follow character
    /// codes, so casting a number to KeyCode gives other keys here.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, KeypadEnter,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, F1,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        private static HashSet<KeyCode> toHold = new HashSet<KeyCode>(), toRelease = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        private static Vector2 mouse, pendingMouse;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        /// <summary>
        /// Same as GetAxisRaw here, so keys jump straight to -1, 0 or 1. Unity smooths keyboard
        /// axes over time using the Input Manager's gravity and sensitivity, and scales mouse axes
        /// by their sensitivity.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return mouse.x;
                case "Mouse Y": return mouse.y;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        private static float Axis(KeyCode plus, KeyCode plusAlt, KeyCode minus, KeyCode minusAlt) =>
            (GetKey(plus) || GetKey(plusAlt) ? 1f : 0f) - (GetKey(minus) || GetKey(minusAlt) ? 1f : 0f);

        // The start program's side: what changes here takes effect in the next frame.
        public static void Hold(KeyCode key)
        {
            toHold.Add(key);
            toRelease.Remove(key);
        }

        public static void Release(KeyCode key) => toRelease.Add(key);

        public static void Press(KeyCode key)
        {
            Hold(key);
            pressed.Add(key);
        }

        public static void Move(float dx, float dy) => pendingMouse += new Vector2(dx, dy);

        internal static void BeginFrame()
        {
            foreach (KeyCode k in toHold)
                if (held.Add(k))
                    down.Add(k);
            foreach (KeyCode k in toRelease)
                if (held.Remove(k))
                    up.Add(k);
            toHold = new HashSet<KeyCode>();
            toRelease = pressed;
            pressed = new HashSet<KeyCode>();
            mouse = pendingMouse;
            pendingMouse = Vector2.zero;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            mouse = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            held.Clear();
            toHold.Clear();
            toRelease.Clear();
            pressed.Clear();
            pendingMouse = Vector2.zero;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WebGLPlayer }

    public static class Application
    {
        public static int targetFrameRate = -1;
        /// <summary>
        /// Always LinuxPlayer here, unlike Unity, which reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Only sets the Engine.quit flag here, and Frame does not check it. In Unity, Quit shuts
        /// down the running player.
        /// </summary>
        public static void Quit() => Engine.quit = true;
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings
    {
        public static bool fog;
        public static float fogDensity;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static Color fogColor;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here. Unity's HeaderAttribute keeps it in its header field
        /// for the Inspector.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    // The frame loop, scene building and object bookkeeping that the Unity player would do.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static List<GameObject> building;
        private static float fixedTime;
        internal static int frame;
        public static bool quit;

        internal static void Register(GameObject go)
        {
            if (building != null)
                building.Add(go);
            else
            {
                go.live = true;
                objects.Add(go);
            }
        }

        internal static List<GameObject> BeginBuild()
        {
            List<GameObject> previous = building;
            building = new List<GameObject>();
            return previous;
        }

        // Objects built are put in the scene and woken, unless they are an asset such as a prefab.
        internal static void EndBuild(List<GameObject> previous, bool toScene)
        {
            List<GameObject> built = building;
            building = previous;
            if (!toScene)
                return;

            foreach (GameObject go in built)
            {
                go.live = true;
                objects.Add(go);
            }
            foreach (GameObject go in built)
                if (go.activeInHierarchy)
                    foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                        Wake(mb);
        }

        public static GameObject Prefab(Func<GameObject> build)
        {
            List<GameObject> previous = BeginBuild();
            GameObject root = build();
            EndBuild(previous, false);
            return root;
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed)
                Send(mb, "OnEnable");
        }

        internal static void Activate(GameObject go, bool active)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (active)
                    Wake(mb);
                else if (mb.enabled && mb.awoken)
                {
                    mb.routines.Clear();
                    Send(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeField)
                    Activate(child.gameObject, active);
        }

        internal static IEnumerable<T> Live<T>() where T : Object
        {
            foreach (GameObject go in objects.ToList())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (T c in go.components.OfType<T>())
                        yield return c;
        }

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m))
                return m;

            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        // Calls a message method; an exception is logged and the frame goes on, as in Unity.
        internal static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo m = Method(mb.GetType(), message);
            try
            {
                m?.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in Live<MonoBehaviour>())
                if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    Send(mb, message);
        }

        public static void Frame()
        {
            frame++;
            Time.deltaTime = 1f / 60f;
            Time.time += Time.deltaTime;
            Input.BeginFrame();

            foreach (MonoBehaviour mb in Live<MonoBehaviour>())
                if (!mb.started && mb.awoken && mb.enabled && !mb.destroyed)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }

            for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
            {
                float frameDelta = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.deltaTime = frameDelta;
            }

            UI.InputField.EngineStep();
            SendAll("Update");
            foreach (MonoBehaviour mb in Live<MonoBehaviour>())
                foreach (Coroutine c in mb.routines.ToList())
                    if (mb.routines.Contains(c) && !c.Step())
                        mb.routines.Remove(c);
            SendAll("LateUpdate");

            foreach (Object o in pendingDestroy.ToList())
                DestroyNow(o);
            pendingDestroy.Clear();
            Input.EndFrame();
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed)
                return;

            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList())
                    DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList())
                    Kill(c);
                go.transform.SetParent(null);
                objects.Remove(go);
            }
            else if (o is Component component)
            {
                Kill(component);
                component.gameObject.components.Remove(component);
            }
            o.destroyed = true;
        }

        private static void Kill(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (mb.enabled && mb.gameObject.activeInHierarchy)
                    Send(mb, "OnDisable");
                Send(mb, "OnDestroy");
                mb.routines.Clear();
            }
            c.destroyed = true;
        }

        // Loading a scene destroys every object not kept by DontDestroyOnLoad, then builds it anew.
        internal static void Load(Action build)
        {
            foreach (GameObject go in objects.ToList())
                if (go.transform.parent is null && !go.keep)
                    DestroyNow(go);

            List<GameObject> previous = BeginBuild();
            build();
            EndBuild(previous, true);
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToList())
                DestroyNow(go);
            pendingDestroy.Clear();
            Input.Reset();
            Time.time = 0;
            frame = 0;
            fixedTime = 0;
            quit = false;
            RenderSettings.fog = false;
            Random.InitState(1);
        }

        // Clones a hierarchy; references inside it are pointed at the clones, as Unity's Instantiate does.
        internal static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            // The clone keeps the source's name. Unity's Instantiate appends "(Clone)" to the name
            // of the root clone.
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeField = source.activeField };
            map[source] = go;
            if (source.transform is RectTransform sourceRect)
            {
                var rect = (RectTransform)go.AddComponent(typeof(RectTransform));
                rect.anchoredPosition = sourceRect.anchoredPosition;
                rect.sizeDelta = sourceRect.sizeDelta;
            }
            map[source.transform] = go.transform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;

            foreach (Component c in source.components)
                if (!(c is Transform))
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.gameObject = go;
                    go.components.Add(copy);
                    map[c] = copy;
                }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, go.transform, map);

            if (parent is null)
                foreach (KeyValuePair<object, object> pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform))
                        CopyFields(c, pair.Value, typeof(Component), map);
            return go;
        }

        /// <summary>
        /// Copies every instance field not marked NonSerialized, private ones included. Unity's
        /// Instantiate copies only serialized fields, so a private field without SerializeField has
        /// its default value in a Unity clone but is carried over here.
        /// </summary>
        private static void CopyFields(object source, object target, Type stop, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != stop && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized)
                        f.SetValue(target, CloneValue(f.GetValue(source), map));
        }

        private static object CloneValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                case string _:
                case ValueType _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out object clone) ? clone : o;
                case Delegate d:
                    return Delegate.Combine(d.GetInvocationList().Select(x => x.Target != null && map.TryGetValue(x.Target, out object target)
                        ? Delegate.CreateDelegate(x.GetType(), target, x.Method) : x).ToArray());
                case Array a:
                    Array array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++)
                        array.SetValue(CloneValue(a.GetValue(i), map), i);
                    return array;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        newList.Add(CloneValue(item, map));
                    return newList;
            }

            if (!value.GetType().IsSerializable)
                return value;
            object copy = RuntimeHelpers.GetUninitializedObject(value.GetType());
            CopyFields(value, copy, null, map);
            return copy;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static string active;

        // Stand-in for a scene file: the start program registers a builder under the scene's name.
        public static void Register(string name, Action build) => scenes[name] = build;
        public static Scene GetActiveScene() => new Scene { name = active };

        /// <summary>
        /// Destroys the old objects and builds the scene before returning, and an unregistered name
        /// throws KeyNotFoundException. Unity loads the scene in the next frame and logs an error
        /// for a scene it cannot load.
        /// </summary>
        public static void LoadScene(string name)
        {
            active = name;
            Engine.Load(scenes[name]);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// One fixed instance here, never null. In Unity, current is the active EventSystem
        /// component in the scene and is null when there is none.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();

        // Selecting nothing, or another object, ends editing in the focused input field.
        public void SetSelectedGameObject(GameObject selected)
        {
            // Only input fields are affected here. Unity's EventSystem also records the new
            // selection and sends deselect and select events.
            foreach (UI.InputField field in Object.FindObjectsOfType<UI.InputField>())
                if (field.isFocused && field.gameObject != selected)
                    field.DeactivateInputField();
        }
    }
}
