/*
 * Runs the game without a player's device. Boot resets the engine and the game's static state,
 * points prefs and scenes at folders, registers Graphs and loads the Boot scene. It then steps
 * until the map appears. Touch, Tap and Swipe feed Input frame by frame and click UI buttons on
 * release. Call and RunAction reach components and PlayMaker actions by reflection, converting
 * text arguments through Convert. Execute parses one text command and maps it onto these, and
 * every step advances the engine by FrameTime.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The host's part: plays the engine (frames, touches, pause), starts the Boot scene and reads the player's commands.
public static class Host
{
    /// <summary>
    /// 0.02 s of game time per step, which is 50 steps per second.
    /// </summary>
    public const float FrameTime = 0.02f;

    public static void Boot(string prefsFolder = null)
    {
        Engine.Reset();
        ForgetStatics();
        // Without a folder, each boot gets a fresh temporary one, so no prefs carry over between
        // boots.
        PlayerPrefs.Folder = prefsFolder ?? Path.Combine(Path.GetTempPath(), "game-prefs-" + Guid.NewGuid().ToString("N"));
        Engine.ScenesFolder = Path.Combine(AppContext.BaseDirectory, "Scenes");
        Graphs.Register();
        GameServer.Server.SignSecret = Settings.DataSignSecret;
        Engine.LoadScene("Boot");
        // At most 1000 steps, which is 20 s of game time. Boot carries on even if "Adventure"
        // never appears.
        for (int i = 0; i < 1000 && GameObject.Find("Adventure") == null; i++) Engine.Step(FrameTime);
        Run(1);
    }

    // A boot is a new start of the app: what the game keeps in static fields goes with the old one.
    static void ForgetStatics()
    {
        // Open generic types are skipped because their static fields can't be read without type
        // arguments.
        foreach (var type in typeof(Toolbox).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Readonly fields, constants, value types, strings and arrays keep their values;
                // only other reference fields are reset.
                if (f.IsInitOnly || f.IsLiteral || f.FieldType.IsValueType || f.FieldType == typeof(string) || f.FieldType.IsArray) continue;
                // Lists are emptied in place so code holding the same list object sees it empty;
                // other fields become null.
                if (f.GetValue(null) is System.Collections.IList list) list.Clear();
                else f.SetValue(null, null);
            }
    }

    public static void Run(float seconds)
    {
        // The tolerance absorbs float drift: Run(1) makes 50 steps, where summing 0.02f fifty
        // times could leave t just under 1 and cause a 51st step.
        for (float t = 0; t < seconds - 1e-4f; t += FrameTime) Engine.Step(FrameTime);
    }

    // A scene path: root/child/..., "name#n" is the n-th child of that name (from 0); inactive objects too.
    public static GameObject Find(string path)
    {
        // Example "Canvas/Item#1": the root named Canvas, then its second child named Item. A part
        // with no "#" takes the first match.
        Transform found = null;
        foreach (var part in path.Split('/'))
        {
            var nameAndIndex = part.Split('#');
            // The first part is matched among the engine's root objects, each later part among the
            // children of the previous match.
            var candidates = found == null ? Engine.Roots.Select(r => r.transform) : found.Cast<Transform>();
            found = candidates.Where(t => t.name == nameAndIndex[0]).Skip(nameAndIndex.Length > 1 ? int.Parse(nameAndIndex[1]) : 0).FirstOrDefault();
            // The message names the whole path, not just the part that failed.
            if (found == null) throw new ArgumentException("no object " + path);
        }
        return found.gameObject;
    }

    // released: what the event system does as the finger lifts (a UI button's click), after that frame's
    // updates, so that what the click creates first updates in the next frame
    static void Touch(Vector2 screen, float holdSeconds, Vector2? end = null, Action released = null)
    {
        // Frames: one Began, then Moved frames while t is below holdSeconds, one Ended, and, with
        // a release action, the action plus one more frame. With hold 0 it is just Began and
        // Ended.
        Input.SetTouch(screen, TouchPhase.Began);
        Engine.Step(FrameTime);
        for (float t = 0; t < holdSeconds; t += FrameTime)
        {
            // Lerp moves the finger from start toward end, for a swipe of 0.2 s about ten Moved
            // frames. Ended is always sent at the end point.
            Input.SetTouch(Vector2.Lerp(screen, end ?? screen, t / holdSeconds), TouchPhase.Moved);
            Engine.Step(FrameTime);
        }
        Input.SetTouch(end ?? screen, TouchPhase.Ended);
        Engine.Step(FrameTime);
        if (released == null) return;
        released();
        Engine.Step(FrameTime);
    }

    public static void TapAt(Vector2 screen) { Touch(screen, 0); }
    public static void Swipe(Vector2 from, Vector2 to) { Touch(from, 0.2f, to); }

    // Where an object is on the screen: through its canvas for UI, else through the camera that sees it.
    static Vector2 ScreenPoint(GameObject go)
    {
        // Inactive objects, or objects under an inactive parent, can't be touched, so this throws
        // rather than guessing a point.
        if (!go.activeInHierarchy) throw new ArgumentException(Engine.PathOf(go) + " is hidden: it is not on the screen");
        if (go.transform is RectTransform rt && UnderCanvas(go.transform))
        {
            // The centre of the object's screen rectangle is used for UI.
            var r = RectTransformUtility.ScreenRect(rt);
            return new Vector2(r.x + r.width / 2, r.y + r.height / 2);
        }
        foreach (var cam in UnityEngine.Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>())
        {
            var p = cam.WorldToScreenPoint(go.transform.position);
            // The first camera that projects the position inside the screen bounds gives the
            // point.
            if (p.x >= 0 && p.y >= 0 && p.x <= Screen.width && p.y <= Screen.height) return p;
        }
        throw new ArgumentException(Engine.PathOf(go) + " is not on the screen");
    }

    /// <summary>
    /// Walks up the parents: true when the object or any ancestor has a Canvas.
    /// </summary>
    static bool UnderCanvas(Transform t) { return t != null && (t.GetComponent<Canvas>() != null || UnderCanvas(t.parent)); }

    // A tap goes through Input as a touch; a UI button gets its click (as it is released) and a toggle flips.
    public static void Tap(string path) { Press(Find(path), 0); }
    /// <summary>
    /// A 0.7 s hold.
    /// </summary>
    public static void LongPress(string path) { Press(Find(path), 0.7f); }

    static void Press(GameObject go, float hold)
    {
        var button = go.GetComponent<Button>();
        var toggle = go.GetComponent<Toggle>();
        // Objects with neither a Button nor a Toggle still get the touch through Input, but no
        // release action.
        Touch(ScreenPoint(go), hold, null, button == null && toggle == null ? (Action)null : () =>
        {
            // A button that is not interactable or is disabled gets no click; an object with both
            // a button and a toggle gets both effects.
            if (button != null && button.interactable && button.enabled) button.onClick.Invoke();
            if (toggle != null && toggle.interactable) toggle.isOn = !toggle.isOn;
        });
    }

    /// <summary>
    /// One step follows so the pause state is applied before the next command.
    /// </summary>
    public static void Pause() { Engine.Pause(true); Engine.Step(FrameTime); }
    public static void Resume() { Engine.Pause(false); Engine.Step(FrameTime); }

    // What a PlayMaker action on a graph does: a component's method, arguments converted by parameter type.
    public static object Call(string path, string componentDotMethod, params string[] args)
    {
        var go = Find(path);
        // The last dot splits the name, so "LevelSelect.Play" gives the component LevelSelect and
        // the method Play.
        int dot = componentDotMethod.LastIndexOf('.');
        // Components match by short type name; the first one found is used.
        var component = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == componentDotMethod.Substring(0, dot))
            ?? throw new ArgumentException("no " + componentDotMethod.Substring(0, dot) + " on " + path);
        var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .First(m => m.Name == componentDotMethod.Substring(dot + 1) && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length);
        // Parameters without an argument take their declared defaults.
        var values = method.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        return method.Invoke(component, values);
    }

    static object Convert(string text, Type type)
    {
        // Conversion by type: an enum by member name, a GameObject or Component by scene path, and
        // a vector as "x,y" or "x,y,z" with z defaulting to 0 ("1.5,2" gives (1.5, 2, 0)).
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text);
        if (type == typeof(GameObject)) return Find(text);
        if (typeof(Component).IsAssignableFrom(type)) return Find(text).GetComponent(type);
        if (type == typeof(Vector3) || type == typeof(FsmVector3))
        {
            var v = text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            var vector = new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0);
            return type == typeof(Vector3) ? (object)vector : new FsmVector3 { Value = vector };
        }
        if (type == typeof(FsmFloat)) return (FsmFloat)float.Parse(text, CultureInfo.InvariantCulture);
        if (type == typeof(FsmEvent)) return new FsmEvent(text);
        // The text is ignored here, so the action uses its owner.
        if (type == typeof(FsmOwnerDefault)) return new FsmOwnerDefault();
        // Everything else goes through ChangeType with the invariant culture, so "0.5" parses with
        // a dot on any machine.
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    // Runs a PlayMaker action (src/HutongGames) in an FSM state on the object, fields given as name=value.
    public static FsmStateAction RunAction(string path, string actionName, params string[] fields)
    {
        // Actions are looked up by class name in the assembly that holds Wait, within the
        // HutongGames.PlayMaker.Actions namespace.
        var type = typeof(HutongGames.PlayMaker.Actions.Wait).Assembly.GetType("HutongGames.PlayMaker.Actions." + actionName)
            ?? throw new ArgumentException("no action " + actionName);
        var action = (FsmStateAction)Activator.CreateInstance(type);
        // Reset runs first so the owner defaults and the given fields below are not overwritten by
        // it.
        action.Reset();
        // the editor gives every owner field "use owner"
        foreach (var owner in type.GetFields().Where(f => f.FieldType == typeof(FsmOwnerDefault) && f.GetValue(action) == null))
            owner.SetValue(action, new FsmOwnerDefault());
        // Splitting into at most two parts lets a value contain '=': "text=a=b" sets the field
        // text to "a=b".
        foreach (var pair in fields.Select(f => f.Split(new[] { '=' }, 2)))
        {
            var field = type.GetField(pair[0]);
            field.SetValue(action, Convert(pair[1], field.FieldType));
        }
        // An object without an FSM gets one added to run the action.
        var go = Find(path);
        (go.GetComponent<PlayMakerFSM>() ?? go.AddComponent<PlayMakerFSM>()).RunAction(action);
        return action;
    }

    public static string Dump(string path)
    {
        var text = new StringBuilder();
        // Each object is one line, indented two spaces per level below the starting object.
        Dump(Find(path).transform, "", text);
        return text.ToString();
    }

    static void Dump(Transform t, string indent, StringBuilder text)
    {
        var go = t.gameObject;
        text.Append(indent).Append(go.name);
        if (!go.activeSelf) text.Append(" (hidden)");
        // A world position is shown only for colliders, buttons and cameras, the objects a tap or
        // view depends on.
        if (go.GetComponent<Collider2D>() != null || go.GetComponent<Button>() != null || go.GetComponent<Camera>() != null)
            text.Append(" @").Append(go.transform.position);
        // The z rotation is shown with at most one decimal: 45 gives "45" and 12.34 gives "12.3".
        if (t.localEulerAngles.z != 0) text.Append(" rot ").Append(t.localEulerAngles.z.ToString("0.#", CultureInfo.InvariantCulture));
        var label = go.GetComponent<TMP_Text>();
        if (label != null && !string.IsNullOrEmpty(label.text)) text.Append(" \"").Append(label.text).Append('"');
        var toggle = go.GetComponent<Toggle>();
        if (toggle != null) text.Append(toggle.isOn ? " [on]" : " [off]");
        var image = go.GetComponent<Image>();
        if (image != null && image.sprite != null) text.Append(" [").Append(image.sprite.name).Append(']');
        var animator = go.GetComponent<Animator>();
        // Hidden objects are still listed and marked, together with any text, toggle state, sprite
        // name and animator state.
        if (animator != null && animator.state != "") text.Append(" <").Append(animator.state).Append('>');
        text.AppendLine();
        foreach (Transform child in t) Dump(child, indent + "  ", text);
    }

    public static void Execute(string line)
    {
        // Empty words are dropped, so repeated spaces don't shift the word positions.
        var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // Rest keeps the remainder's own spacing, so paths with spaces work for tap, show, hide
        // and the others.
        string rest = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
        switch (words[0])
        {
            // "tap 100,200" taps a screen point; a text containing both a comma and a slash is
            // treated as a path.
            case "tap": if (rest.Contains(',') && !rest.Contains('/')) TapAt(Point(rest)); else Tap(rest); break;
            case "press": LongPress(rest); break;
            case "swipe": Swipe(Point(words[1]), Point(words[2])); break;
            case "call":
                // the path may hold spaces: it runs up to the Component.Method word
                int at = Array.FindIndex(words, 2, w => w.Contains('.'));
                var result = Call(string.Join(" ", words, 1, at - 1), words[at], words.Skip(at + 1).ToArray());
                // Only a non-null return is printed; void methods print nothing.
                if (result != null) Engine.Print("= " + result);
                break;
            case "action":
                var action = RunAction(words[1], words[2], words.Skip(3).ToArray());
                // One step lets the action run. Its FsmVector3 fields are then printed, as these
                // are where such actions leave their results.
                Engine.Step(FrameTime);
                foreach (var f in action.GetType().GetFields())
                    if (f.GetValue(action) is FsmVector3 v) Engine.Print("= " + f.Name + " " + v.Value);
                break;
            case "show": Find(rest).SetActive(true); Engine.Step(FrameTime); break;
            case "hide": Find(rest).SetActive(false); Engine.Step(FrameTime); break;
            case "broadcast": PlayMakerFSM.BroadcastEvent(rest); Engine.Step(FrameTime); break;
            case "wait": Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
            case "pause": Pause(); break;
            case "resume": Resume(); break;
            case "escape": Input.PressKey(KeyCode.Escape); Engine.Step(FrameTime); break;
            // Without a path, every root object is dumped in turn.
            case "dump": Console.Write(rest == "" ? string.Concat(Engine.Roots.Select(r => Dump(r.name))) : Dump(rest)); break;
            // Two seconds follow so the daily level has time to load.
            case "daily": Graphs.StartDailyGame(rest); Run(2); break;
            // Any unknown word, "help" included, prints the command list.
            default: Console.WriteLine("commands: tap <path|x,y>, press <path>, swipe <x,y> <x,y>, call <path> <Component.Method> [args], "
                + "action <path> <Action> [field=value], show|hide <path>, broadcast <event>, wait <s>, pause, resume, escape, dump [path], daily timeattack|memory, quit"); break;
        }
    }

    static Vector2 Point(string text)
    {
        var v = text.Split(',');
        // Both numbers parse with the invariant culture, so "12.5,30" means 12.5 and 30.
        return new Vector2(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture));
    }
}
