// Stand-in for Unity's engine (UnityEngine): time, input, screen, application, prefs, JSON and resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Grows only as Advance steps the frames, so it is the summed unscaled frame time; Unity's
        /// value is real clock time since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
        }

        internal static void Reset()
        {
            timeScale = 1;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // What the host sets for the next frame: one finger, also seen as the mouse.
    public static class Input
    {
        static Touch[] theTouches = new Touch[0];
        static bool theDown, theHeld, theUp;
        static KeyCode theKeyDown;

        public static bool multiTouchEnabled { get; set; }
        public static Touch[] touches { get { return theTouches; } }
        public static int touchCount { get { return theTouches.Length; } }
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 can read as pressed here; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && theHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && theDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && theUp; }
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == theKeyDown; }

        public static void SetTouch(Vector2 position, TouchPhase phase)
        {
            theTouches = new[] { new Touch { fingerId = 0, position = position, phase = phase } };
            mousePosition = position;
            theDown = phase == TouchPhase.Began;
            theUp = phase == TouchPhase.Ended;
            theHeld = !theUp;
        }

        public static void PressKey(KeyCode key) { theKeyDown = key; }

        internal static void EndFrame()
        {
            theKeyDown = KeyCode.None;
            theDown = theUp = false;
            if (theTouches.Length == 0) return;
            var t = theTouches[0];
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) { Release(); return; }
            t.phase = TouchPhase.Stationary;
            theTouches = new[] { t };
        }

        internal static void Release()
        {
            theTouches = new Touch[0];
            theHeld = false;
        }
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public enum RuntimePlatform { Android = 11, IPhonePlayer = 8 }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
        public static string version = "1.0.0";
        public static string identifier = "com.example.game";
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Only prints the link; Unity's OpenURL hands it to the device to open.
        /// </summary>
        public static void OpenURL(string url) { Engine.Print("[url] " + url); }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return "Android OS 14 (stand-in device)"; } }
        public static string deviceModel { get { return "Stand-in phone"; } }
    }

    // Logs are the developer's, not the player's: only errors are shown, on the error stream.
    public static class Debug
    {
        public static void Log(object message) { }
        public static void LogWarning(object message) { }
        public static void LogError(object message) { Console.Error.WriteLine("error: " + message); }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Knows only these two names and gives -1 for every other, while Unity also resolves its
        /// other built-in layers and the project's named layers.
        /// </summary>
        public static int NameToLayer(string name) { return name == "UI" ? 5 : name == "Default" ? 0 : -1; }
    }

    // Kept in a JSON file in the folder the host chooses, written on every change.
    public static class PlayerPrefs
    {
        static JsonObject theValues;
        static string theFolder = ".";

        public static string Folder
        {
            get { return theFolder; }
            set { theFolder = value; theValues = null; }
        }

        static string FilePath { get { return Path.Combine(theFolder, "playerprefs.json"); } }

        static JsonObject Values
        {
            get
            {
                if (theValues == null)
                    theValues = File.Exists(FilePath) ? (JsonObject)JsonNode.Parse(File.ReadAllText(FilePath)) : new JsonObject();
                return theValues;
            }
        }

        static void Write()
        {
            Directory.CreateDirectory(theFolder);
            File.WriteAllText(FilePath, Values.ToJsonString());
        }

        static void Set(string key, JsonNode value) { Values[key] = value; Write(); }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Write(); }
        public static int GetInt(string key, int defaultValue = 0) { return Values[key] is JsonValue v && v.TryGetValue(out int i) ? i : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static float GetFloat(string key, float defaultValue = 0) { return Values[key] is JsonValue v && v.TryGetValue(out float f) ? f : defaultValue; }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values[key] is JsonValue v && v.TryGetValue(out string s) ? s : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value); }
    }

    // Reads and writes the public fields of serializable types, as Unity's serializer does.
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return Write(obj).ToJsonString(); }
        public static T FromJson<T>(string json) { return (T)Read(typeof(T), JsonNode.Parse(json)); }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            return t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }

        static JsonNode Write(object o)
        {
            if (o == null) return null;
            var t = o.GetType();
            if (t.IsEnum) return Convert.ToInt32(o);
            if (t.IsPrimitive || o is string) return JsonValue.Create(o);
            if (o is IList list) return new JsonArray(list.Cast<object>().Select(Write).ToArray());
            var json = new JsonObject();
            foreach (var f in Fields(t)) if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) json[f.Name] = Write(f.GetValue(o));
            return json;
        }

        static object Read(Type t, JsonNode node)
        {
            if (t.IsEnum) return Enum.ToObject(t, node?.GetValue<int>() ?? 0);
            if (t.IsPrimitive || t == typeof(string)) return node == null ? (t == typeof(string) ? null : Activator.CreateInstance(t)) : node.Deserialize(t);
            // Only arrays are read as JSON arrays: a List<T> field goes to the object branch
            // below, has no public fields to fill and comes back empty, while Unity's JsonUtility
            // fills List<T> fields.
            if (t.IsArray)
            {
                var items = node as JsonArray ?? new JsonArray();
                var array = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Read(t.GetElementType(), items[i]), i);
                return array;
            }
            var o = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            foreach (var f in Fields(t))
            {
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                var value = (node as JsonObject)?[f.Name];
                f.SetValue(o, Read(f.FieldType, value));
            }
            return o;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    // Loads what src/Resources holds: layouts of prefabs (<path>.json) as GameObjects, other files as TextAssets.
    public static class Resources
    {
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> theLoaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        /// <summary>
        /// Treats every untyped load as a prefab layout, where Unity returns whatever asset sits at
        /// the path.
        /// </summary>
        public static Object Load(string path) { return Load(path, typeof(GameObject)); }

        static Object Load(string path, Type type)
        {
            string key = type == typeof(TextAsset) ? "text:" + path : path;
            if (theLoaded.TryGetValue(key, out var found)) return found;
            var file = Directory.Exists(Path.GetDirectoryName(Path.Combine(Folder, path)))
                ? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(Folder, path)), Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            if (file == null) return null;
            var text = File.ReadAllText(file);
            Object loaded = type == typeof(TextAsset) ? new TextAsset { text = text }
                : type == typeof(GameObject) || type == typeof(Object) ? Layout.LoadPrefab(text)
                : (Object)Activator.CreateInstance(type);
            loaded.name = Path.GetFileName(path);
            return theLoaded[key] = loaded;
        }
    }
}
