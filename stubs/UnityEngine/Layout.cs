// Stand-in for Unity's engine (UnityEngine): prefabs and scenes read from plain JSON layouts, and Instantiate's copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine.Events;

namespace UnityEngine
{
    // A layout object: {"name", "active", "tag", "layer", "pos", "scale", "rot", "rect": {"size", "pivot", "min", "max"},
    // "c": {"ComponentType": {"field": value}}, "children": [...]}; a field name may hold '*' to match by pattern.
    // A field naming an object gives its path from the layout's root (a scene's path starts with a root's name; "" is a
    // prefab's root), "res:Name" names a resource, and an event's calls are "path:Component.Method" or
    // "path:Component.Method(fixed string argument)".
    public static class Layout
    {
        static readonly Dictionary<string, Type> theTypes = new Dictionary<string, Type>();

        public static GameObject LoadPrefab(string json)
        {
            var pending = new List<Action>();
            var root = Build(JsonNode.Parse(json), null, pending, null);
            foreach (var assign in pending) assign();
            return root;
        }

        public static List<GameObject> LoadScene(string json)
        {
            var pending = new List<Action>();
            var roots = new List<GameObject>();
            foreach (var node in JsonNode.Parse(json).AsArray()) roots.Add(Build(node, null, pending, roots));
            foreach (var assign in pending) assign();
            return roots;
        }

        static GameObject Build(JsonNode node, Transform parent, List<Action> pending, List<GameObject> sceneRoots)
        {
            var go = new GameObject((string)node["name"] ?? "GameObject", false);
            var root = parent == null ? go : parent.root.gameObject;
            go.active = (bool?)node["active"] ?? true;
            go.tag = (string)node["tag"] ?? "Untagged";
            if (node["layer"] != null) go.layer = node["layer"].GetValueKind() == JsonValueKind.String ? LayerMask.NameToLayer((string)node["layer"]) : (int)node["layer"];
            if (node["rect"] is JsonObject rect)
            {
                var rt = go.AddComponent<RectTransform>();
                if (rect["size"] != null) rt.sizeDelta = (Vector2)Vec(rect["size"]);
                if (rect["pivot"] != null) rt.pivot = (Vector2)Vec(rect["pivot"]);
                if (rect["min"] != null) rt.anchorMin = (Vector2)Vec(rect["min"]);
                if (rect["max"] != null) rt.anchorMax = (Vector2)Vec(rect["max"]);
            }
            if (parent != null) go.transform.SetParent(parent, false);
            if (node["pos"] != null) go.transform.localPosition = Vec(node["pos"]);
            if (node["scale"] != null) go.transform.localScale = Vec(node["scale"]);
            if (node["rot"] != null) go.transform.localEulerAngles = Vec(node["rot"]);
            if (node["c"] is JsonObject comps)
            {
                foreach (var entry in comps)
                {
                    var type = ComponentType(entry.Key);
                    // A type listed again on one object reuses the first such component, so a
                    // layout cannot give an object two components of one type, as a Unity scene
                    // can.
                    var c = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
                    if (entry.Value is JsonObject fields)
                        foreach (var f in fields)
                        {
                            var field = f;
                            pending.Add(() => SetMember(c, field.Key, field.Value, root, sceneRoots));
                        }
                }
            }
            if (node["children"] is JsonArray children)
                foreach (var child in children) Build(child, go.transform, pending, sceneRoots);
            return go;
        }

        static Type ComponentType(string name)
        {
            if (theTypes.TryGetValue(name, out var t)) return t;
            t = FindType(name);
            if (t == null)
            {
                // the game's scripts may not be loaded yet: load the assemblies beside the program
                foreach (var dll in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    try { Assembly.LoadFrom(dll); } catch (BadImageFormatException) { }
                t = FindType(name);
            }
            // A name that matches no Component type throws and stops the load, where Unity loads a
            // scene with a missing script and only warns.
            if (t == null) throw new ArgumentException("layout: no component type " + name);
            return theTypes[name] = t;
        }

        static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .Where(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x))
                .OrderBy(x => x.Namespace == null ? 0 : 1).FirstOrDefault();
        }

        static void SetMember(object target, string name, JsonNode value, GameObject root, List<GameObject> sceneRoots)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                // a name with '*' matches the field whose name fits the pattern
                var f = name.Contains('*') ? t.GetFields(flags | BindingFlags.DeclaredOnly).FirstOrDefault(x => Regex.IsMatch(x.Name, "^" + name.Replace("*", ".*") + "$"))
                    : t.GetField(name, flags | BindingFlags.DeclaredOnly);
                // Any instance field, public or private and serialized or not, or any writable
                // property can be set from a layout, where a Unity scene restores only serialized
                // fields.
                if (f != null) { f.SetValue(target, Convert(f.FieldType, value, root, sceneRoots, f.GetValue(target))); return; }
                var p = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(p.PropertyType, value, root, sceneRoots, p.GetValue(target))); return; }
            }
            // A member the component lacks also throws, whereas Unity skips serialized data that
            // has no matching field.
            throw new ArgumentException("layout: " + target.GetType().Name + " has no " + name);
        }

        static Vector3 Vec(JsonNode n)
        {
            var a = n.AsArray();
            return new Vector3((float)a[0], (float)a[1], a.Count > 2 ? (float)a[2] : 0);
        }

        static GameObject FindPath(string path, GameObject root, List<GameObject> sceneRoots)
        {
            if (sceneRoots == null) return path == "" || path == "." ? root : root.transform.Find(path)?.gameObject;
            var parts = path.Split(new[] { '/' }, 2);
            var top = sceneRoots.FirstOrDefault(r => r.name == parts[0]);
            return parts.Length == 1 || top == null ? top : top.transform.Find(parts[1])?.gameObject;
        }

        static object Convert(Type type, JsonNode value, GameObject root, List<GameObject> sceneRoots, object current)
        {
            if (value == null) return null;
            if (type == typeof(Vector3)) return Vec(value);
            if (type == typeof(Vector2)) return (Vector2)Vec(value);
            if (type == typeof(Color)) { var a = value.AsArray(); return new Color((float)a[0], (float)a[1], (float)a[2], a.Count > 3 ? (float)a[3] : 1); }
            if (type.IsEnum) return Enum.Parse(type, (string)value);
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                var ev = (UnityEventBase)(current ?? Activator.CreateInstance(type));
                foreach (string call in value.AsArray())
                {
                    var parts = call.Split(new[] { ':' }, 2);
                    var method = parts[1].Split('(');
                    int dot = method[0].LastIndexOf('.');
                    var target = FindPath(parts[0], root, sceneRoots) ?? throw new ArgumentException("layout: no object " + parts[0]);
                    ev.AddPersistentCall(target.GetComponent(ComponentType(method[0].Substring(0, dot))), method[0].Substring(dot + 1),
                        method.Length > 1 ? method[1].TrimEnd(')') : null);
                }
                return ev;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                var text = (string)value;
                if (text.StartsWith("res:"))
                {
                    var res = Resources.Load(text.Substring(4));
                    return typeof(Component).IsAssignableFrom(type) ? ((GameObject)res).GetComponent(type) : res;
                }
                if (type == typeof(GameObject)) return FindPath(text, root, sceneRoots) ?? throw new ArgumentException("layout: no object " + text);
                if (typeof(Component).IsAssignableFrom(type))
                    return FindPath(text, root, sceneRoots)?.GetComponent(type) ?? throw new ArgumentException("layout: no " + type.Name + " at " + text);
                // An asset reference without the res: prefix yields a new blank instance that
                // carries only the name, not an asset loaded from the project as in a Unity scene.
                var asset = (Object)Activator.CreateInstance(type);
                asset.name = text;
                return asset;
            }
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = value.AsArray().Select(v => Convert(element, v, root, sceneRoots, null)).ToList();
                var list = (IList)Activator.CreateInstance(type.IsArray ? typeof(List<>).MakeGenericType(element) : type);
                foreach (var item in items) list.Add(item);
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(element, items.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (value is JsonObject obj)
            {
                var o = current ?? Activator.CreateInstance(type);
                foreach (var f in obj) SetMember(o, f.Key, f.Value, root, sceneRoots);
                return o;
            }
            return value.Deserialize(type);
        }
    }

    // Instantiate: copies a hierarchy with its components' serialized fields, and points references into it at the copies.
    internal static class Cloner
    {
        internal static GameObject GameObjectOf(Object o) { return o as GameObject ?? ((Component)o).gameObject; }

        internal static Object Clone(Object original, Transform parent)
        {
            var source = GameObjectOf(original);
            var map = new Dictionary<Object, Object>();
            var clone = Copy(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            clone.name = source.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, false);
            else
            {
                Engine.AddRoot(clone);
                if (clone.activeInHierarchy) Engine.Activate(clone);
            }
            return map[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false) { active = source.active, tag = source.tag, layer = source.layer };
            map[source] = go;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            go.transform.CopyFrom(source.transform);
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = Copy(child.gameObject, map);
                childCopy.transform.theParent = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
            return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var t = source.GetType(); t != typeof(Object) && t != typeof(Component) && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) f.SetValue(target, Map(f.GetValue(source), map));
        }

        static object Map(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case UnityEventBase e:
                    var ev = (UnityEventBase)Activator.CreateInstance(e.GetType());
                    foreach (var (target, method, arg) in e.persistent) ev.AddPersistentCall((Component)Map(target, map), method, arg);
                    return ev;
                case Array a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++) array.SetValue(Map(array.GetValue(i), map), i);
                    return array;
                case IList l when value.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) list.Add(Map(item, map));
                    return list;
                // A dictionary or other non-list collection is copied with its entries left
                // unmapped, whereas Unity does not serialize dictionaries, so its Instantiate
                // leaves such a field as the copy's own initializer sets it.
                case ICollection c: return Activator.CreateInstance(value.GetType(), c);
                case string s: return s;
            }
            var type = value.GetType();
            if (type.IsClass && type.IsSerializable)
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            // A value of a class not marked Serializable comes back as the same reference, so
            // original and copy share it; Unity does not serialize such a field and leaves the
            // copy with its own value.
            return value;
        }
    }
}
