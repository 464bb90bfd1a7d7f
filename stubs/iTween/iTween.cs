// Stand-in for iTween: position, rotation, scale and value tweens run over frames (linear), with callbacks by name.
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { easeInCubic, easeInOutQuad, easeOutExpo, easeOutQuart }

    enum Kind { Move, Rotate, Scale, Value }

    Kind theKind;
    Hashtable theArgs;
    Vector3 theFrom, theTo;
    float theDelay, theElapsed;
    bool theRunning;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.Move, args); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, Kind.Rotate, args); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args); }
    public static void ScaleTo(GameObject target, Vector3 scale, float time) { Launch(target, Kind.Scale, Hash("scale", scale, "time", time)); }

    // Sets the scale at once and tweens back to the current one.
    public static void ScaleFrom(GameObject target, Vector3 scale, float time)
    {
        var to = target.transform.localScale;
        target.transform.localScale = scale;
        Launch(target, Kind.Scale, Hash("scale", to, "time", time));
    }

    // Removes the object's tweens at once, without their callbacks.
    public static void Stop(GameObject target)
    {
        foreach (var tween in target.GetComponents<iTween>()) Engine.DestroyNow(tween);
    }

    /// <summary>
    /// Each call adds another tween component; Unity's iTween removes an earlier tween of the same
    /// kind on that object, which keeps running here.
    /// </summary>
    static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        var tween = target.AddComponent<iTween>();
        tween.theKind = kind;
        tween.theArgs = args;
        tween.theDelay = Number("delay", args, 0);
    }

    static float Number(string key, Hashtable args, float fallback)
    {
        return args[key] == null ? fallback : Convert.ToSingle(args[key], CultureInfo.InvariantCulture);
    }

    Vector3 Current
    {
        get { return theKind == Kind.Move ? transform.position : theKind == Kind.Rotate ? transform.eulerAngles : transform.localScale; }
        set
        {
            if (theKind == Kind.Move) transform.position = value;
            else if (theKind == Kind.Rotate) transform.eulerAngles = value;
            else transform.localScale = value;
        }
    }

    void Begin()
    {
        theRunning = true;
        if (theKind == Kind.Value)
        {
            theFrom = new Vector3(Number("from", theArgs, 0), 0);
            theTo = new Vector3(Number("to", theArgs, 0), 0);
        }
        else
        {
            theFrom = Current;
            // Only x, y and z are read; iTween's position, rotation and islocal keys are ignored
            // here, so moves and rotations always work in world space.
            theTo = theKind == Kind.Scale ? (Vector3)theArgs["scale"]
                : new Vector3(Number("x", theArgs, theFrom.x), Number("y", theArgs, theFrom.y), Number("z", theArgs, theFrom.z));
        }
        Callback("onStart", null);
    }

    void Update()
    {
        float dt = theArgs["ignoretimescale"] is bool unscaled && unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!theRunning)
        {
            theDelay -= dt;
            if (theDelay > 0) return;
            Begin();
            dt = -theDelay;
        }
        theElapsed += dt;
        float time = Number("time", theArgs, 1);
        float t = time > 0 ? Mathf.Clamp01(theElapsed / time) : 1;
        var value = Vector3.Lerp(theFrom, theTo, t);
        if (theKind == Kind.Value) Callback("onUpdate", value.x);
        else Current = value;
        if (t < 1) return;
        Engine.DestroyNow(this);
        Callback("onComplete", null);
    }

    void Callback(string key, object value)
    {
        if (theArgs[key] is string method) ((theArgs[key + "Target"] as GameObject) ?? gameObject).SendMessage(method, value);
    }
}
