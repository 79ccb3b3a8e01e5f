// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): the members that the plug-in, the
// host example and the tests call. One scene per process; System.Numerics does the maths; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
    }
}

namespace UnityEngine
{
    public class Object
    {
        // Every live object in creation order: what the Find methods search.
        internal static readonly List<Object> Live = new();
        private static int s_nextId;
        private readonly int _id = ++s_nextId;
        private bool _destroyed;
        public Object() => Live.Add(this);
        public string name { get; set; }
        public int GetInstanceID() => _id;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => a is null || a._destroyed ? b is null || b._destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => _id;

        /// <summary>
        /// Destroys the object at once, whereas Unity delays destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                obj.OnDestroying();
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Component =>
            Live.OfType<T>().Where(component => component.gameObject.activeInHierarchy).ToArray();

        private protected virtual void OnDestroying()
        {
            _destroyed = true;
            Live.Remove(this);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Here this only flips the flag. Unity also calls OnEnable or OnDisable, and Awake on
        /// first activation.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Only Awake is called here, and only if the object is active. Unity also calls OnEnable
        /// at once and Start before the next Update.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (!Components.Any(required.type.IsInstanceOfType))
                {
                    AddComponent(required.type);
                }
            }

            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            Components.Add(component);
            if (activeInHierarchy)
            {
                component.Call("Awake");
            }

            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() where T : Component => transform.GetComponent<T>();

        // The engine's way to call a message such as Update on each of the object's components.
        public void SendMessage(string methodName)
        {
            foreach (Component component in Components.ToArray())
            {
                component.Call(methodName);
            }
        }

        private protected override void OnDestroying()
        {
            transform.SetParent(null, false);
            foreach (Transform child in transform.Children.ToArray())
            {
                Destroy(child.gameObject);
            }

            foreach (Component component in Components.ToArray())
            {
                Destroy(component);
            }

            base.OnDestroying();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : Component => gameObject.Components.OfType<T>().ToArray();

        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive) where T : Component =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
            (includeInactive || gameObject.activeInHierarchy ? GetComponents<T>() : Array.Empty<T>())
                .Concat(transform.Children.SelectMany(child => child.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();

        internal void Call(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);

        private protected override void OnDestroying()
        {
            Call("OnDestroy");
            gameObject.Components.Remove(this);
            base.OnDestroying();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) => this.type = type;
        public Type type { get; }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : new Quaternion(parent.rotation.Value * localRotation.Value);
            set => localRotation = parent == null ? value : new Quaternion(N.Quaternion.Inverse(parent.rotation.Value) * value.Value);
        }

        // Yaw (y) about the up axis, pitch (x), roll (z), in degrees 0..360, as the engine reads them.
        public Vector3 eulerAngles
        {
            get
            {
                N.Quaternion q = rotation.Value;
                float x = MathF.Asin(Math.Clamp(2f * (q.W * q.X - q.Y * q.Z), -1f, 1f));
                float y = MathF.Atan2(2f * (q.W * q.Y + q.X * q.Z), 1f - 2f * (q.X * q.X + q.Y * q.Y));
                float z = MathF.Atan2(2f * (q.W * q.Z + q.X * q.Y), 1f - 2f * (q.X * q.X + q.Z * q.Z));
                return new Vector3(Degrees(x), Degrees(y), Degrees(z));
            }
        }

        // Local values are kept, as with worldPositionStays false, the only form that is called.
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 point) => new(N.Vector3.Transform(point.Value, LocalToWorld));

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            N.Matrix4x4.Invert(LocalToWorld, out N.Matrix4x4 worldToLocal);
            return new Vector3(N.Vector3.Transform(point.Value, worldToLocal));
        }

        // Row vectors: scale, then rotate, then move, then the parent's own transform.
        private N.Matrix4x4 LocalToWorld =>
            N.Matrix4x4.CreateScale(localScale.Value) * N.Matrix4x4.CreateFromQuaternion(localRotation.Value) *
            N.Matrix4x4.CreateTranslation(localPosition.Value) * (parent == null ? N.Matrix4x4.Identity : parent.LocalToWorld);

        private static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;
    }

    /// <summary>
    /// In Unity, RectTransform is a Component derived from Transform. Here it is a plain class that
    /// holds only a size.
    /// </summary>
    public sealed class RectTransform
    {
        public Vector2 sizeDelta { get; set; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        internal Vector3(N.Vector3 value) => (x, y, z) = (value.X, value.Y, value.Z);
        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        internal N.Vector3 Value => new(x, y, z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.Value + b.Value);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.Value - b.Value);
        public static Vector3 operator *(Vector3 a, float d) => new(a.Value * d);
    }

    public struct Quaternion
    {
        internal Quaternion(N.Quaternion value) => Value = value;
        internal N.Quaternion Value { get; }
        public static Quaternion identity => new(N.Quaternion.Identity);

        // The engine turns about z, then x, then y: the order of roll, pitch and yaw here.
        public static Quaternion Euler(float x, float y, float z) =>
            new(N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180f, x * MathF.PI / 180f, z * MathF.PI / 180f));
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) => (this.center, this.size) = (center, size);
        public Vector3 center { get; private set; }
        public Vector3 size { get; private set; }
        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;

        public void Encapsulate(Bounds bounds)
        {
            N.Vector3 low = N.Vector3.Min(min.Value, bounds.min.Value);
            N.Vector3 high = N.Vector3.Max(max.Value, bounds.max.Value);
            center = new Vector3((low + high) * 0.5f);
            size = new Vector3(high - low);
        }

        public bool Contains(Vector3 point) =>
            N.Vector3.Clamp(point.Value, min.Value, max.Value) == point.Value;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
        public static Color white => new(1f, 1f, 1f, 1f);
        public static Color black => new(0f, 0f, 0f, 1f);
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);

        // Equal within a millionth of the larger value, or a few float steps near zero.
        public static bool Approximately(float a, float b) =>
            MathF.Abs(b - a) < MathF.Max(1e-6f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8f);
    }

    public static class Time
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        /// <summary>
        /// Reads a running clock, so it advances within a single frame. Unity's value is fixed for
        /// the whole frame.
        /// </summary>
        public static float unscaledTime => (float)s_clock.Elapsed.TotalSeconds;
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, which the tests capture, where Unity writes to its own log.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public class Collider : Component
    {
        // The engine's world box of the collider, which the level sets for any shape but a box or a mesh.
        public Bounds bounds { get; set; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, object> _properties;
        public Material(Material source) => _properties = new Dictionary<string, object>(source._properties);
        public bool HasProperty(string name) => _properties.ContainsKey(name);
        public void SetColor(string name, Color value) => _properties[name] = value;
        public void SetFloat(string name, float value) => _properties[name] = value;
    }

    public class Renderer : Component
    {
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;
    }

    public sealed class SpriteRenderer : Renderer
    {
    }
}
