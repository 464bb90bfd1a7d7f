// Stand-in for PlayMaker (HutongGames.PlayMaker): FSM components, their variables and events, and a runner for state actions.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HutongGames.PlayMaker;
using UnityEngine;

// The graphs are editor assets: listeners to EventSent do their part.
public class PlayMakerFSM : MonoBehaviour
{
    public string FsmName = "FSM";

    // Kept outside the component, so that Instantiate (which copies a stand-in's every field) gives a copy its own.
    class State
    {
        public readonly FsmVariables variables = new FsmVariables();
        public readonly List<FsmStateAction> actions = new List<FsmStateAction>();
    }
    static readonly ConditionalWeakTable<PlayMakerFSM, State> theStates = new ConditionalWeakTable<PlayMakerFSM, State>();
    State Mine { get { return theStates.GetOrCreateValue(this); } }

    // (fsm, event) for every event an FSM gets; fsm is null once per broadcast.
    public static event Action<PlayMakerFSM, string> EventSent;

    public FsmVariables FsmVariables { get { return Mine.variables; } }

    public void SendEvent(string eventName)
    {
        Engine.Print("[fsm] " + Engine.PathOf(gameObject) + ": " + eventName);
        EventSent?.Invoke(this, eventName);
    }

    public static void BroadcastEvent(string eventName)
    {
        Engine.Print("[fsm] broadcast " + eventName);
        foreach (var fsm in (PlayMakerFSM[])FindObjectsOfType(typeof(PlayMakerFSM)))
            if (fsm && fsm.isActiveAndEnabled) EventSent?.Invoke(fsm, eventName);
        EventSent?.Invoke(null, eventName);
    }

    // A graph enters its start state when the FSM starts.
    void Start() { EventSent?.Invoke(this, "START"); }

    // Plays an action as a state does: OnEnter now, then OnUpdate each frame until it calls Finish.
    public void RunAction(FsmStateAction action)
    {
        action.Fsm = new Fsm { owner = this };
        action.Owner = gameObject;
        action.Finished = false;
        Mine.actions.Add(action);
        action.OnEnter();
    }

    void Update()
    {
        var actions = Mine.actions;
        foreach (var action in actions.ToArray())
            if (!action.Finished) action.OnUpdate();
        actions.RemoveAll(a => a.Finished);
    }
}

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        internal PlayMakerFSM owner;

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null) owner.SendEvent(fsmEvent.Name);
        }
    }

    public class FsmEvent
    {
        public string Name { get; }
        public FsmEvent(string name) { Name = name; }
    }

    /// <summary>
    /// The asset is empty here, whereas PlayMaker's template holds an FSM.
    /// </summary>
    public class FsmTemplate : ScriptableObject
    {
    }

    /// <summary>
    /// The variable has no Name here, unlike PlayMaker's named variables, which carry one.
    /// </summary>
    public class NamedVariable
    {
        public bool UseVariable { get; set; }
    }

    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }
        public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
    }

    public class FsmVector3 : NamedVariable
    {
        public Vector3 Value { get; set; }
    }

    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }
    }

    public class FsmObject : NamedVariable
    {
        public UnityEngine.Object Value { get; set; }
    }

    public class FsmEnum : NamedVariable
    {
        public Enum Value { get; set; }
    }

    public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; } = new FsmGameObject();
    }

    public class FsmVariables
    {
        static FsmVariables theGlobals = new FsmVariables();
        readonly Dictionary<string, NamedVariable> theVariables = new Dictionary<string, NamedVariable>();

        static FsmVariables() { Engine.Resetting += () => theGlobals = new FsmVariables(); }

        public static FsmVariables GlobalVariables { get { return theGlobals; } }

        T Get<T>(string name) where T : NamedVariable, new()
        {
            if (!theVariables.TryGetValue(name, out var v)) theVariables[name] = v = new T();
            return (T)v;
        }

        public FsmGameObject GetFsmGameObject(string name) { return Get<FsmGameObject>(name); }
        public FsmObject GetFsmObject(string name) { return Get<FsmObject>(name); }
        public FsmEnum GetFsmEnum(string name) { return Get<FsmEnum>(name); }
    }

    public static class FsmTime
    {
        public static float RealtimeSinceStartup { get { return Time.realtimeSinceStartup; } }
    }

    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }
        public GameObject Owner { get; internal set; }
        public bool Finished { get; internal set; }

        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public void Finish() { Finished = true; }
    }

    public abstract class ComponentAction<T> : FsmStateAction where T : Component
    {
        T theCached;

        protected Rigidbody rigidbody { get { return theCached as Rigidbody; } }

        protected bool UpdateCache(GameObject go)
        {
            theCached = go == null ? null : go.GetComponent<T>();
            return theCached != null;
        }
    }

    public enum ActionCategory { Physics, Time, Vector3 }

    public enum UIHint { Variable }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        /// <summary>
        /// The category is ignored here, whereas PlayMaker's attribute keeps it.
        /// </summary>
        public ActionCategoryAttribute(ActionCategory category) { }
    }

    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The text is ignored here, whereas PlayMaker's attribute keeps it as the tooltip.
        /// </summary>
        public TooltipAttribute(string text) { }
    }

    public sealed class RequiredFieldAttribute : Attribute
    {
    }

    public sealed class UIHintAttribute : Attribute
    {
        /// <summary>
        /// The hint is ignored here, whereas PlayMaker's attribute keeps it.
        /// </summary>
        public UIHintAttribute(UIHint hint) { }
    }

    public sealed class CheckForComponentAttribute : Attribute
    {
        /// <summary>
        /// The type is ignored here, whereas PlayMaker's attribute keeps it for the editor's
        /// component check.
        /// </summary>
        public CheckForComponentAttribute(Type type) { }
    }
}
