// Stand-in for the Unity engine, which no registry serves: objects, the scene hierarchy, a few
// components, box raycasts and the vector maths, in plain form and with only the members the mod
// calls. Engine.Step is the stand-in's own: it runs one frame as the engine's player loop would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        /// Live objects, scene objects and assets alike.
        internal static readonly List<Object> Live = new();
        bool _destroyed;

        public string name { get; set; } = "";

        public Object() => Live.Add(this);

        static bool Dead(Object o) => ReferenceEquals(o, null) || o._destroyed;
        /// A destroyed object equals null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || Dead(a) && Dead(b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// Copies the whole hierarchy with its components under parent, keeping the local pose.
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            // The copy keeps the original's name, whereas Unity appends (Clone);
            // worldPositionStays is ignored, and the local pose is always kept.
            var copy = new GameObject(original.name) { layer = original.layer };
            var (from, to) = (original.transform, copy.transform);
            (to.localPosition, to.localRotation, to.localScale) = (from.localPosition, from.localRotation, from.localScale);
            foreach (var c in original.components.Where(c => c is not Transform))
            {
                // Components are shallow copies whose fields still point at the original's
                // objects, unlike Unity, which remaps references inside the copied hierarchy.
                var clone = (Component)c.MemberwiseClone();
                clone.NewPointer();
                Live.Add(clone);
                copy.Attach(clone);
            }
            foreach (var child in from.children) Instantiate(child.gameObject, to, false);
            to.parent = parent;
            return copy;
        }

        /// <summary>
        /// Destruction takes effect at once here, whereas Unity's Destroy takes effect at the end
        /// of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject g)
            {
                foreach (var child in g.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (var c in g.components) c.Kill();
                g.transform.parent = null;
            }
            obj.Kill();
        }

        void Kill() { _destroyed = true; Live.Remove(this); }
    }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.Live.Where(type.IsInstanceOfType).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public int layer { get; set; }
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
        }

        /// <summary>
        /// No Awake or OnEnable runs here, unlike Unity, which calls Awake during AddComponent.
        /// </summary>
        public T AddComponent<T>() where T : Component
            => Attach((T)(typeof(T).GetConstructor(Type.EmptyTypes) != null
                ? Activator.CreateInstance(typeof(T))
                : Activator.CreateInstance(typeof(T), IntPtr.Zero)));

        internal T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// Every object is active here, so includeInactive changes nothing.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(true))).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components)
                    if (c is T found) return found;
            return default;
        }
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// Setting it keeps the local pose.
        public Transform parent
        {
            get => _parent;
            // Unity's parent setter keeps the world pose instead.
            set { _parent?.children.Remove(this); _parent = value; value?.children.Add(this); }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition);
            set
            {
                if (_parent == null) { localPosition = value; return; }
                Vector3 l = Quaternion.Inverse(_parent.rotation) * (value - _parent.position), s = _parent.lossyScale;
                localPosition = new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
            }
        }
        public Quaternion rotation => _parent == null ? localRotation : _parent.rotation * localRotation;
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        /// True for t itself and anything below it.
        public bool IsChildOf(Transform t)
        {
            for (var x = this; x != null; x = x._parent) if (x == t) return true;
            return false;
        }
    }

    public class MonoBehaviour : Component
    {
        public bool enabled { get; set; } = true;
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr ptr) { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// A box of size around its transform, aligned with the world axes.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Camera : Component
    {
        /// <summary>
        /// Any live camera counts here, the earliest created first; Unity's main camera is the
        /// first enabled one tagged MainCamera.
        /// </summary>
        public static Camera main => Object.Live.OfType<Camera>().FirstOrDefault();
        public int cullingMask { get; set; } = -1;
    }

    public enum HumanBodyBones { Head, RightUpperArm, RightLowerArm, RightHand }

    public class Animator : Component
    {
        /// The avatar's bones, as the rig maps them.
        public readonly Dictionary<HumanBodyBones, Transform> bones = new();
        /// <summary>
        /// True here once any bone is mapped, rather than depending on the avatar as in Unity.
        /// </summary>
        public bool isHuman => bones.Count > 0;
        public Transform GetBoneTransform(HumanBodyBones bone) => bones.GetValueOrDefault(bone);
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int AllLayers = -1, IgnoreRaycastLayer = 1 << 2;

        /// The nearest enabled collider on the ray within maxDistance, on a layer in layerMask.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
                                   QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            var d = direction.normalized;
            foreach (var c in Object.Live.OfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0
                    || c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Vector3 half = Vector3.Scale(c.size, c.transform.lossyScale) * 0.5f, o = origin - c.transform.position;
                float near = 0f, far = maxDistance;
                for (int i = 0; i < 3; i++)
                {
                    if (d[i] == 0f) { if (Math.Abs(o[i]) > half[i]) far = -1f; continue; }
                    float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                // A ray that starts inside a box hits it at distance 0 here, whereas Unity's
                // Raycast does not detect a collider that contains the origin.
                if (near <= far && (hitInfo.collider == null || near < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = c, distance = near };
            }
            return hitInfo.collider != null;
        }
    }

    public struct LayerMask
    {
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class Time
    {
        internal static double now;
        /// <summary>
        /// Time starts at 0 and moves only through Engine.Step, not with real time as in Unity.
        /// </summary>
        public static float unscaledTime => (float)now;
    }

    public static class Engine
    {
        /// One frame: time moves on, Update and then LateUpdate run on the enabled behaviours, and
        /// a key pressed before the frame is no longer new.
        public static void Step(float seconds = 1f / 60f)
        {
            Time.now += seconds;
            var behaviours = Object.Live.OfType<MonoBehaviour>().ToArray();
            foreach (var name in new[] { "Update", "LateUpdate" })
                foreach (var b in behaviours)
                    if (b != null && b.enabled)
                        b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                            ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
            Keyboard.current.eKey.wasPressedThisFrame = false;
        }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI, Rad2Deg = 180f / MathF.PI;
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Acos(float f) => MathF.Acos(f);
        public static float Sin(float f) => MathF.Sin(f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 right => new(1, 0, 0);
        public static Vector3 forward => new(0, 0, 1);

        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        public void Normalize() => this = normalized;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            var n = axis.normalized;
            float half = angle / Mathf.Rad2Deg / 2f, s = MathF.Sin(half);
            return new(n.x * s, n.y * s, n.z * s, MathF.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new(q.x, q.y, q.z), t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
    }
}
