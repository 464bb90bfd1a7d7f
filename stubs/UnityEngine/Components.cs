// Stand-in for Unity's engine (UnityEngine): cameras, canvases, renderers, animators, 2D physics and attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Orthographic: orthographicSize is half the screen's height in world units.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float depth;

        public static Camera main
        {
            get { return Engine.SceneObjects().Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
        }

        float UnitsPerPixel { get { return 2 * orthographicSize / Screen.height; } }

        /// <summary>
        /// The camera's rotation is ignored here, unlike Unity, which maps the point through the
        /// camera's full view.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(Screen.width / 2f + (p.x - c.x) / UnitsPerPixel, Screen.height / 2f + (p.y - c.y) / UnitsPerPixel, p.z - c.z);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
        public float referencePixelsPerUnit = 100;
        public int sortingOrder;
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
            localPoint = rect.InverseTransformPoint(world);
            // This always answers true, whereas Unity answers false when the screen point cannot
            // be projected onto the rect's plane.
            return true;
        }

        // The screen rectangle that a UI rect covers, seen through its canvas' camera.
        public static Rect ScreenRect(RectTransform rect)
        {
            var canvas = rect.GetComponentsInParents<Canvas>().LastOrDefault();
            var cam = canvas != null ? canvas.worldCamera : null;
            var r = rect.rect;
            Vector3 a = rect.TransformPoint(new Vector3(r.x, r.y)), b = rect.TransformPoint(new Vector3(r.x + r.width, r.y + r.height));
            if (cam != null) { a = cam.WorldToScreenPoint(a); b = cam.WorldToScreenPoint(b); }
            return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
        }

        internal static IEnumerable<T> GetComponentsInParents<T>(this Component c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                foreach (var found in t.gameObject.components.OfType<T>()) yield return found;
        }
    }

    // Keeps the state it is told to play and the triggers that are set.
    public class Animator : Behaviour
    {
        public string state = "";
        public readonly HashSet<string> triggers = new HashSet<string>();
        public void Play(string stateName) { state = stateName; }
        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        public readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        public void SetTextureOffset(string property, Vector2 offset) { offsets[property] = offset; }
        public void SetTextureScale(string property, Vector2 scale) { scales[property] = scale; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
    }

    public class Rigidbody : Component
    {
        bool theSleeping;
        public void Sleep() { theSleeping = true; }
        public void WakeUp() { theSleeping = false; }
        public bool IsSleeping() { return theSleeping; }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public Vector2 size = Vector2.one;

        internal bool Contains(Vector2 point)
        {
            // The box ignores the transform's rotation, whereas Unity's box collider turns with
            // it.
            var s = transform.lossyScale;
            var c = transform.position + new Vector3(offset.x * s.x, offset.y * s.y);
            return Math.Abs(point.x - c.x) <= Math.Abs(size.x * s.x) / 2 && Math.Abs(point.y - c.y) <= Math.Abs(size.y * s.y) / 2;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    // Point queries: the first enabled collider whose box holds the point.
    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            // Direction and distance are ignored, and colliders are taken in scene order rather
            // than by nearest hit along a ray as in Unity.
            var hit = Engine.SceneObjects().SelectMany(g => g.components).OfType<Collider2D>()
                .FirstOrDefault(c => c.enabled && c.Contains(origin));
            return new RaycastHit2D { collider = hit };
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// These have empty bodies, so nothing is drawn, whereas Unity draws these shapes in the
        /// Scene view.
        /// </summary>
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    // The device's vibrator plugin, reached through the Android bridge.
    public class AndroidJavaObject : IDisposable
    {
        public static bool deviceCanVibrate = true;

        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args)
        {
            if (methodName == "vibrate") Engine.Print("[vibrate] style " + args[0]);
        }
        /// <summary>
        /// Every method except isSupported gives the type's default value here, whereas Unity calls
        /// the Java method and returns its result.
        /// </summary>
        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return methodName == "isSupported" ? (ReturnType)(object)deviceCanVibrate : default(ReturnType);
        }
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return typeof(FieldType) == typeof(AndroidJavaObject) ? (FieldType)(object)new AndroidJavaObject(fieldName) : default(FieldType);
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// The limits are ignored here, whereas Unity's attribute keeps them as its min and max.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }
}
