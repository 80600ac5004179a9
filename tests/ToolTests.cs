/*
 * Tests each tool script on small hand-made objects: the AnimationScript tween in its loop modes,
 * the ramp physics simulation, pooled explosions, camera shake, coroutine helpers, collider
 * listeners, and list, vector and float extensions. Tween builds an inactive object, attaches the
 * given AnimationData with a linear curve, and registers a half-way step callback plus a finish
 * callback on the first tween. Only then does it activate the object, so the steps and ends
 * counters are wired before the tween starts. GlobalSpeedMultiplier is set to 1 after each reset
 * because that static outlives it.
 */
using System.Collections.Generic;
using System.Linq;
using ToolScripts;
using ToolScripts.ColliderBridge;
using ToolScripts.Explosion3D;
using ToolScripts.Extensions;
using UnityEngine;
using Xunit;

public class ToolTests
{
    public ToolTests()
    {
        Engine.Reset();
        FirebaseController.GlobalSpeedMultiplier = 1;
    }

    /// <summary>
    /// Parents the object before setting its local position, so at is relative to the parent.
    /// </summary>
    static GameObject Go(string name, GameObject parent = null, Vector3 at = default)
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent.transform);
        go.transform.localPosition = at;
        return go;
    }

    int steps, ends;

    // steps: callbacks at half time; ends: finishes of the first tween.
    AnimationScript Tween(LoopType loop, params AnimationData[] data)
    {
        Go("gm").AddComponent<GameManager>();
        var go = Go("tween");
        go.SetActive(false);
        var a = go.AddComponent<AnimationScript>();
        foreach (var d in data) d.transform = go.transform;
        a.animations = data.ToList();
        a.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        a.loopType = loop;
        a.OnAnimationStep(0.5f, i => steps++);
        data[0].onAnimationFinished = () => ends++;
        go.SetActive(true);
        return a;
    }

    /// <summary>
    /// Steps until ends reaches n, giving up after 1000 frames so a tween that never finishes fails
    /// the assertions instead of hanging.
    /// </summary>
    void StepUntilEnds(int n)
    {
        for (int f = 0; f < 1000 && ends < n; f++) Engine.Step();
    }

    [Fact]
    public void PingPongReturnsToStartAfterDelaysAndStepsOncePerPass()
    {
        // PingPong with 0.2 s delays at both ends. Two finishes mean there and back, ending at x
        // 0, with one half-way callback per pass, after more than 2.4 s.
        var a = Tween(LoopType.PingPong, new AnimationData { destValue = Vector3.right, delayOnStart = 0.2f, delayOnFinish = 0.2f });
        StepUntilEnds(2);
        Assert.Equal((0f, 2), (a.transform.localPosition.x, steps));
        Assert.True(Time.time > 2.4f);
    }

    [Fact]
    public void PingPongHoldsItsEndPoseBeforeHeadingBack()
    {
        // Over 150 frames x never moves by 0.03 or more in one frame, so the far end holds its
        // pose rather than snapping back.
        var a = Tween(LoopType.PingPong, new AnimationData { destValue = Vector3.right, delayOnStart = 0.2f, delayOnFinish = 0.2f });
        float last = 0;
        for (int f = 0; f < 150; f++)
        {
            Engine.Step();
            float x = a.transform.localPosition.x;
            Assert.True(Mathf.Abs(x - last) < 0.03f, $"frame {f}");
            last = x;
        }
    }

    [Fact]
    public void IncrementalRotationCarriesOnAndWrapsBy360()
    {
        // An incremental rotation adds 90 degrees on each loop: 90 after the first pass and 180
        // after the second. The stored start and end values are not overwritten by the rotation it
        // carries on.
        var d = new AnimationData { animationType = AnimationType.Rotate, destValue = new Vector3(0, 90, 0), incremental = true, delayOnFinish = 0.2f };
        var a = Tween(LoopType.Loop, d);
        StepUntilEnds(1);
        for (int f = 0; f < 11; f++, Engine.Step()) // the finishing frame and the end delay
            Assert.Equal(90f, a.transform.localEulerAngles.y, 3);
        StepUntilEnds(2);
        Assert.Equal(180f, a.transform.localEulerAngles.y, 3);
        StepUntilEnds(4);
        Engine.Run(0.3f);
        Assert.Equal((Vector3.zero, new Vector3(0, 90, 0), 4), (d.startValue, d.destValue, steps));
    }

    [Fact]
    public void PhysicsTweenMovesKinematicBodyFromInitOffsetInParentScale()
    {
        var parent = Go("parent");
        parent.transform.localScale = Vector3.one * 2;
        // The first tween moves by destValue as a delta from its pose at start. The second scales
        // in world space from 2 to 4, which under a parent scaled by 2 is a local scale of 1 to 2.
        var a = Tween(LoopType.Once, new AnimationData { destValue = Vector3.right, useDestValueAsDelta = true },
            new AnimationData { animationType = AnimationType.Scale, localSpace = false, startValue = Vector3.one * 2, destValue = Vector3.one * 4 });
        a.animatePhysics = true;
        int atEnd = 0;
        a.OnAnimationStep(1f, i => atEnd++);
        // The tween is parented and placed only after being built, yet it starts from this offset.
        // Local (0,1,0) under scale 2 is world (0,2,0), and the 1-unit delta becomes 2 world
        // units, so world x is twice the progress.
        a.transform.SetParent(parent.transform);
        a.transform.localPosition = Vector3.up;
        Engine.Run(0.5f);
        Assert.True(new Vector3(2 * a.GetCurrentAnimTime(0), 2, 0) == a.transform.position);
        Engine.Run(1f);
        var rb = a.GetComponent<Rigidbody>();
        // Animating physics adds a kinematic Rigidbody without gravity.
        Assert.True(rb.isKinematic && !rb.useGravity && new Vector3(2, 2, 0) == a.transform.position && Vector3.one * 2 == a.transform.localScale);
        Engine.Run(1f); // a Once tween finishes once and stays at its end pose
        Assert.True(new Vector3(2, 2, 0) == a.transform.position && (ends, atEnd) == (1, 2));
    }

    [Fact]
    public void SwingPositionFollowsTweenThroughNegativeAngles()
    {
        // A swing from 30 to -30 degrees about x. GetSwingPosition matches the tween's progress on
        // every frame, even after the negative angle is stored as a value above 180.
        var a = Tween(LoopType.PingPong, new AnimationData { animationType = AnimationType.Rotate, startValue = new Vector3(30, 0, 0), destValue = new Vector3(-30, 0, 0) });
        for (int f = 0; f < 45; f++)
        {
            Engine.Step();
            Assert.Equal(a.GetCurrentAnimTime(0), a.GetSwingPosition(), 3);
        }
        Assert.True(a.transform.localEulerAngles.x > 180);
    }

    [Fact]
    public void SliderSimulationRecordsRampAirAndFinalFinish()
    {
        var root = Go("sim", null, Vector3.up);
        root.SetActive(false);
        // A box tagged Ramp below the player and a longer box tagged Ground further ahead, both on
        // layer 8, which playerLayer 1 << 8 selects.
        foreach (var (tag, y, z, depth) in new[] { ("Ramp", -1.5f, 0f, 2f), ("Ground", -3.5f, 8f, 10f) })
        {
            var box = Go(tag, root, new Vector3(0, y, z));
            (box.tag, box.layer) = (tag, 8);
            box.AddComponent<BoxCollider>().size = new Vector3(2, 1, depth);
        }
        var sim = root.AddComponent<PhysicsSimulation>();
        (sim.playerLayer, sim.moveSpeed) = (1 << 8, 10);
        sim.rampData = ScriptableObject.CreateInstance<RampData>();
        sim.testPlayer = Go("player", null, new Vector3(0, 0.3f, 0)).AddComponent<Rigidbody>();
        sim.testPlayer.useGravity = false;
        root.SetActive(true);
        sim.SliderSimulation();
        var states = sim.rampData.movePoints.Select(p => p.state).ToList();
        Assert.True(new Vector3(0, -0.7f, 0) == sim.rampData.movePoints[0].point);
        Assert.Equal(PointState.onRamp, states[0]);
        Assert.Contains(PointState.onAir, states);
        Assert.Equal(PointState.finished, states.Last());
        Assert.Single(states, s => s == PointState.finished);
        // After the run, physics auto-simulation is back on and the test body is left at rest.
        Assert.True(Physics.autoSimulation && sim.testPlayer.velocity == Vector3.zero);
    }

    [Fact]
    public void ExplosionTakes20FromPoolAndReusesThemAfter07s()
    {
        var prefab = Go("particle");
        prefab.SetActive(false);
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<MeshRenderer>().material = new Material();
        var go = Go("boom");
        go.SetActive(false);
        go.AddComponent<BasicCoroutineHandler>();
        var em = go.AddComponent<ExplosionManager>();
        em.explosionPrefab = prefab;
        go.SetActive(true);
        // One explosion takes 20 particles from the pool. Each is parented under the manager and
        // flagged with the prefab that spawned it.
        em.CreateExplosion(Vector3.zero, 1, 10, Color.red);
        var parts = Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject).ToList();
        Assert.Equal(20, parts.Count);
        Assert.All(parts, p => Assert.Same(prefab, p.GetComponent<PoolObjectFlag>().Spawner));
        // By 0.52 s every particle has faded to alpha 0, and by 0.72 s all are back in the pool,
        // inactive.
        Engine.Run(0.52f);
        Assert.All(parts, p => Assert.Equal(0f, p.GetComponent<Renderer>().material.color.a));
        Engine.Run(0.2f);
        Assert.All(parts, p => Assert.False(p.activeSelf));
        // The second explosion reuses the same 20 objects with their velocity cleared. The upward
        // push comes one frame later.
        em.CreateExplosion(Vector3.zero, 1, 10, Color.red);
        Assert.Equal(20, go.transform.childCount);
        Assert.All(parts, p => Assert.True(p.activeSelf && p.GetComponent<Rigidbody>().velocity == Vector3.zero));
        Engine.Step();
        Assert.All(parts, p => Assert.True(p.GetComponent<Rigidbody>().velocity.y > 0));
    }

    /// <summary>
    /// The shake tests start at this resting local position, and a finished or stopped shake must
    /// return to it.
    /// </summary>
    static readonly Vector3 rest = new Vector3(1, 2, 3);

    [Fact]
    public void ShakeEndsAtRestAndRunsCallback()
    {
        var shake = Go("cam", null, rest).AddComponent<Shake>();
        int done = 0;
        // Called with 0.1 and 0.5, the first frame moves the camera between 0.01 and 0.501 from
        // rest. By 0.3 s the shake has ended, called back once and returned to rest.
        shake.ShakeTrigger(0.1f, 0.5f, () => done++);
        Engine.Step();
        Assert.InRange(Vector3.Distance(rest, shake.transform.localPosition), 0.01f, 0.501f);
        Engine.Run(0.2f);
        Assert.True(done == 1 && !shake.IsActive && rest == shake.transform.localPosition);
        Time.timeScale = 0; // paused: the shake runs on unscaled time
        shake.ShakeTrigger(0.1f, 0.5f, () => done++);
        Engine.Run(0.2f);
        Assert.True(done == 2 && rest == shake.transform.localPosition);
    }

    [Fact]
    public void EndlessShakeRestartsWithoutDriftAndStops()
    {
        var shake = Go("cam", null, rest).AddComponent<Shake>();
        // With a single argument the shake has no end and is still active after 2 s. A timed shake
        // triggered over it still ends at the original rest position, not at a shaken offset.
        shake.ShakeTrigger(0.5f);
        Engine.Run(2f);
        Assert.True(shake.IsActive);
        shake.ShakeTrigger(0.1f, 0.5f);
        Engine.Run(0.3f);
        Assert.Equal(rest, shake.transform.localPosition);
        // StopShaking ends an endless shake and puts the camera back at rest.
        shake.ShakeTrigger(0.5f);
        Engine.Run(0.1f);
        shake.StopShaking();
        Engine.Run(0.1f);
        Assert.True(!shake.IsActive && rest == shake.transform.localPosition);
        shake.transform.localPosition = Vector3.one; // moved after the stop: the new resting position
        shake.ShakeTrigger(0.2f, 0.5f);
        Engine.Run(0.3f);
        Assert.Equal(Vector3.one, shake.transform.localPosition);
    }

    [Fact]
    public void UpdateForSecondsPassesItsLengthLast()
    {
        var h = Go("h").AddComponent<BasicCoroutineHandler>();
        var got = new List<float>();
        int done = 0;
        // got receives the elapsed time each frame, ending with exactly 0.1, and every earlier
        // value is below it. The finish callback runs after the last update, so it sees all of
        // them.
        h.UpdateForSeconds(0.1f, got.Add, () => done += got.Count);
        Assert.Empty(got);
        Engine.Run(0.2f);
        Assert.Equal(0.1f, got.Last());
        Assert.All(got.SkipLast(1), t => Assert.True(t < 0.1f));
        Assert.Equal(got.Count, done);
    }

    [Fact]
    public void WaitsRunOnTimeAndDuplicateHandlerGoes()
    {
        var h = Go("h").AddComponent<BasicCoroutineHandler>();
        var log = new List<string>();
        // In the first frame the fixed-update wait runs before the end-of-frame wait. The 0.1 s
        // wait has not fired at 0.06 s and has by 0.1 s.
        h.WaitForSeconds(0.1f, () => log.Add("s"));
        h.WaitForEndOfFrame(() => log.Add("e"));
        h.WaitForFixedUpdate(() => log.Add("f"));
        Engine.Step();
        Assert.Equal(new[] { "f", "e" }, log);
        Engine.Run(0.06f);
        Assert.Equal(2, log.Count);
        Engine.Run(0.04f);
        Assert.Equal(new[] { "f", "e", "s" }, log);
        // A second BasicCoroutineHandler destroys its own object within a frame, leaving the first
        // one as Instance.
        var dup = Go("dup");
        dup.AddComponent<BasicCoroutineHandler>();
        Engine.Step();
        Assert.True(!dup && h == BasicCoroutineHandler.Instance);
    }

    [Fact]
    public void WaitUntilWaitsForItsCondition()
    {
        bool ready = false, done = false;
        // The callback runs on the first frame in which the condition holds.
        Go("h").AddComponent<BasicCoroutineHandler>().WaitUntil(() => ready, () => done = true);
        Engine.Run(0.1f);
        Assert.False(done);
        ready = true;
        Engine.Step();
        Assert.True(done);
    }

    /// <summary>
    /// A gravity-free box moving forward at 10 units per second, so within 1 s it passes through
    /// the boxes at z 5 and z 8.
    /// </summary>
    static Rigidbody Mover()
    {
        var go = Go("mover");
        go.AddComponent<BoxCollider>();
        var rb = go.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.velocity = Vector3.forward * 10;
        return rb;
    }

    [Fact]
    public void ListenerHearsChildTrigger()
    {
        var root = Go("root");
        root.SetActive(false);
        var listener = root.AddComponent<ColliderListener>();
        // The trigger sits on a grandchild, and the listener on root still hears it.
        Go("box", Go("mid", root), Vector3.forward * 5).AddComponent<BoxCollider>().isTrigger = true;
        root.SetActive(true);
        var heard = new List<Collider>();
        listener.onTriggerEnter = heard.Add;
        var own = Go("own", null, Vector3.forward * 8);
        own.AddComponent<BoxCollider>().isTrigger = true;
        var ownHeard = new List<Collider>();
        own.AddComponent<ColliderListener>().onTriggerEnter = ownHeard.Add;
        var mover = Mover();
        Engine.Run(1f);
        Assert.Equal(new[] { mover.GetComponent<Collider>() }, heard);
        Assert.Equal(heard, ownHeard); // its own collider is heard once
    }

    [Fact]
    public void ListenersShareBridgeAndDestroyedOneIsSkipped()
    {
        var root = Go("root");
        root.SetActive(false);
        var outer = root.AddComponent<ColliderListener>();
        var mid = Go("mid", root);
        var inner = mid.AddComponent<ColliderListener>();
        var box = Go("box", mid, Vector3.forward * 5);
        box.AddComponent<BoxCollider>();
        root.SetActive(true);
        int o = 0, i = 0;
        outer.onCollisionEnter = c => o++;
        inner.onCollisionEnter = c => i++;
        // inner is destroyed before the collision, so only outer counts it. The box carries a
        // single ColliderBridge shared by both listeners.
        Object.Destroy(inner);
        Mover();
        Engine.Run(0.5f);
        Assert.Single(box.GetComponents<ColliderBridge>());
        Assert.Equal((1, 0), (o, i));
    }

    [Fact]
    public void RandomItemAndShuffleWithParallelList()
    {
        var list = new List<int> { 0, 1, 2, 3 };
        // 100 draws from four items hit all four; LastItem returns the final element.
        Assert.Equal(4, Enumerable.Range(0, 100).Select(_ => list.RandomItem()).Distinct().Count());
        Assert.Equal(3, list.LastItem());
        var names = Enumerable.Range(0, 10).Select(n => "n" + n).ToList();
        var before = names.ToList();
        // Shuffle reorders the list in place and returns, for each new position, the index the
        // entry had before.
        var order = names.Shuffle();
        Assert.NotEqual(before, names);
        Assert.Equal(names, order.Select(k => before[k]));
    }

    [Fact]
    public void VectorAndFloatExtensions()
    {
        var canvas = Go("canvas").AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(540, 960);
        var at = new Vector2(810, 480);
        Assert.Equal(new Vector2(135, -240), at.ScreenToCanvasPosition(canvas));
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        Assert.Equal(Vector2.zero, at.ScreenToCanvasPosition(canvas));
        // The 2D Rotate turns right by 90 into up; the 3D form turns about the given axis, so
        // right about up by 90 becomes back.
        Assert.True(Vector2.up == Vector2.right.Rotate(90));
        Assert.True(Vector3.back == Vector3.right.Rotate(90, Vector3.up));
        // ProjectedVector keeps the part along its argument's direction: (3,4,0) onto (2,0,0)
        // gives (3,0,0), whatever the argument's length.
        Assert.True(new Vector3(3, 0, 0) == new Vector3(3, 4, 0).ProjectedVector(new Vector3(2, 0, 0)));
        // EqualTo treats 1.001 and 1 as different. LessThan counts equal values as less, while
        // GreaterThan does not count them as greater.
        Assert.True(1f.EqualTo(1f));
        Assert.False(1.001f.EqualTo(1f));
        Assert.True(1.001f.GreaterThan(1f));
        Assert.False(1f.GreaterThan(1f));
        Assert.True(1f.LessThan(1f));
        Assert.False(1.001f.LessThan(1f));
    }
}
