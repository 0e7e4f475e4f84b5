// Stand-in for the engine's player loop: it builds registered scenes, sends the scripts' messages,
// runs frames at a fixed 1/60 s with coroutines, tweens and rigidbody spin, casts the mouse ray along
// +z over box colliders, and records a trace of what a player would see and hear.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// Frames are always 1/60 s apart here, whereas Unity's frame time varies; Time.deltaTime
        /// returns this constant.
        /// </summary>
        public const float DeltaTime = 1f / 60;
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The page address that Application.absoluteURL reports.</summary>
        public static string Url = "";
        public static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        /// <summary>What Resources.Load finds, by name.</summary>
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        public static readonly HashSet<string> Shaders = new HashSet<string>();
        public static readonly List<string> Trace = new List<string>();
        public static readonly HashSet<KeyCode> Keys = new HashSet<KeyCode>();
        /// <summary>The point the mouse ray passes through, if the mouse is over the view.</summary>
        public static Vector3? Mouse;
        /// <summary>Set to press the button in the next frame.</summary>
        public static bool Press;
        public static bool Quit;

        internal static int frameCount, building, pendingScene = -1;
        internal static bool assetMode;
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static HashSet<KeyCode> lastKeys = new HashSet<KeyCode>();
        static GameObject hovered;
        static double time;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public double wakeAt;
            public bool done;
        }

        /// <summary>Objects made during build are assets: outside every scene, they get no messages.</summary>
        public static void BuildAssets(Action build)
        {
            assetMode = true;
            try { build(); } finally { assetMode = false; }
        }

        /// <summary>Sets a serialized field by name, as the engine's loader does.</summary>
        public static T Set<T>(this T target, string field, object value) where T : Object
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var f = type.GetField(field, Members | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static void Reset()
        {
            foreach (var o in all.ToArray().Concat(Assets.Values)) Destroy(o);
            Scenes.Clear(); Assets.Clear(); Shaders.Clear(); Trace.Clear(); Keys.Clear(); lastKeys.Clear(); routines.Clear();
            Go.Clear();
            (Url, Mouse, Press, Quit, hovered, frameCount, time, pendingScene) = ("", null, false, false, null, 0, 0, -1);
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / DeltaTime); i > 0 && !Quit; i--) Frame();
        }

        public static void Frame()
        {
            if (pendingScene >= 0) Load();
            frameCount++;
            time += DeltaTime;
            keysDown = new HashSet<KeyCode>(Keys.Except(lastKeys));
            lastKeys = new HashSet<KeyCode>(Keys);

            foreach (var m in Behaviours().Where(m => m.live && !m.started))
            {
                m.started = true;
                if (Send(m, "Start") is IEnumerator routine) StartCoroutine(m, routine);
            }
            MouseStep();
            foreach (var m in Behaviours().Where(m => m.live && m.started)) Send(m, "Update");
            foreach (var r in routines.ToArray().Where(r => !r.done && frameCount >= r.frame && time >= r.wakeAt - 1e-6)) Step(r);
            routines.RemoveAll(r => r.done);
            Go.Update(DeltaTime);
            Spin();
        }

        static IEnumerable<MonoBehaviour> Behaviours() => all.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());

        static void Load()
        {
            int index = pendingScene;
            pendingScene = -1;
            foreach (var o in all.ToArray()) Destroy(o);
            hovered = null;
            building++;
            try { Scenes[index](); } finally { building--; }
            Log("scene " + index + " loaded");
            foreach (var go in all.Where(g => g.transform.parent == null).ToArray()) Refresh(go);
        }

        internal static void Log(string line) => Trace.Add(line);

        /// <summary>
        /// Brings the messages of a scene object up to date with its state: Awake once it is first
        /// active, then OnEnable or OnDisable as it becomes active and enabled or stops being so.
        /// </summary>
        internal static void Refresh(GameObject go)
        {
            if (!go.scene || building > 0) return;
            foreach (var c in go.components.ToArray()) Refresh(c);
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Refresh(Component c)
        {
            if (!(c is MonoBehaviour m) || !c.gameObject.scene || building > 0 || c.destroyed) return;
            if (m.gameObject.activeInHierarchy && !m.awoken)
            {
                m.awoken = true;
                Send(m, "Awake");
            }
            bool active = m.gameObject.activeInHierarchy, live = active && m.enabled;
            if (!active) StopCoroutines(m);
            if (live != m.live)
            {
                m.live = live;
                Send(m, live ? "OnEnable" : "OnDisable");
            }
        }

        static object Send(MonoBehaviour m, string message)
        {
            var key = (m.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
            {
                methods[key] = method = m.GetType().GetMethod(message, Members, null, Type.EmptyTypes, null);
            }
            return method?.Invoke(m, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            // An owner whose object is inactive starts nothing and fails silently, whereas Unity
            // logs an error.
            if (!owner.gameObject.scene || !owner.gameObject.activeInHierarchy) return;
            var r = new Routine { owner = owner, body = body };
            routines.Add(r);
            Step(r);
        }

        static void Step(Routine r)
        {
            if (!r.body.MoveNext())
            {
                r.done = true;
                return;
            }
            r.frame = frameCount + 1;
            r.wakeAt = r.body.Current is WaitForSeconds wait ? time + wait.seconds : 0;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var r in routines) if (ReferenceEquals(r.owner, owner)) r.done = true;
        }

        /// <summary>
        /// Destruction is immediate here, whereas Unity defers it to the end of the frame. No
        /// OnDisable or OnDestroy is sent.
        /// </summary>
        internal static void Destroy(Object o)
        {
            o.destroyed = true;
            if (!(o is GameObject go)) return;
            foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
            go.transform.SetParent(null, false);
            go.transform.destroyed = true;
            foreach (var c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour m) StopCoroutines(m);
            }
            all.Remove(go);
        }

        /// <summary>
        /// Copies the original's whole hierarchy; references to objects inside it point at their
        /// copies. The copy gets its messages at once.
        /// </summary>
        internal static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            building++;
            GameObject copy;
            try
            {
                copy = Copy(original, copies);
                foreach (var pair in copies.Where(p => p.Key is Component && !(p.Key is Transform)))
                {
                    CopyFields((Component)pair.Key, (Component)pair.Value, copies);
                }
                copy.name = original.name + "(Clone)";
                copy.transform.SetParent(parent, false);
                (copy.transform.position, copy.transform.rotation) = (position, rotation);
            }
            finally { building--; }
            if (parent == null && copy.scene && building == 0) Log("+ " + copy.name);
            Refresh(copy);
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            var go = new GameObject(original.name) { activeSelf = original.activeSelf };
            var (from, to) = (original.transform, go.transform);
            (to.localPosition, to.localRotation, to.localScale) = (from.localPosition, from.localRotation, from.localScale);
            copies[original] = go;
            copies[from] = to;
            foreach (var c in original.components) copies[c] = go.AddComponent(c.GetType());
            foreach (var child in from.children) Copy(child.gameObject, copies).transform.SetParent(to, false);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> copies)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var f in type.GetFields(Members | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    var value = f.GetValue(from);
                    if (value is Object o && copies.TryGetValue(o, out var copy)) value = copy;
                    f.SetValue(to, value);
                }
            }
        }

        /// <summary>
        /// The hit is the active, enabled box that holds the mouse point across x and y and lies
        /// nearest the camera (lowest z).
        /// </summary>
        static void MouseStep()
        {
            GameObject hit = null;
            float nearest = float.MaxValue;
            if (Mouse is Vector3 p)
            {
                foreach (var go in all)
                {
                    var box = go.GetComponent<BoxCollider>();
                    if (!box || !box.enabled || !go.activeInHierarchy) continue;
                    var (c, size) = (go.transform.position, Vector3.Scale(box.size, go.transform.lossyScale));
                    // Only x and y are compared, against the box centred on the transform with its
                    // size scaled. Rotation and the box's depth are ignored, unlike a physics
                    // raycast in Unity.
                    if (Math.Abs(p.x - c.x) * 2 <= Math.Abs(size.x) && Math.Abs(p.y - c.y) * 2 <= Math.Abs(size.y) && c.z < nearest)
                    {
                        (hit, nearest) = (go, c.z);
                    }
                }
            }
            if (hit != hovered)
            {
                if (hovered) SendAll(hovered, "OnMouseExit");
                hovered = hit;
                if (hit) SendAll(hit, "OnMouseEnter");
            }
            if (Press && hit) SendAll(hit, "OnMouseDown");
            Press = false;
        }

        static void SendAll(GameObject go, string message)
        {
            foreach (var m in go.components.OfType<MonoBehaviour>().Where(m => m.live).ToArray()) Send(m, message);
        }

        /// <summary>The frame's torques change each rigidbody's spin, capped, which turns its transform.</summary>
        static void Spin()
        {
            foreach (var go in all.Where(g => g.activeInHierarchy).ToArray())
            {
                var body = go.GetComponent<Rigidbody>();
                if (!body) continue;
                // Only torque-driven spin is simulated. There is no angular drag, gravity, linear
                // motion or collision, all of which Unity's Rigidbody has.
                var spin = body.angularVelocity + body.torque * DeltaTime;
                body.torque = Vector3.zero;
                if (spin.magnitude > body.maxAngularVelocity) spin = spin * (body.maxAngularVelocity / spin.magnitude);
                body.angularVelocity = spin;
                if (spin.magnitude > 0)
                {
                    go.transform.rotation = Quaternion.AngleAxis(spin.magnitude * DeltaTime * Mathf.Rad2Deg, spin) * go.transform.rotation;
                }
            }
        }

        /// <summary>
        /// The active objects under root (every root when null), one a line, indented: name, local
        /// position and scale, then text, material and spin where present.
        /// </summary>
        public static List<string> Show(GameObject root = null)
        {
            var lines = new List<string>();
            foreach (var go in root ? new[] { root } : all.Where(g => g.transform.parent == null)) Describe(go, 0, lines);
            return lines;
        }

        static void Describe(GameObject go, int depth, List<string> lines)
        {
            if (!go.activeInHierarchy) return;
            var line = new string(' ', depth * 2) + go.name + " " + go.transform.localPosition + " scale " + go.transform.localScale;
            var text = go.GetComponent<TMPro.TextMeshPro>();
            if (text) line += " text \"" + text.text?.Replace("\n", "\\n") + "\"";
            var renderer = go.GetComponent<Renderer>();
            if (renderer && renderer.material)
            {
                line += " material \"" + renderer.material.name + "\"" + string.Concat(renderer.material.floats.Select(f => $" {f.Key}={f.Value:0.00}"));
            }
            var body = go.GetComponent<Rigidbody>();
            if (body) line += " spin " + body.angularVelocity;
            lines.Add(line);
            foreach (var child in go.transform.children) Describe(child.gameObject, depth + 1, lines);
        }
    }
}
