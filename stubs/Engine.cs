// Stand-in for the Unity engine's core (UnityEngine): objects and components, the frame, time, input, maths, physics and textures.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    public class Object
    {
        private string objectName = "";

        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object obj) => !(obj is null) && !obj.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a;
            bool bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object obj ? this == obj : other is null && !this;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name;

        internal Object Clone()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }

        /// <summary>
        /// Destruction happens at once here: the object is gone and OnDestroy has run before this
        /// call returns, unlike Unity, which defers Destroy to the end of the current frame. A
        /// Transform passed here is also removed, where Unity refuses to destroy a Transform.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    go.DestroyAll();
                    break;
                case Component component:
                    component.gameObject.RemoveComponent(component);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            switch (original)
            {
                case GameObject go:
                    return (T)(Object)go.Copy(go.name + "(Clone)");
                case Component component:
                    GameObject copy = component.gameObject.Copy(component.gameObject.name + "(Clone)");
                    return (T)(Object)copy.components[component.gameObject.components.IndexOf(component)];
                default:
                    Object clone = original.Clone();
                    clone.name = original.name + "(Clone)";
                    return (T)clone;
            }
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform transform = copy is GameObject go ? go.transform : ((Component)(Object)copy).transform;
            transform.position = position;
            transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Live objects of the type on active GameObjects, in creation order.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            IEnumerable<GameObject> active = Engine.objects.Where(go => go && go.activeInHierarchy);
            if (typeof(T) == typeof(GameObject))
            {
                return active.Cast<T>().ToArray();
            }
            return active.SelectMany(go => go.components).OfType<T>().Where(c => c).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        /// <summary>
        /// With RectTransform among the types, the object's transform is a RectTransform.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            this.components.Add(rect ? new RectTransform { gameObject = this } : new Transform { gameObject = this });
            Engine.objects.Add(this);
            foreach (Type type in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform)))
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes and no message is sent, unlike Unity, which calls OnEnable or
        /// OnDisable on the object's behaviours when activation changes.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Only Awake is sent, unlike Unity, which also calls OnEnable and then calls Start before
        /// the behaviour's first Update; no Start is ever called in this stub.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => (c as Object));

        public T[] GetComponents<T>() => components.OfType<T>().Where(c => (c as Object)).ToArray();

        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

        internal void RemoveComponent(Component component)
        {
            components.Remove(component);
            component.destroyed = true;
            Engine.Call(component, "OnDestroy");
        }

        internal void DestroyAll()
        {
            transform.SetParent(null);
            DestroyTree();
        }

        private void DestroyTree()
        {
            destroyed = true;
            Engine.objects.Remove(this);
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component component in components.ToArray())
            {
                component.destroyed = true;
                Engine.Call(component, "OnDestroy");
            }
        }

        /// <summary>
        /// A copy of this object with a copy of each component and child; the copy's behaviours
        /// wake once every part is in place.
        /// </summary>
        internal GameObject Copy(string copyName)
        {
            GameObject copy = CopyTree(copyName);
            foreach (GameObject go in copy.Tree())
            {
                foreach (Component component in go.components.ToArray())
                {
                    Engine.Call(component, "Awake");
                }
            }
            return copy;
        }

        private GameObject CopyTree(string copyName)
        {
            GameObject copy = (GameObject)Clone();
            copy.name = copyName;
            copy.components = new List<Component>();
            foreach (Component component in components)
            {
                Component part = (Component)component.Clone();
                part.gameObject = copy;
                if (part is Transform t)
                {
                    t.parentTransform = null;
                    t.children = new List<Transform>();
                }
                copy.components.Add(part);
            }
            Engine.objects.Add(copy);
            foreach (Transform child in transform.children)
            {
                child.gameObject.CopyTree(child.gameObject.name).transform.SetParent(copy.transform);
            }
            return copy;
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (GameObject go in child.gameObject.Tree())
                {
                    yield return go;
                }
            }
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

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        /// <summary>
        /// Inactive objects are searched too, unlike Unity, whose GetComponentInChildren skips
        /// inactive objects by default.
        /// </summary>
        public T GetComponentInChildren<T>() => InChildren<T>().FirstOrDefault();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(InChildren<T>().Where(c => includeInactive || ((Component)(object)c).gameObject.activeInHierarchy));
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        private IEnumerable<T> InChildren<T>() => gameObject.Tree().SelectMany(go => go.GetComponents<T>());
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        /// <summary>
        /// Position and rotation are stored per transform, so children do not follow when a parent
        /// moves or turns, unlike Unity, where a child keeps its place relative to its parent.
        /// </summary>
        public Vector3 position { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 forward => rotation * Vector3.forward;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this sends no message, unlike Unity, which calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Neither Awake nor OnEnable is called, unlike Unity, which sends both on creation.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    /// <summary>
    /// The engine's frame, and the input a player gives it. Not part of the engine's API: the
    /// host program (the example, the tests) drives the stand-in through it.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Plays one frame: Update on every live behaviour, then FixedUpdate, LateUpdate, then the
        /// GUI passes.
        /// </summary>
        public static void Frame()
        {
            Time.Advance();
            // Each of these runs exactly once per frame, in this order, unlike Unity, which runs
            // FixedUpdate on its own fixed timestep before Update, from zero to several times per
            // frame.
            foreach (string message in new[] { "Update", "FixedUpdate", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in LiveBehaviours())
                {
                    if (behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                    {
                        Call(behaviour, message);
                    }
                }
            }
            GUI.RunPasses(LiveBehaviours().Where(b => Method(b.GetType(), "OnGUI") != null).ToList());
            Input.EndFrame();
        }

        /// <summary>
        /// What the last repaint drew: each text, texture and slider with its screen rect.
        /// </summary>
        public static IReadOnlyList<ScreenRecord> DrawnScreen => GUI.screen;

        /// <summary>
        /// The GUI input events still waiting; a frame takes one.
        /// </summary>
        public static int QueuedInput => GUI.QueuedCount;

        public static void PressKey(KeyCode key) => Input.Press(key);

        /// <summary>
        /// A mouse press at a point of the screen (GUI coordinates, y down).
        /// </summary>
        public static void MouseDown(Vector2 position, int button, bool shift)
            => GUI.Enqueue(new Event { type = EventType.MouseDown, mousePosition = position, button = button, shift = shift });

        /// <summary>
        /// A left press at a point, a move by delta with the button held, and the release.
        /// </summary>
        public static void MouseDrag(Vector2 from, Vector2 delta)
        {
            MouseDown(from, 0, false);
            GUI.Enqueue(new Event { type = EventType.MouseDrag, mousePosition = from + delta, delta = delta });
            GUI.Enqueue(new Event { type = EventType.MouseUp, mousePosition = from + delta });
        }

        /// <summary>
        /// A typed character; '\b' is Backspace.
        /// </summary>
        public static void TypeCharacter(char character)
            => GUI.Enqueue(new Event { type = EventType.KeyDown, mousePosition = Input.GuiMouse, character = character == '\b' ? '\0' : character, keyCode = character == '\b' ? KeyCode.Backspace : KeyCode.None });

        public static void ReleaseKey(KeyCode key) => Input.Release(key);

        /// <summary>
        /// Releases every key and forgets the queued GUI input.
        /// </summary>
        public static void ResetInput()
        {
            Input.Reset();
            GUI.ResetInput();
        }

        private static List<MonoBehaviour> LiveBehaviours() =>
            objects.Where(go => go && go.activeInHierarchy).SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();

        internal static void Call(Component component, string message)
        {
            MethodInfo method = Method(component.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                // The engine logs an exception from a behaviour and goes on with the frame.
                Console.WriteLine("[Exception] " + component.GetType().Name + "." + message + ": " + e.InnerException);
            }
        }

        private static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            methods[(type, name)] = found;
            return found;
        }
    }

    public static class Time
    {
        /// <summary>
        /// The length of every frame the stand-in plays.
        /// </summary>
        private const float Step = 1f / 60f;

        public static float timeScale { get; set; } = 1f;

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float deltaTime => unscaledDeltaTime * timeScale;

        /// <summary>
        /// Every frame lasts exactly Step, whatever wall-clock time has passed, unlike Unity, which
        /// measures real frame time.
        /// </summary>
        internal static void Advance()
        {
            unscaledDeltaTime = Step;
            unscaledTime += Step;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        internal static Vector2 GuiMouse => new Vector2(mousePosition.x, Screen.height - mousePosition.y);

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void Press(KeyCode key)
        {
            if (held.Add(key))
            {
                down.Add(key);
            }
        }

        internal static void Release(KeyCode key) => held.Remove(key);

        internal static void EndFrame() => down.Clear();

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        /// <summary>
        /// The fullscreen argument is ignored and the size changes at once, unlike Unity, which
        /// applies a resolution change at the end of the frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble gives a value in [0, 1), so 1 never comes out, unlike Unity, whose
        /// Random.value can return 1.
        /// </summary>
        public static float value => (float)random.NextDouble();

        public static Vector2 insideUnitCircle
        {
            get
            {
                // The square root spreads the points evenly over the disc's area.
                float angle = value * Mathf.PI * 2f;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "World" };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }
    }

    /// <summary>
    /// The world is a flat ground at height 0 on the "World" layer.
    /// </summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// The queryTriggerInteraction argument is ignored, since the ground here is the only thing
        /// a ray can hit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            direction = direction.normalized;
            // Only a ray that starts above the ground and points down can reach it.
            if ((layerMask & (1 << LayerMask.NameToLayer("World"))) == 0 || origin.y < 0f || direction.y >= 0f)
            {
                return false;
            }
            float distance = origin.y / -direction.y;
            if (distance > maxDistance)
            {
                return false;
            }
            Vector3 point = origin + direction * distance;
            point.y = 0f;
            hitInfo = new RaycastHit { point = point, normal = Vector3.up, distance = distance };
            return true;
        }
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }

        public Vector3 direction { get; set; }

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        /// <summary>
        /// An empty array throws here, from LINQ's Min, unlike Unity, which returns 0.
        /// </summary>
        public static float Min(params float[] values) => values.Min();
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        public static float MoveTowards(float current, float target, float maxDelta)
            => Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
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

        public static Vector2 zero => new Vector2(0f, 0f);
        public float magnitude => Mathf.Sqrt(x * x + y * y);

        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        /// <summary>
        /// The comparison is exact here, unlike Unity, where Vector2 equality allows the same small
        /// tolerance that Vector3 equality uses.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override bool Equals(object other) => other is Vector2 v && this == v;
        public override int GetHashCode() => (x, y).GetHashCode();
        public override string ToString() => $"({x:0.00}, {y:0.00})";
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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public void Normalize() => this = normalized;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.PI / 360f;
            Vector3 a = axis.normalized * Mathf.Sin(half);
            return new Quaternion(a.x, a.y, a.z, Mathf.Cos(half));
        }

        /// <summary>
        /// The rotation that turns Vector3.forward to the direction, keeping up as up; only the
        /// turn about the vertical axis and the pitch are computed.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude == 0f)
            {
                return identity;
            }
            float yaw = (float)Math.Atan2(f.x, f.z) * 180f / Mathf.PI;
            float pitch = -(float)Math.Asin(Mathf.Clamp(f.y, -1f, 1f)) * 180f / Mathf.PI;
            return AngleAxis(yaw, Vector3.up) * AngleAxis(pitch, Vector3.right);
        }

        /// <summary>
        /// The roll is always 0. The pitch is returned as a signed angle, so looking 30 degrees up
        /// gives -30, unlike Unity, which gives 330 in the range 0 to 360.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = this * Vector3.forward;
                float yaw = (float)Math.Atan2(f.x, f.z) * 180f / Mathf.PI;
                return new Vector3(-(float)Math.Asin(Mathf.Clamp(f.y, -1f, 1f)) * 180f / Mathf.PI, (yaw + 360f) % 360f, 0f);
            }
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00}, {w:0.00})";
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        public static Color operator *(Color a, float d) => new Color(a.r * d, a.g * d, a.b * d, a.a * d);
        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        public static Color operator /(Color a, float d) => new Color(a.r / d, a.g / d, a.b / d, a.a / d);
        /// <summary>
        /// The comparison is exact here, unlike Unity, where Color equality is approximate.
        /// </summary>
        public static bool operator ==(Color a, Color b) => a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
        public static bool operator !=(Color a, Color b) => !(a == b);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override bool Equals(object other) => other is Color c && this == c;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
        public override string ToString() => $"RGBA({r:0.000}, {g:0.000}, {b:0.000}, {a:0.000})";

        private static byte ToByte(float f) => (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}";
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 position
        {
            get => new Vector2(x, y);
            set
            {
                x = value.x;
                y = value.y;
            }
        }

        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;

        public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public override bool Equals(object other) => other is Rect r && this == r;
        public override int GetHashCode() => (x, y, width, height).GetHashCode();
        public override string ToString() => $"(x:{x:0.##}, y:{y:0.##}, width:{width:0.##}, height:{height:0.##})";
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; }
    }

    /// <summary>
    /// Keeps its pixels, bottom row first as the engine does.
    /// </summary>
    public class Texture2D : Texture
    {
        private static Texture2D white;
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (!white)
                {
                    white = new Texture2D(4, 4) { name = "white" };
                    white.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
                }
                return white;
            }
        }

        internal void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length)
            {
                throw new ArgumentException("The array has " + colors.Length + " colours for " + pixels.Length + " pixels.");
            }
            Array.Copy(colors, pixels, colors.Length);
        }

        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge, whatever wrapMode is
        /// set, unlike Unity, which wraps them when the mode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Math.Max(0, Math.Min(y, height - 1)) * width + Math.Max(0, Math.Min(x, width - 1))];

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f;
            float fy = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(fx);
            int y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        /// <summary>
        /// This does nothing, because reads come straight from the pixels array; there is no GPU
        /// copy to update, unlike in Unity.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// makeNoLongerReadable is ignored, so GetPixel still works afterwards, unlike Unity, where
        /// reading such a texture fails.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Decodes a PNG or JPG into the texture, replacing its size and pixels.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            tex.Resize(image.Width, image.Height);
            Color[] colors = new Color[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    // The decoder gives the top row first; the texture keeps the bottom row first.
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    colors[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            tex.SetPixels(colors);
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect textureRect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, textureRect = rect, name = texture ? texture.name : "" };
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    /// <summary>
    /// This machine has no fonts, so no font can be created from the system.
    /// </summary>
    public class Font : Object
    {
        public static string[] GetOSInstalledFontNames() => new string[0];

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
    }

    public class Camera : Behaviour
    {
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }
    }

    /// <summary>
    /// A rectangle of sizeDelta around its position, placed by its pivot (0,0 bottom-left).
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// The corners ignore rotation and scale, unlike Unity, which applies the transform's
        /// rotation and scale to them.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Vector3 min = position - new Vector3(pivot.x * sizeDelta.x, pivot.y * sizeDelta.y, 0f);
            fourCornersArray[0] = min;
            fourCornersArray[1] = min + new Vector3(0f, sizeDelta.y, 0f);
            fourCornersArray[2] = min + new Vector3(sizeDelta.x, sizeDelta.y, 0f);
            fourCornersArray[3] = min + new Vector3(sizeDelta.x, 0f, 0f);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Without a camera, world space is screen space, as on an overlay canvas.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public RectTransform rectTransform => transform as RectTransform;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// True on the host and in single-player. Settable here so the host program can start a run.
        /// </summary>
        public static bool active { get; set; }
    }
}
