/*
 * xUnit tests that load levels through RaceTests.Start and then drive the player, its animation
 * controller, swings, cannons and obstacle materials on a simulated clock. Engine.Run(seconds)
 * advances many frames, Engine.Step advances one, and Input.SetKey and Input.SetMouseButton stand
 * in for the user. xUnit builds a new ActorTests for every test, so the constructor's Engine.Reset
 * runs before each one. Most checks compare positions with RaceTests.Near, or read animator
 * parameters, move types and stage progress. Together they fix timing rules, such as a new
 * animation refusing moves for at least 0.2 s and accepting them by 0.5 s.
 */
using System;
using System.Collections.Generic;
using Anims;
using DataScripts;
using LevelsVisuals;
using Play;
using UnityEngine;
using Xunit;
using static RaceTests;

public class ActorTests
{
    public ActorTests() => Engine.Reset();

    /// <summary>
    /// Distance and direction are the same vector, so one accepted Move with Vector3.forward is
    /// expected to shift the player by exactly one unit.
    /// </summary>
    static MovementData Step(MoveType type, Vector3 dir) =>
        new MovementData { MoveType = type, MoveDistance = dir, MoveDirection = dir };

    /// <summary>
    /// Starts the given levels (none for the default) and returns the player with its selected
    /// character's anim controller, the pair most tests drive directly.
    /// </summary>
    static (PlayerController, AnimController) Player(params int[] level)
    {
        var p = Start(level).player;
        return (p, p.SelectedCharacter.animController);
    }

    [Fact]
    public void AnimControllerMovesOnlyOnceItsAnimationIsReady()
    {
        var (p, ac) = Player();
        var at = p.transform.position;
        // Right after start the animation is not ready, so this move must leave the position
        // unchanged.
        ac.Move(Step(MoveType.run, Vector3.forward), p);
        Near(at, p.transform.position);
        // After 0.5 s the same move goes through: the player shifts by the whole MoveDistance of
        // one unit and the forward parameter becomes 1.
        Engine.Run(0.5f);
        ac.Move(Step(MoveType.run, Vector3.forward), p);
        Near(at + Vector3.forward, p.transform.position);
        Assert.Equal(1f, ac.GetForward());
    }

    [Fact]
    public void MoveTypeSwitchesOnceTheNewAnimationIsReadyAndClimbKeepsTheFacing()
    {
        var (p, ac) = Player();
        Engine.Run(0.5f);
        // Running to the right first makes +x the facing before the climb is requested.
        ac.Move(Step(MoveType.run, Vector3.right), p);
        var at = p.transform.position;
        // The climbUp request starts the switch, but 0.2 s later the move type is still run and
        // the move is not applied.
        ac.Move(Step(MoveType.climbUp, Vector3.forward), p);
        Engine.Run(0.2f);
        ac.Move(Step(MoveType.climbUp, Vector3.forward), p);
        Assert.Equal(MoveType.run, ac.currentMoveType);
        Near(at, p.transform.position);
        // By 0.5 s in total the climb is ready. The move along +z goes through while the facing
        // stays +x.
        Engine.Run(0.3f);
        ac.Move(Step(MoveType.climbUp, Vector3.forward), p);
        Assert.Equal(MoveType.climbUp, ac.currentMoveType);
        Near(at + Vector3.forward, p.transform.position);
        Near(Vector3.right, p.transform.forward);
    }

    [Fact]
    public void DanceKeepsTheFirstIdAndIgnoresMoves()
    {
        var (p, ac) = Player();
        // A second StartDance while dancing does not replace the first id, so DanceId stays 3.
        ac.StartDance(3);
        ac.StartDance(7);
        Engine.Run(0.5f);
        var at = p.transform.position;
        // While dancing, Move is ignored: the position does not change and the move type stays
        // dance.
        ac.Move(Step(MoveType.run, Vector3.forward), p);
        Assert.Equal(3f, p.SelectedCharacter.Animator.GetFloat("DanceId"));
        Assert.Equal(MoveType.dance, ac.currentMoveType);
        Near(at, p.transform.position);
    }

    [Fact]
    public void HitRagdollsOnceAndRespawnRestores()
    {
        var (p, ac) = Player();
        var animator = p.SelectedCharacter.Animator;
        LevelManager.Instance.CurrentLevel.levelType = LevelType.BonusLevel;
        // Two forces are given before one step, but the checks after it show only the first at
        // work: the pelvis rises at 5 to 5.5 and has no x speed.
        ac.AddRagdollForce(Vector3.up * 10);
        ac.AddRagdollForce(Vector3.right * 10);
        Engine.Step();
        Assert.False(animator.enabled);
        Assert.InRange(ac.pelvis.velocity.y, 5f, 5.5f);
        Assert.Equal(0f, ac.pelvis.velocity.x);
        // A ragdolled player ignores Move and stays at the origin.
        ac.Move(Step(MoveType.run, Vector3.forward), p);
        Near(Vector3.zero, p.transform.position);
        // Respawning into swing turns the animator back on and makes the pelvis kinematic. A ready
        // SwingAnim takes over in the Idle state, with its layer at weight 1 and the base layer at
        // 0.
        ac.ReSpawnPlayer(MoveType.swing);
        Assert.True(animator.enabled && ac.pelvis.isKinematic && ac.currentAnim.isReady);
        Assert.IsType<SwingAnim>(ac.currentAnim);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
        Assert.Equal(1f, animator.GetLayerWeight(ac.currentAnim.layerIndex));
        Assert.Equal(0f, animator.GetLayerWeight(0));
        Engine.Run(4.1f);
        Assert.True(ac.pelvis.gameObject.activeSelf); // respawned before the bonus level hides it
    }

    [Fact]
    public void SetTurnEasesTheTurnTowardTheLookSide()
    {
        var (p, ac) = Player();
        // After one call, Turn equals Time.deltaTime × 2 (to 5 decimals), so it moves toward the
        // look side by a per-frame step rather than at once. The next call, toward the left, must
        // take it below zero.
        ac.SetTurn(ac.transform.position + Vector3.right);
        Assert.Equal(Time.deltaTime * 2, p.SelectedCharacter.Animator.GetFloat("Turn"), 5);
        ac.SetTurn(ac.transform.position + Vector3.left);
        Assert.True(p.SelectedCharacter.Animator.GetFloat("Turn") < 0);
    }

    [Fact]
    public void CharacterOffsetAndBKeyReset()
    {
        var c = Start().player.SelectedCharacter;
        var body = c.InnerGameObject.transform;
        body.localPosition = new Vector3(0.3f, 1, 2);
        // Setting PositionOffset rewrites the body's local position to (offset, 0, 0), dropping
        // the earlier y and z.
        c.PositionOffset = 0.7f;
        Near(new Vector3(0.7f, 0, 0), body.localPosition);
        body.localPosition = new Vector3(3, 2, 1);
        // Holding B for one frame resets the body to the same (0.7, 0, 0) and leaves its Rigidbody
        // non-kinematic.
        Input.SetKey(KeyCode.B, true);
        Engine.Step();
        Near(new Vector3(0.7f, 0, 0), body.localPosition);
        Assert.False(body.GetComponent<Rigidbody>().isKinematic);
    }

    // Plays as the start's user: holds to run, on a ready swing taps as the rope comes (or at `jumpAt`), lets go at its far end.
    static HashSet<SwingAnim.SwingState> Swing(PlayerController p, Func<bool> done, Func<float, bool> jumpAt = null)
    {
        // Without StartGame, held input does not move the player (see
        // PlayerRunsOnlyWhileHeldInAStartedGame).
        GamePlayManager.Instance.StartGame();
        var swing = p.SelectedCharacter.GetComponent<SwingAnim>();
        var states = new HashSet<SwingAnim.SwingState>();
        bool held = false;
        // The 30 s cap on simulated time ends the loop if done() never becomes true, so a stuck
        // swing fails the test instead of hanging it.
        while (!done() && Time.time < 30)
        {
            float t = p.CurrentStage.GetCurrentAnimTime();
            bool ready = p.SelectedCharacter.animController.currentMoveType == MoveType.swing && swing.isReady;
            // While the swing is not ready, the button is held so the player runs. Once ready, a
            // held frame is always followed by a release. From a release, it presses only when
            // Waiting and jumpAt(t) holds (default 0.25 < t < 0.35), or when OnSwing and t > 0.85.
            // Example: Waiting at t = 0.3 with held false gives true, and the next frame gives
            // false.
            held = !ready || !held && (swing.swingState == SwingAnim.SwingState.Waiting
                ? (jumpAt ?? (x => x > .25f && x < .35f))(t) : swing.swingState == SwingAnim.SwingState.OnSwing && t > .85f);
            Input.SetMouseButton(0, held);
            Engine.Step();
            // Records the state after every step, so the callers can check which states were
            // passed through.
            states.Add(swing.swingState);
        }
        return states;
    }

    [Fact]
    public void SwingJumpWaitsUntilTheAnimationIsReady()
    {
        var (p, ac) = Player(2);
        var swing = p.SelectedCharacter.GetComponent<SwingAnim>();
        Engine.Run(0.5f);
        // JumpToSwing at 0.2 s after the switch leaves the state Waiting, because the animation is
        // not ready yet. The same call at 0.5 s moves it to Jumping.
        ac.SetMoveType(MoveType.swing, Vector3.forward);
        Engine.Run(0.2f);
        p.JumpToSwing();
        Assert.Equal(SwingAnim.SwingState.Waiting, swing.swingState);
        Engine.Run(0.3f);
        p.JumpToSwing();
        Assert.Equal(SwingAnim.SwingState.Jumping, swing.swingState);
    }

    [Fact]
    public void PlayerSwingsAcrossAndTheLastStageCompletesTheLevel()
    {
        // The run must end on stage index 1 with the level completed, the game stopped, and no
        // exception recorded by Engine.LastException.
        var p = Start(0, 2).player;
        var states = Swing(p, () => p.IsLevelCompleted);
        Assert.Equal(1, p.CurrentStageIndex);
        Assert.True(p.IsLevelCompleted);
        Assert.Contains(SwingAnim.SwingState.OnSwing, states);
        Assert.Contains(SwingAnim.SwingState.Grounded, states);
        Assert.False(GamePlayManager.Instance.isGameStarted);
        Assert.Null(Engine.LastException);
    }

    /// <summary>
    /// Each case must fail. With missRope the rope is never reached, so OnSwing never appears;
    /// otherwise the ground is lowered. Either way Grounded is never seen, and the player respawns
    /// at distance 0 in run.
    /// </summary>
    [Theory, InlineData(true, 0f), InlineData(false, 0.55f)]
    public void SwingFailsBelowTheTakeOffHeightAndRespawnsAtTheStageStart(bool missRope, float groundDrop)
    {
        var p = Start(2).player;
        foreach (var c in p.CurrentStage.GetComponentsInChildren<BoxCollider>())
            if (c.CompareTag("Ground")) c.transform.position += Vector3.down * groundDrop; // hands touch it 0.61 below take-off
        bool failed = false;
        // failed latches once the player goes inactive, and the loop ends when it is active again
        // after the respawn, or when the level completes. The |= is evaluated before the &&, so
        // IsActive is read again after failed has been set.
        var states = Swing(p, () => (failed |= !p.IsActive) && p.IsActive || p.IsLevelCompleted, missRope ? t => t == 0 : null); // t 0: the rope rests at its start
        Assert.True(failed);
        Assert.Equal(!missRope, states.Contains(SwingAnim.SwingState.OnSwing));
        Assert.DoesNotContain(SwingAnim.SwingState.Grounded, states);
        Assert.Equal(0f, p.CurrentDistanceInStage);
        Assert.Equal(MoveType.run, p.SelectedCharacter.animController.currentMoveType);
    }

    [Fact]
    public void ClimbForwardSnapsBackOntoThePathAfterItsStartAndEnd()
    {
        var (p, ac) = Player();
        Engine.Run(0.5f);
        var path = p.transform.position;
        // Moves the player off the path by (1, 0.5, 0) just before the climb starts.
        var drift = new Vector3(1, 0.5f, 0);
        p.transform.position += drift;
        ac.SetMoveType(MoveType.climbForward, Vector3.forward);
        // 0.3 s into climbForward the drift is still there; by 0.5 s the player has snapped back
        // onto the path. A second drift made during the switch back to run is gone within 0.4 s.
        Engine.Run(0.3f);
        Near(path + drift, p.transform.position);
        Engine.Run(0.2f);
        Near(path, p.transform.position);
        p.transform.position += drift;
        ac.SetMoveType(MoveType.run, Vector3.forward);
        Engine.Run(0.4f);
        Near(path, p.transform.position);
    }

    [Fact]
    public void ClimbUpEasesBackOntoThePathOnlyAfterItsEnd()
    {
        var (p, ac) = Player();
        Engine.Run(0.5f);
        var path = p.transform.position;
        ac.SetMoveType(MoveType.climbUp, Vector3.forward);
        // Drift added after climbUp starts is kept through 0.6 s of climbing. Only after the
        // switch to run does the player come back, within 0.5 units after 0.6 s.
        p.transform.position += Vector3.right;
        Engine.Run(0.6f);
        Near(path + Vector3.right, p.transform.position);
        ac.SetMoveType(MoveType.run, Vector3.forward);
        Engine.Run(0.6f);
        Near(path, p.transform.position, 0.5f);
    }

    [Fact]
    public void CannonFiresAt45PercentAndTheCrackFades()
    {
        Start(1);
        var cannon = UnityEngine.Object.FindObjectOfType<CannonScript>();
        var ball = cannon.balls[0].transform;
        var crack = cannon.crackSprites[0];
        var home = ball.position;
        float last = 0;
        // Steps until the cannon animation's time crosses 0.45 between two frames, or until 5 s
        // pass. At that frame the ball must still be at home, with a velocity of 3 up plus 3 along
        // its own forward.
        while (!(last < 0.45f && cannon.cannonAnimation.GetCurrentAnimTime(0) >= 0.45f) && Time.time < 5)
        {
            last = cannon.cannonAnimation.GetCurrentAnimTime(0);
            Engine.Step();
        }
        Near(home, ball.position);
        Near(Vector3.up * 3 + ball.forward * 3, ball.GetComponent<Rigidbody>().velocity);
        var crackAt = crack.transform.position;
        while (crack.transform.position == crackAt && Time.time < 5) Engine.Step();
        Engine.Run(1f);
        Assert.InRange(crack.color.a, 0.4f, 0.6f);
        Engine.Run(0.4f);
        Assert.Equal(0f, crack.color.a, 3);
    }

    [Fact]
    public void CannonBallBouncesOnlyOffObjectsWithoutRigidbody()
    {
        var ball = new GameObject("Ball");
        ball.AddComponent<SphereCollider>();
        var rb = ball.AddComponent<Rigidbody>();
        ball.AddComponent<CannonReflect>();
        var actor = new GameObject("Actor");
        actor.AddComponent<BoxCollider>();
        // The actor has a Rigidbody (kinematic) and the floor has none, so only the floor may
        // bounce the ball.
        actor.AddComponent<Rigidbody>().isKinematic = true;
        new GameObject("Floor").AddComponent<BoxCollider>().transform.position = Vector3.down * 5;
        // After 0.2 s overlapping the actor, the ball falls faster than 1 per second, so the actor
        // did not reflect it. Moved onto the floor, one step turns its velocity into about (0, 3,
        // 3).
        Engine.Run(0.2f);
        Assert.True(rb.velocity.y < -1);
        ball.transform.position = Vector3.down * 5;
        Engine.Step();
        Near(Vector3.up * 3 + Vector3.forward * 3, rb.velocity, 0.25f);
    }

    [Fact]
    public void ObstacleHitRagdollsThePlayerAndRespawnsItAtTheStageStart()
    {
        var p = Start(1).player;
        GamePlayManager.Instance.StartGame();
        Input.SetMouseButton(0, true);
        // Holding for 0.6 s after StartGame must carry the player more than one unit into the
        // stage.
        Engine.Run(0.6f);
        Input.SetMouseButton(0, false);
        Engine.Step();
        Assert.True(p.CurrentDistanceInStage > 1);
        var ball = UnityEngine.Object.FindObjectOfType<CannonScript>().balls[0];
        // A cannon ball placed one unit above the body ragdolls the player within one step:
        // inactive, with the animator off.
        ball.transform.position = p.SelectedCharacter.InnerGameObject.transform.position + Vector3.up;
        Engine.Step();
        Assert.False(p.IsActive);
        Assert.False(p.SelectedCharacter.Animator.enabled);
        // 1.6 s later the player is active again at distance 0, and holding the button makes it
        // run again.
        Engine.Run(1.6f);
        Assert.True(p.IsActive && p.SelectedCharacter.Animator.enabled);
        Assert.Equal(0f, p.CurrentDistanceInStage);
        Input.SetMouseButton(0, true);
        Engine.Run(0.5f);
        Assert.True(p.CurrentDistanceInStage > 0);
    }

    [Fact]
    public void PlayerRunsOnlyWhileHeldInAStartedGame()
    {
        var s = Start();
        var p = s.player;
        // Holding before StartGame moves nothing.
        Input.SetMouseButton(0, true);
        Engine.Run(0.5f);
        Assert.Equal(0f, p.CurrentDistanceInStage);
        // Once started, holding carries the player more than one unit in 0.6 s and hides the
        // hold-to-run text.
        GamePlayManager.Instance.StartGame();
        Engine.Run(0.6f);
        float d = p.CurrentDistanceInStage;
        Assert.True(d > 1);
        Assert.False(s.uiManager.gamePlayUi.holdToRunText.gameObject.activeSelf);
        // Releasing freezes the distance and sets the forward parameter to 0.
        Input.SetMouseButton(0, false);
        Engine.Run(0.3f);
        Assert.Equal(d, p.CurrentDistanceInStage);
        Assert.Equal(0f, p.SelectedCharacter.animController.GetForward());
    }

    [Fact]
    public void ObstacleTransparencyAndMakeAllVisibleForActiveOnes()
    {
        var solid = new Material();
        var clear = new Material();
        // Each obstacle is made transparent while active, then left active or inactive.
        // MakeAllObstaclesVisible restores the default material only on the active one, and
        // Assert.Same checks the exact Material objects.
        Func<bool, ObstacleTransparencyCheckPoint> make = active =>
        {
            var go = new GameObject("Obstacle");
            var o = go.AddComponent<ObstacleTransparencyCheckPoint>();
            o.meshRenderer = go.AddComponent<MeshRenderer>();
            o.defaultMaterial = solid;
            o.transparentMaterial = clear;
            o.MakeObstacleTransparent(true);
            go.SetActive(active);
            return o;
        };
        var shown = make(true);
        var hidden = make(false);
        Assert.Same(clear, shown.meshRenderer.sharedMaterial);
        ObstacleTransparencyCheckPoint.MakeAllObstaclesVisible();
        Assert.Same(solid, shown.meshRenderer.sharedMaterial);
        Assert.Same(clear, hidden.meshRenderer.sharedMaterial);
    }
}
