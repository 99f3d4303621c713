// Stand-in for UnityEngine's object model: Object (a destroyed object compares equal to null),
// GameObject with its components, the Transform hierarchy with real local/world maths,
// RectTransform (anchors, offsets and screen rect, no layout engine), MonoBehaviour messages
// (Awake on AddComponent, OnDestroy on Destroy, Update/OnGUI from EngineHost.Frame), Time, Input
// and Screen set by the host, and renderers that keep MaterialPropertyBlocks per material index.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        private string m_name = "";
        public virtual string name { get => m_name; set => m_name = value ?? ""; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.m_destroyed, bn = b is null || b.m_destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destruction happens at once here. Unity defers Destroy to the end of the current frame,
        /// so in Unity the object still compares unequal to null for the rest of that frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o == null) return;
            // Destroying a Transform here removes its whole GameObject; Unity refuses to destroy a
            // Transform component and logs an error instead.
            if (o is GameObject go) go.DestroyTree();
            else if (o is Transform t) t.gameObject.DestroyTree();
            else if (o is Component c) { c.gameObject.m_components.Remove(c); c.Kill(); }
            else o.m_destroyed = true;
        }

        /// <summary>
        /// Empty here; Unity moves the object to a scene that is kept across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        // A deep copy of a GameObject tree: every component is copied field by field.
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            // Unlike in Unity, the copy keeps the original's name without a "(Clone)" suffix and
            // no Awake runs on the copied behaviours. Every field is copied, not only serialized
            // ones, and references to objects inside the copied tree still point at the originals
            // instead of being remapped to the copies.
            GameObject copy = original.CloneTree();
            if (parent != null) copy.transform.SetParent(parent, false);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => m_active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            // Awake runs even when the GameObject is inactive, and no OnEnable or Start follows.
            // Unity waits for activation before sending Awake.
            if (c is MonoBehaviour mb) { MonoBehaviour.s_live.Add(mb); mb.SendMessageLocal("Awake"); }
            return c;
        }

        private void Attach(Component c) { c.gameObject = this; m_components.Add(c); }

        public T GetComponent<T>() where T : class
        {
            foreach (var c in m_components) if (c is T t) return t;
            return null;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }
        private static void Collect<T>(GameObject go, List<T> list, bool inactive) where T : class
        {
            if (!inactive && !go.activeSelf) return;
            foreach (var c in go.m_components) if (c is T t) list.Add(t);
            foreach (var ch in go.transform.m_children) Collect(ch.gameObject, list, inactive);
        }
        /// <summary>
        /// Inactive parents are searched too; Unity's overload without includeInactive returns only
        /// components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        internal void DestroyTree()
        {
            if (m_destroyed) return;
            foreach (var ch in transform.m_children.ToArray()) ch.gameObject.DestroyTree();
            transform.SetParent(null, false);
            foreach (var c in m_components.ToArray()) c.Kill();
            m_destroyed = true;
        }

        internal GameObject CloneTree()
        {
            var copy = new GameObject(name);
            copy.m_active = m_active;
            Transform src = transform, dst;
            if (src is RectTransform)
            {
                copy.m_components.Clear();
                dst = (Transform)src.ShallowCopy();
                dst.m_children = new List<Transform>();
                dst.m_parent = null;
                copy.transform = dst;
                copy.Attach(dst);
            }
            else
            {
                dst = copy.transform;
                dst.localPosition = src.localPosition; dst.localRotation = src.localRotation; dst.localScale = src.localScale;
            }
            foreach (var c in m_components)
            {
                if (c is Transform) continue;
                Component cc = c.ShallowCopy();
                if (cc is Renderer r) r.CopyBlocks();
                copy.Attach(cc);
                if (cc is MonoBehaviour mb) MonoBehaviour.s_live.Add(mb);
            }
            foreach (var ch in src.m_children) ch.gameObject.CloneTree().transform.SetParent(dst, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() where T : class => gameObject.GetComponentInParent<T>();
        internal Component ShallowCopy() { var c = (Component)MemberwiseClone(); c.m_destroyed = false; return c; }
        internal virtual void Kill() { m_destroyed = true; }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_live = new List<MonoBehaviour>();

        internal void SendMessageLocal(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }

        /// <summary>
        /// OnDestroy is sent even to behaviours whose object was never active; Unity sends it only
        /// to objects that were active before.
        /// </summary>
        internal override void Kill()
        {
            if (m_destroyed) return;
            s_live.Remove(this);
            base.Kill();
            SendMessageLocal("OnDestroy");
        }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value); }
        public int childCount => m_children.Count;
        public Transform GetChild(int i) => m_children[i];

        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>
        /// When worldPositionStays is true, only world position and rotation are kept; Unity also
        /// adjusts localScale to keep the world scale.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position; Quaternion wr = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            if (worldPositionStays) { position = wp; rotation = wr; }
        }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        /// <summary>
        /// Matches direct children by exact name only; Unity's Find also accepts slash-separated
        /// paths to deeper descendants.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (var c in m_children) if (c.name == n) return c;
            return null;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 anchoredPosition;

        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDelta * pivot;
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += d * (Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDelta * (Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += d * pivot; }
        }

        // Screen rectangle from the anchors inside the parent's rectangle (the screen at the root).
        internal Rect ScreenRect()
        {
            Rect pr = parent is RectTransform prt ? prt.ScreenRect() : new Rect(0f, 0f, Screen.width, Screen.height);
            var pmin = new Vector2(pr.x, pr.y);
            var psize = new Vector2(pr.width, pr.height);
            Vector2 min = pmin + psize * anchorMin + offsetMin;
            Vector2 max = pmin + psize * anchorMax + offsetMax;
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }
        public Rect rect { get { Rect r = ScreenRect(); return new Rect(-r.width * pivot.x, -r.height * pivot.y, r.width, r.height); } }

        /// <summary>
        /// The corners come from the anchored screen rectangle alone and leave out the transform's
        /// rotation and scale, which Unity's world corners include.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = ScreenRect();
            corners[0] = new Vector3(r.x, r.y, 0f);
            corners[1] = new Vector3(r.x, r.y + r.height, 0f);
            corners[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            corners[3] = new Vector3(r.x + r.width, r.y, 0f);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// An inactive object gives false here; Unity's test is only geometric and does not check
        /// active state.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect != null && rect.gameObject.activeInHierarchy && rect.ScreenRect().Contains(screenPoint);
    }

    public class Camera : Behaviour { }

    // The host's frame loop: what Unity's player loop does for the messages this plug-in uses.
    public static class EngineHost
    {
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            foreach (var mb in MonoBehaviour.s_live.ToArray())
                if (mb == null) continue;
                else if (mb.enabled && mb.gameObject.activeInHierarchy) mb.SendMessageLocal("Update");
            // Each behaviour gets one OnGUI per frame here, with Event.current left unchanged.
            // Unity can call OnGUI several times a frame, once per GUI event. Unity also sends
            // Start, LateUpdate and FixedUpdate, and this loop sends none of them.
            foreach (var mb in MonoBehaviour.s_live.ToArray())
                if (mb == null) continue;
                else if (mb.enabled && mb.gameObject.activeInHierarchy) mb.SendMessageLocal("OnGUI");
            Input.EndFrame();
        }

        // Application quit: every live behaviour's object is destroyed (OnDestroy runs).
        public static void Shutdown()
        {
            foreach (var mb in MonoBehaviour.s_live.ToArray())
                if (mb != null) Object.Destroy(mb.gameObject);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    // Key presses, mouse position and axes are set by the host; a press lasts one frame.
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>(), s_held = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode k) => s_down.Contains(k);
        public static bool GetKey(KeyCode k) => s_held.Contains(k) || s_down.Contains(k);
        public static float GetAxis(string axis) => s_axes.TryGetValue(axis, out var v) ? v : 0f;

        public static void PressKey(KeyCode k) => s_down.Add(k);
        public static void HoldKey(KeyCode k, bool held) { if (held) s_held.Add(k); else s_held.Remove(k); }
        public static void SetAxis(string axis, float value) => s_axes[axis] = value;
        internal static void EndFrame() { s_down.Clear(); s_axes.Clear(); }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out var id)) s_ids[name] = id = s_ids.Count + 1;
                return id;
            }
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        public void SetColor(int id, Color c) => m_values[id] = c;
        public void SetFloat(int id, float f) => m_values[id] = f;
        public Color GetColor(int id) => m_values.TryGetValue(id, out var v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
        public float GetFloat(int id) => m_values.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public bool HasProperty(int id) => m_values.ContainsKey(id);
        public void Clear() => m_values.Clear();
        public bool isEmpty => m_values.Count == 0;
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        private Dictionary<int, Dictionary<int, object>> m_blocks = new Dictionary<int, Dictionary<int, object>>();
        public Material[] sharedMaterials = new Material[0];

        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            dest.Clear();
            if (m_blocks.TryGetValue(materialIndex, out var src))
                foreach (var kv in src) dest.m_values[kv.Key] = kv.Value;
        }
        public void SetPropertyBlock(MaterialPropertyBlock block, int materialIndex) =>
            m_blocks[materialIndex] = new Dictionary<int, object>(block.m_values);
        // A copy made by Instantiate keeps its own blocks, not the original's store.
        internal void CopyBlocks()
        {
            var own = new Dictionary<int, Dictionary<int, object>>();
            foreach (var kv in m_blocks) own[kv.Key] = new Dictionary<int, object>(kv.Value);
            m_blocks = own;
        }

        internal Renderer() { }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds;
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(string name) => new Sprite { name = name };
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasRenderer : Component { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}
