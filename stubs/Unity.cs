// Stand-in for the Unity engine and its UI (UnityEngine, UnityEngine.UI), which cannot run here.
// It holds only what the radar, its example and its tests call: objects that compare equal to
// null once destroyed, a flat UI layout with no rotation or scale, and the host's clock and mouse.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;

        public string name { get; set; }

        /// <summary>Destroys at once, where the engine waits for the end of the frame.</summary>
        public static void Destroy(Object o)
        {
            if ((object)o == null || o._destroyed) return;
            o._destroyed = true;
            if (o is GameObject) ((GameObject)o).Dispose();
            if (o is Component) ((Component)o).gameObject.Remove((Component)o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a._destroyed, bn = (object)b == null || b._destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object && this == (Object)o; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type t in components)
                if (t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only the flag changes here: unlike Unity, no OnEnable or OnDisable message is sent.
        /// </summary>
        public void SetActive(bool on) { _active = on; }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Runs the component's Awake, then its Start, as the engine does for an active object.</summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            c.Call("Awake");
            // Unity calls Start later, just before the component's first Update, and sends neither
            // Awake nor Start while the object is inactive; this stub runs both at once, inside
            // AddComponent, whatever activeSelf says.
            c.Call("Start");
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
                if (c is T) return (T)(object)c;
            return default(T);
        }

        /// <summary>Calls the named method on every component that has one, as the host's frame does with Update.</summary>
        public void SendMessage(string method)
        {
            // A method name that no component has is skipped without a word, while Unity's
            // SendMessage by default logs an error when nothing receives it.
            foreach (Component c in _components.ToArray()) c.Call(method);
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            _components.Add(c);
        }

        internal void Remove(Component c)
        {
            _components.Remove(c);
            c.Call("OnDestroy");
        }

        /// <summary>Destroying a GameObject destroys its children and components, and unhooks it from its parent.</summary>
        internal void Dispose()
        {
            foreach (Transform child in transform.Children.ToArray()) Destroy(child.gameObject);
            foreach (Component c in _components.ToArray()) Destroy(c);
            if ((object)transform.parent != null) transform.parent.Children.Remove(transform);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too, while Unity's GetComponentInParent without
            // includeInactive passes them over.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>Invokes an engine message such as Awake or Update, private ones included.</summary>
        internal void Call(string method)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public
                                                   | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;

        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public virtual Vector3 position { get; set; }
        /// <summary>Flat: a rotation is its own, never its parent's, and nothing is scaled.</summary>
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } }
        public Vector3 lossyScale { get { return new Vector3(1f, 1f, 1f); } }

        /// <summary>The rotated +Z axis.</summary>
        public Vector3 forward
        {
            get
            {
                Quaternion q = localRotation;
                return new Vector3(2f * (q.x * q.z + q.w * q.y), 2f * (q.y * q.z - q.w * q.x), 1f - 2f * (q.x * q.x + q.y * q.y));
            }
        }

        public int childCount { get { return Children.Count; } }
        public Transform GetChild(int i) { return Children[i]; }

        /// <summary>
        /// worldPositionStays is ignored and nothing moves, where Unity, given true, changes the
        /// local values so the world place stays the same.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if ((object)_parent != null) _parent.Children.Remove(this);
            _parent = p;
            if ((object)p != null) p.Children.Add(this);
        }

        /// <summary>
        /// Both need a parent here and fail on a root transform, which Unity instead orders among
        /// the scene's root objects.
        /// </summary>
        public void SetAsFirstSibling() { _parent.Children.Remove(this); _parent.Children.Insert(0, this); }
        public void SetAsLastSibling() { _parent.Children.Remove(this); _parent.Children.Add(this); }
    }

    /// <summary>Laid out from its parent's rect by anchors, pivot, anchoredPosition and sizeDelta.
    /// A root one is sized by sizeDelta and placed by anchoredPosition, in screen pixels.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Rect rect
        {
            get
            {
                RectTransform p = parent as RectTransform;
                Rect pr = p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
                float w = (anchorMax.x - anchorMin.x) * pr.width + sizeDelta.x;
                float h = (anchorMax.y - anchorMin.y) * pr.height + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        /// <summary>The pivot's place on the screen.</summary>
        public override Vector3 position
        {
            get
            {
                RectTransform p = parent as RectTransform;
                if (p == null) return new Vector3(anchoredPosition.x, anchoredPosition.y, 0f);
                Rect pr = p.rect;
                Vector3 at = p.position;
                float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
                float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector3(at.x + pr.x + ax * pr.width + anchoredPosition.x,
                                   at.y + pr.y + ay * pr.height + anchoredPosition.y, 0f);
            }
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class Camera : Behaviour { }

    public static class RectTransformUtility
    {
        /// <summary>A flat overlay: the camera is not used.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rt, Vector2 screen, Camera cam, out Vector2 local)
        {
            Vector3 at = rt.position;
            local = new Vector2(screen.x - at.x, screen.y - at.y);
            // Always true, where Unity gives false when the screen point cannot be projected onto
            // the rectangle's plane.
            return true;
        }
    }

    /// <summary>The host moves the clock on and sets the mouse.</summary>
    public static class Time { public static float time { get; set; } }
    public static class Input { public static Vector3 mousePosition { get; set; } }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Mathf
    {
        public const float Rad2Deg = 57.29578f;
        public const float Deg2Rad = 0.017453292f;

        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }

        /// <summary>The shortest turn from one angle to another, in (-180, 180].</summary>
        public static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d < 0f) d += 360f;
            return d > 180f ? d - 360f : d;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public float sqrMagnitude { get { return x * x + y * y; } }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
        public override string ToString() { return "(" + x.ToString("0.0") + ", " + y.ToString("0.0") + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        /// <summary>Turns about z, then x, then y, in degrees.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            double h = Mathf.Deg2Rad * 0.5;
            float cx = (float)Math.Cos(x * h), sx = (float)Math.Sin(x * h);
            float cy = (float)Math.Cos(y * h), sy = (float)Math.Sin(y * h);
            float cz = (float)Math.Cos(z * h), sz = (float)Math.Sin(z * h);
            return new Quaternion(cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz,
                                  cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz);
        }

        /// <summary>The angles Euler takes, each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get
            {
                float sx = 2f * (w * x - y * z);
                float ex = (float)Math.Asin(Math.Max(-1f, Math.Min(1f, sx)));
                float ey = (float)Math.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y));
                float ez = (float)Math.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z));
                return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
            }
        }

        private static float Wrap(float rad)
        {
            float d = rad * Mathf.Rad2Deg % 360f;
            return d < 0f ? d + 360f : d;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f); } }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c)
        {
            return Byte(c.r) + Byte(c.g) + Byte(c.b);
        }

        private static string Byte(float f)
        {
            return ((int)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f)).ToString("X2");
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public Vector2 min { get { return new Vector2(x, y); } }
    }

    /// <summary>Art is not rendered here: a texture and a sprite only carry a name.</summary>
    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The texture, rect and pivot are dropped, so the sprite holds none of them, unlike
            // Unity's.
            return new Sprite();
        }
    }

    public sealed class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            // No OS font is loaded and the size is ignored; only the name is kept.
            return new Font { name = fontname };
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
    }

    public sealed class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public sealed class RawImage : Graphic
    {
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public sealed class Text : Graphic
    {
        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public bool supportRichText { get; set; }
    }
}
