// Plain stand-in of the Unity engine (not the engine): touch input driven by the host, the camera,
// 2D raycasts against box colliders, renderers and materials. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static readonly List<Touch> touches = new List<Touch>();
        static Vector3 lastPosition;

        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static Vector3 mousePosition => touches.Count > 0 ? (Vector3)touches[0].position : lastPosition;

        /// <summary>For the host: a finger goes down (Began on the next frame).</summary>
        public static void Press(Vector2 position, int fingerId = 0)
        {
            touches.RemoveAll(t => t.fingerId == fingerId);
            touches.Add(new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began });
        }

        /// <summary>For the host: a held finger moves.</summary>
        public static void Move(Vector2 position, int fingerId = 0) =>
            Change(fingerId, t => { t.position = position; if (t.phase != TouchPhase.Began) t.phase = TouchPhase.Moved; return t; });

        /// <summary>For the host: a held finger is lifted (Ended on the next frame, then gone).</summary>
        public static void Release(int fingerId = 0) => Change(fingerId, t => { t.phase = TouchPhase.Ended; return t; });

        static void Change(int fingerId, System.Func<Touch, Touch> change)
        {
            int i = touches.FindIndex(t => t.fingerId == fingerId);
            if (i >= 0) touches[i] = change(touches[i]);
        }

        internal static void AdvancePhases()
        {
            if (touches.Count > 0) lastPosition = touches[0].position;
            touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touches.Count; i++)
                touches[i] = new Touch { fingerId = touches[i].fingerId, position = touches[i].position, phase = TouchPhase.Stationary };
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>The active camera tagged MainCamera.</summary>
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        /// <summary>The host's screen is in world units.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source) { foreach (var c in source.colors) colors[c.Key] = c.Value; name = source.name; }
        public void SetColor(string propertyName, Color color) => colors[propertyName] = color;
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out Color c) ? c : default;
    }

    public class Renderer : Behaviour
    {
        Material shared = new Material();
        Material own;
        /// <summary>This renderer's own copy of its material.</summary>
        public Material material => own ?? (own = new Material(shared));
        public Bounds bounds => Physics2D.Box(gameObject);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
        public int sortingOrder;
        public Sprite sprite;
    }

    public class Collider2D : Behaviour
    {
        public Bounds bounds => Physics2D.Box(gameObject);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider?.transform;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        /// <summary>A box stands on its bottom edge: x ± width/2, y to y + height.</summary>
        internal static Bounds Box(GameObject g)
        {
            Transform t = g.transform;
            SpriteRenderer sr = g.GetComponent<SpriteRenderer>();
            Vector2 size = sr != null ? new Vector2(sr.size.x * t.localScale.x, sr.size.y * t.localScale.y) : g.GetComponent<BoxCollider2D>()?.size ?? Vector2.one;
            Vector3 p = t.position;
            return new Bounds(new Vector3(p.x, p.y + size.y / 2, p.z), new Vector3(size.x, size.y, 0));
        }

        /// <summary>The collider under the point on an active object, the newest object first.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            foreach (GameObject g in Enumerable.Reverse(Engine.ActiveObjects().ToList()))
            {
                Collider2D c = g.GetComponent<Collider2D>();
                if (c == null || !c.enabled) continue;
                Bounds b = Box(g);
                if (origin.x >= b.min.x && origin.x <= b.max.x && origin.y >= b.min.y && origin.y <= b.max.y)
                    return new RaycastHit2D { collider = c };
            }
            return default;
        }
    }
}
