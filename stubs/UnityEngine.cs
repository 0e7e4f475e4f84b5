// Stand-in for the game engine's scripting API (UnityEngine and the engine namespaces the game
// names). Only the members that the game, AudioManager, the example and the tests call. Messages,
// frames, scenes and assets are run by Host (Host.cs); nothing is rendered.
using System;
using System.Collections.Generic;
using Num = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        public HideFlags hideFlags;

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) => a ? b && ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null) =>
            Host.Instantiate(original, position, rotation, parent);
        public static void Destroy(Object obj) => Host.Destroy(obj);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool scene = !Host.assetMode;
        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { go = this };
            if (scene) Host.all.Add(this);
        }

        /// <summary>Finds an active object of the loaded scene by name.</summary>
        public static GameObject Find(string name) => Host.all.Find(g => g.name == name && g.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            activeSelf = value;
            if (scene && Host.building == 0) Host.Log((value ? "+ " : "- ") + name);
            Host.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.go = this;
            components.Add(c);
            Host.Refresh(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)components.Find(c => c is T);

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        void Collect<T>(List<T> found)
        {
            if (!activeInHierarchy) return;
            foreach (var c in components) if (c is T t) found.Add(t);
            foreach (var child in transform.children) child.gameObject.Collect(found);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set { m_Enabled = value; Host.Refresh(this); } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;
        public void StartCoroutine(System.Collections.IEnumerator routine) => Host.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Host.StopCoroutines(this);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var (p, r) = (position, rotation);
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) (position, rotation) = (p, r);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? p : parent.TransformPoint(p);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parent != null) point = parent.InverseTransformPoint(point);
            var p = Quaternion.Inverse(localRotation) * (point - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

        /// <summary>Turns about the local axes by the given degrees (Space.Self is the only space).</summary>
        public void Rotate(Vector3 eulers, Space relativeTo) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal Num.Vector3 N => new Num.Vector3(x, y, z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        const float Deg = (float)(Math.PI / 180);
        public float x, y, z, w;
        Num.Quaternion N => new Num.Quaternion(x, y, z, w);
        static Quaternion From(Num.Quaternion q) => new Quaternion { x = q.X, y = q.Y, z = q.Z, w = q.W };

        internal static Quaternion identity => new Quaternion { w = 1 };
        // The engine turns about z, then x, then y: the order of yaw-pitch-roll.
        internal static Quaternion Euler(Vector3 e) => From(Num.Quaternion.CreateFromYawPitchRoll(e.y * Deg, e.x * Deg, e.z * Deg));
        internal static Quaternion AngleAxis(float degrees, Vector3 axis) => From(Num.Quaternion.CreateFromAxisAngle(Num.Vector3.Normalize(axis.N), degrees * Deg));
        internal static Quaternion Inverse(Quaternion q) => From(Num.Quaternion.Inverse(q.N));
        internal static Quaternion LookRotation(Vector3 forward) =>
            From(Num.Quaternion.CreateFromRotationMatrix(Num.Matrix4x4.CreateWorld(Num.Vector3.Zero, -forward.N, Num.Vector3.UnitY)));

        public Vector3 eulerAngles => new Vector3(
            Angle(Math.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
            Angle(Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y))),
            Angle(Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z))));
        static float Angle(double radians) => (float)((radians / Deg + 360) % 360);

        public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.N * b.N);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = Num.Vector3.Transform(v.N, q.N);
            return new Vector3(r.X, r.Y, r.Z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color yellow => new Color { r = 1, g = 0.92f, b = 0.016f, a = 1 };
        public static Color green => new Color { g = 1, a = 1 };
    }

    public static class Mathf
    {
        internal const float Rad2Deg = (float)(180 / Math.PI);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Random
    {
        /// <summary>
        /// NextDouble stays below 1, so value lies in [0, 1) here, whereas Unity's Random.value can
        /// also return 1. The float Range likewise never returns max.
        /// </summary>
        public static float value => (float)System.Random.Shared.NextDouble();
        public static float Range(float min, float max) => min + value * (max - min);
        public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime => Host.DeltaTime;
        public static int frameCount => Host.frameCount;
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Host.Keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Host.keysDown.Contains(key);
    }

    /// <summary>
    /// Only three keys exist, numbered 0 to 2, unlike Unity's KeyCode values, so a key stored as a
    /// number does not match the engine's.
    /// </summary>
    public enum KeyCode { UpArrow, DownArrow, Escape }
    public enum Space { Self }
    public enum ForceMode { Acceleration }
    public enum HideFlags { None, DontSave }

    public static class Application
    {
        public static string absoluteURL => Host.Url;
        public static void Quit()
        {
            Host.Quit = true;
            Host.Log("quit");
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Host.Assets.TryGetValue(path, out var asset) ? asset as T : null;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Editor drawing: nothing is drawn here.</summary>
    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }

    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    public class BoxCollider : Behaviour
    {
        public Vector3 size = Vector3.one;
    }

    public class Rigidbody : Component
    {
        public float maxAngularVelocity = 7;
        public Vector3 angularVelocity;
        internal Vector3 torque;

        /// <summary>Acceleration is the only mode: the torque changes the spin regardless of mass.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => this.torque = this.torque + transform.rotation * torque;
    }

    public class Renderer : Behaviour
    {
        public Material material;
    }

    public class LineRenderer : Renderer
    {
        internal Vector3[] positions;
        public void SetPositions(Vector3[] positions) => this.positions = positions;
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        /// <summary>
        /// The shader argument is ignored, so the material keeps no shader.
        /// </summary>
        public Material(Shader shader) { }
        /// <summary>
        /// Values are only stored for Show. An ID that PropertyToID did not return throws here,
        /// whereas Unity accepts any ID.
        /// </summary>
        public void SetFloat(int nameID, float value) => floats[Shader.properties[nameID]] = value;
    }

    public class Shader : Object
    {
        internal static readonly List<string> properties = new List<string>();

        /// <summary>Only shaders that the host put in the build are found.</summary>
        public static Shader Find(string name) => Host.Shaders.Contains(name) ? new Shader { name = name } : null;

        /// <summary>
        /// IDs are 0, 1, 2 in first-use order rather than Unity's engine-assigned numbers; equal
        /// names still give equal IDs.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!properties.Contains(name)) properties.Add(name);
            return properties.IndexOf(name);
        }
    }

    public class ParticleSystem : Component
    {
        internal float lifetime;
        public MainModule main => new MainModule { system = this };

        public struct MainModule
        {
            internal ParticleSystem system;
            public float startLifetime { get => system.lifetime; set => system.lifetime = value; }
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;

        /// <summary>
        /// Writes a trace line instead of playing. clip.name is read, so a null clip throws here,
        /// whereas Unity only reports an error.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => Host.Log($"sound {clip.name} (volume {volumeScale:0.00}, pitch {pitch:0.00})");
    }

    public class Animation : Behaviour
    {
        /// <summary>
        /// Returns nothing here, whereas Unity's Animation.Play returns whether it started. Only a
        /// trace line is written.
        /// </summary>
        public void Play() => Host.Log("animation " + name);
    }
}

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        /// <summary>Length of the timeline in seconds; nothing else of it plays here.</summary>
        public double duration;
        /// <summary>
        /// Writes a trace line only; the director's time does not advance, so it never reaches its
        /// duration.
        /// </summary>
        public void Play() => Host.Log("timeline " + name);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scene is swapped at the start of the next frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Host.pendingScene = sceneBuildIndex;
    }
}

namespace UnityEngine.PostProcessing
{
    // Stand-in for the post-processing package's GraphicsUtils, beside the vendored MaterialFactory.
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj) => Object.Destroy(obj);
    }
}
