/*
 * Runs single PlayMaker actions on a bare FSM and checks their results frame by frame. SetUp
 * resets the engine, adds a PlayMakerFSM to a new object named Graph and steps one 0.02 s frame;
 * Run resets an action, sets its fields and starts it through RunAction, which does the action's
 * entry work before returning; Frames then steps further 0.02 s frames. Events an action sends
 * show up in Engine.Output as "[fsm] Graph: <event>".
 */
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using NUnit.Framework;
using UnityEngine;

// The PlayMaker actions under src/HutongGames, each run in an FSM state.
public class PlayMakerActionsTests
{
    /// <summary>
    /// The object and FSM that every action runs on, rebuilt by SetUp for each test.
    /// </summary>
    GameObject theOwner;
    PlayMakerFSM theFsm;

    [SetUp]
    public void SetUp()
    {
        Engine.Reset();
        theOwner = new GameObject("Graph");
        theFsm = theOwner.AddComponent<PlayMakerFSM>();
        Engine.Step(0.02f);
    }

    T Run<T>(T action, Action<T> fields = null) where T : FsmStateAction
    {
        // Reset comes first so that the defaults it sets do not overwrite the values the fields
        // setter gives.
        action.Reset();
        fields?.Invoke(action);
        theFsm.RunAction(action);
        return action;
    }

    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(0.02f); }

    /// <summary>
    /// Compares vectors by distance, within 1e-4, and reports the actual vector on failure.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) { Assert.That((expected - actual).magnitude, Is.LessThan(1e-4f), actual.ToString()); }

    [Test]
    public void WaitSendsItsFinishEventAfterItsTime()
    {
        var wait = Run(new Wait(), w => { w.time = 0.09f; w.finishEvent = new FsmEvent("Done"); });
        // 0.09 s at 0.02 s per frame: four frames give 0.08 s, short of it, and the fifth gives
        // 0.10 s, when Done is sent.
        Frames(4);
        Assert.That(wait.Finished, Is.False);
        CollectionAssert.DoesNotContain(Engine.Output, "[fsm] Graph: Done");
        Frames(1);
        Assert.That(wait.Finished, Is.True);
        CollectionAssert.Contains(Engine.Output, "[fsm] Graph: Done");
    }

    [Test]
    public void WaitInRealTimeIgnoresTimeScaleAndNoTimeFinishesAtOnce()
    {
        // With timeScale 0 only the realTime wait advances, on unscaled frame time; the scaled one
        // gets no time at all.
        Time.timeScale = 0;
        var real = Run(new Wait(), w => { w.time = 0.09f; w.realTime = true; w.finishEvent = new FsmEvent("Real"); });
        var scaled = Run(new Wait(), w => w.time = 0.09f);
        Frames(5);
        Assert.That(real.Finished && !scaled.Finished, Is.True);
        CollectionAssert.Contains(Engine.Output, "[fsm] Graph: Real");

        // A zero time finishes inside RunAction and sends its event at once, as the last output
        // line shows; a negative time finishes at once too.
        Assert.That(Run(new Wait(), w => { w.time = 0; w.finishEvent = new FsmEvent("Now"); }).Finished, Is.True);
        Assert.That(Engine.Output[Engine.Output.Count - 1], Is.EqualTo("[fsm] Graph: Now"));
        Assert.That(Run(new Wait(), w => w.time = -1).Finished, Is.True);
    }

    [Test]
    public void Vector3NormalizeOnceOrEveryFrame()
    {
        // (3, 4, 0) has length 5, so the single run gives (0.6, 0.8, 0) and finishes; the
        // everyFrame one keeps running, so only it turns the later (0, -2, 0) into (0, -1, 0).
        var once = Run(new Vector3Normalize(), a => a.vector3Variable = new FsmVector3 { Value = new Vector3(3, 4, 0) });
        var each = Run(new Vector3Normalize(), a => { a.vector3Variable = new FsmVector3 { Value = new Vector3(0, 0, 5) }; a.everyFrame = true; });
        Near(new Vector3(0.6f, 0.8f, 0), once.vector3Variable.Value);
        Near(new Vector3(0, 0, 1), each.vector3Variable.Value);
        Assert.That(once.Finished && !each.Finished, Is.True);
        once.vector3Variable.Value = each.vector3Variable.Value = new Vector3(0, -2, 0);
        Frames(1);
        Near(new Vector3(0, -2, 0), once.vector3Variable.Value);
        Near(new Vector3(0, -1, 0), each.vector3Variable.Value);
    }

    [Test]
    public void Vector3PerSecondMultipliesByDeltaTime()
    {
        // Multiplies by the 0.02 s frame time: (10, 0, -5) becomes (0.2, 0, -0.1) at once, and the
        // everyFrame one goes from 10 to 0.2 on entry and to 0.004 after one more frame.
        var once = Run(new Vector3PerSecond(), a => a.vector3Variable = new FsmVector3 { Value = new Vector3(10, 0, -5) });
        var each = Run(new Vector3PerSecond(), a => { a.vector3Variable = new FsmVector3 { Value = new Vector3(10, 0, 0) }; a.everyFrame = true; });
        Near(new Vector3(0.2f, 0, -0.1f), once.vector3Variable.Value);
        Assert.That(once.Finished && !each.Finished, Is.True);
        Frames(1);
        Near(new Vector3(0.2f, 0, -0.1f), once.vector3Variable.Value);
        Near(new Vector3(0.004f, 0, 0), each.vector3Variable.Value);
    }

    [Test]
    public void Vector3RotateTowardsTurnsAtItsSpeedUntilItPointsAtTarget()
    {
        var turn = Run(new Vector3RotateTowards(), a => { a.currentDirection.Value = Vector3.right; a.targetDirection.Value = Vector3.up * 2; });
        // One frame turns the direction 7.2 degrees, 360 degrees per second at 0.02 s frames, and
        // gives it the target's length of 2.
        Frames(1);
        float rad = 7.2f * Mathf.Deg2Rad;
        Near(new Vector3((float)Math.Cos(rad), (float)Math.Sin(rad), 0) * 2, turn.currentDirection.Value);
        // Twelve frames reach 86.4 degrees, leaving x near 0.13; the thirteenth would pass 90 and
        // stops on the target instead, and the action keeps running after it.
        Frames(11);
        Assert.That(turn.currentDirection.Value.x, Is.GreaterThan(0.01f));
        Frames(1);
        Near(Vector3.up * 2, turn.currentDirection.Value);
        Assert.That(turn.Finished, Is.False);
    }

    [Test]
    public void WakeAllRigidBodiesWakesTheSceneOnceOrEveryFrame()
    {
        var a = new GameObject("A").AddComponent<Rigidbody>();
        var b = new GameObject("B").AddComponent<Rigidbody>();
        a.Sleep(); b.Sleep();
        // Without everyFrame one pass wakes every body and finishes.
        Assert.That(Run(new WakeAllRigidBodies()).Finished, Is.True);
        Assert.That(a.IsSleeping() || b.IsSleeping(), Is.False);

        // With everyFrame the action keeps running and on the next frame also wakes C, which was
        // created after it started.
        var each = Run(new WakeAllRigidBodies(), w => w.everyFrame = true);
        var c = new GameObject("C").AddComponent<Rigidbody>();
        a.Sleep(); c.Sleep();
        Frames(1);
        Assert.That(a.IsSleeping() || c.IsSleeping() || each.Finished, Is.False);
    }

    [Test]
    public void WakeUpWakesTheOwnersOrTheGivenBody()
    {
        var own = theOwner.AddComponent<Rigidbody>();
        var other = new GameObject("Other").AddComponent<Rigidbody>();
        own.Sleep(); other.Sleep();
        // A default FsmOwnerDefault points at the FSM's owner, Graph, so only its body wakes and
        // Other stays asleep.
        Assert.That(Run(new WakeUp(), w => w.gameObject = new FsmOwnerDefault()).Finished, Is.True);
        Assert.That(own.IsSleeping() || !other.IsSleeping(), Is.False);

        own.Sleep();
        // SpecifyGameObject with Other's object wakes only that body and leaves the owner's
        // asleep.
        var given = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject };
        given.GameObject.Value = other.gameObject;
        Run(new WakeUp(), w => w.gameObject = given);
        Assert.That(other.IsSleeping() || !own.IsSleeping(), Is.False);

        // An object with no Rigidbody still lets the action finish.
        given.GameObject.Value = new GameObject("NoBody");
        Assert.That(Run(new WakeUp(), w => w.gameObject = given).Finished, Is.True);
    }
}
