// The start: does the host's part (the scene, the frame loop) and plays as a user would through the
// stand-in input: clicks play, holds to run, taps at a swing, clicks continue.
using System;
using System.Globalization;
using Anims;
using DataScripts;
using GameUI;
using LevelsVisuals;
using UnityEngine;

namespace Play
{
    /// <summary>
    /// Drives one whole run in a fixed order: arguments into PlayerPrefs, then the scene, then
    /// trigger logging for each AI, then Play, a level, its results, Continue, and a bonus round if
    /// the next level is one. If a level runs past the time cap, Main returns early and the summary
    /// line is never printed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Compared against Time.time, which counts from the start of the run, so this caps the
        /// total game time of every PlayUntil call together rather than each level on its own.
        /// </summary>
        const float MaxSeconds = 600f;

        /// <summary>
        /// Arguments are applied before the scene is built, so anything the scene's components read
        /// from PlayerPrefs on their first frame already sees them.
        /// </summary>
        public static void Main(string[] args)
        {
            // Key=Value arguments stand in for the device's saved preferences.
            foreach (var arg in args)
            {
                // A count of 2 keeps any further '=' in the value: "Name=a=b" gives key "Name" and
                // value "a=b". An argument with no '=' is skipped.
                var parts = arg.Split('=', 2);
                if (parts.Length != 2)
                    continue;
                // The first parse that succeeds picks the type: "Gold=150" is stored as an int,
                // "Volume=0.5" fails the int parse and becomes a float, and "Name=abc" becomes a
                // string. Floats parse with the invariant culture, so "0.5" works whatever the
                // machine's locale. A key given twice keeps the last value.
                if (int.TryParse(parts[1], out var i))
                    PlayerPrefs.SetInt(parts[0], i);
                else if (float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var f))
                    PlayerPrefs.SetFloat(parts[0], f);
                else
                    PlayerPrefs.SetString(parts[0], parts[1]);
            }

            // Build returns with the scene active, but nothing has stepped yet, so Start methods
            // still wait for the first Step.
            var scene = Scene.Build();
            var user = new User(scene);
            foreach (var ai in scene.ais)
            {
                // Copied to a local so that each closure logs its own AI's name.
                var name = ai.name;
                // Holds the last frame on which this AI's trigger fired, so several enters in one
                // frame print one line. Example: two enters on frame 120 print once, because the
                // first sets frame to 120 and the second sees it. Any trigger updates frame,
                // including ones that are not decision points.
                int frame = -1;
                ai.ColliderListener.onTriggerEnter += other =>
                {
                    if (other.CompareTag("AiDecisionPoint") && frame != Time.frameCount)
                        Console.WriteLine($"[start] {name} reached a decision point");
                    frame = Time.frameCount;
                };
            }

            // Step scans this object's children, so it must be set before the first Step.
            _ui = scene.uiManager;
            // One frame first, so the scene's Start methods have run before Play is clicked.
            Step();
            Click("Play", () => scene.uiManager.mainMenuUi.PlayButtonClicked());
            // PlayUntil returns false only when the time cap is hit.
            if (!user.PlayUntil(() => scene.uiManager.levelCompletedUi.gameObject.activeSelf))
                return;
            // Reads the results for a while before going on.
            Run(20f);
            Click("Continue", () => scene.uiManager.levelCompletedUi.ContinueButtonClicked());
            // Checked straight after the Continue click, with no frame stepped in between.
            if (GamePlayManager.Instance.CurrentLevel.levelType == LevelType.BonusLevel)
            {
                // The bonus round is played with the same loop; WantsToRun switches to its bonus
                // rule from the level type.
                if (!user.PlayUntil(() => scene.uiManager.bonusCompletedUi.gameObject.activeSelf))
                    return;
                Run(1f);
                Click("Continue", () => scene.uiManager.bonusCompletedUi.ContinueButtonClicked());
            }

            // Half a second more, so the frames after the last click run before the summary is
            // printed.
            Run(0.5f);
            Console.WriteLine($"[start] done at {Time.time:0.00} s, gold {GameManager.Instance.GoldCount}, season {SeasonManager.CurrentSeason}");
        }

        /// <summary>
        /// Shared by Step across every call: the UI root to scan, and the panel name last printed.
        /// _panel starts null, so the first frame that shows a panel prints it.
        /// </summary>
        static UiManager _ui;
        static string _panel;

        /// <summary>
        /// One frame; says which panel the screen shows when that changes.
        /// </summary>
        static void Step()
        {
            Engine.Step();
            // Stays null when no panel is active, which prints "panel: " with an empty name. When
            // several panels are active, the last one in child order wins.
            string shown = null;
            foreach (Transform child in _ui.transform)
            {
                // Only children with a UiPanelBase count, so the banner, Rate Us and store-item
                // objects are never reported.
                if (child.gameObject.activeSelf && child.GetComponent<UiPanelBase>())
                    shown = child.name;
            }

            if (shown != _panel)
                Console.WriteLine($"[start] panel: {shown}");
            _panel = shown;
        }

        static void Run(float seconds)
        {
            // The bound is recomputed from Time.deltaTime on every pass. Example: 0.5 s at a
            // deltaTime of 0.02 is 25 steps, and 1 s at 1/60 is 60 steps. Zero seconds runs no
            // frame.
            for (int i = 0; i < Mathf.RoundToInt(seconds / Time.deltaTime); i++)
                Step();
        }

        /// <summary>
        /// Calls the button's handler directly instead of sending a pointer event. No frame is
        /// stepped, so the click's effects show up on the next Step.
        /// </summary>
        static void Click(string button, Action click)
        {
            Console.WriteLine($"[start] click {button}");
            click();
        }

        /// <summary>
        /// Watches the screen and holds or taps as a player would.
        /// </summary>
        class User
        {
            readonly Scene _scene;
            /// <summary>
            /// Mirrors the mouse-button state last sent to Input, so Hold logs only changes and
            /// WantsToRun can make a tap from a release followed by a press.
            /// </summary>
            bool _holding;

            public User(Scene scene) => _scene = scene;

            /// <summary>
            /// Each pass decides whether to hold and then steps one frame. Once done() is true, it
            /// releases and steps once more, so the button is seen as up before the caller's next
            /// click.
            /// </summary>
            public bool PlayUntil(Func<bool> done)
            {
                while (!done())
                {
                    // Checked before every frame, so a level that never ends stops at the cap
                    // instead of looping forever.
                    if (Time.time > MaxSeconds)
                    {
                        Console.WriteLine("[start] gave up: the level did not end in time");
                        return false;
                    }

                    // Nothing is held until GamePlayManager reports isGameStarted; until then the
                    // button is kept up.
                    Hold(GamePlayManager.Instance.isGameStarted && WantsToRun());
                    Step();
                }

                Hold(false);
                Step();
                return true;
            }

            void Hold(bool hold)
            {
                if (hold != _holding)
                    Console.WriteLine(hold ? "[start] hold" : "[start] release");
                _holding = hold;
                // Sent on every frame, not only on changes, so the input state is reasserted each
                // step.
                Input.SetMouseButton(0, hold);
            }

            bool WantsToRun()
            {
                var player = _scene.player;
                // In a bonus level the first actor in PositionFinder's list that is active and not
                // finished decides. The button is held while the path ahead of that actor is
                // clear, or always once no such actor is left.
                if (GamePlayManager.Instance.CurrentLevel.levelType == LevelType.BonusLevel)
                {
                    var leader = PositionFinder.instance.actors.Find(a => a.actor.IsActive && !a.actor.IsLevelCompleted);
                    return leader == null || ClearAhead(leader.actor);
                }
                // Outside bonus levels, the button is released when there is no current stage,
                // when the player is inactive, or when the player has finished.
                if (!player.CurrentStage || !player.IsActive || player.IsLevelCompleted)
                    return false;

                var swing = player.SelectedCharacter.GetComponent<SwingAnim>();
                if (player.SelectedCharacter.animController.currentMoveType == MoveType.swing && swing.isReady)
                {
                    // A tap is a press after a release: jump as the rope comes, let go at its far end.
                    float time = player.CurrentStage.GetCurrentAnimTime();
                    // While waiting, this presses only if the button is up and the animation time
                    // is between 0.25 and 0.35. The press sets _holding, so the next frame returns
                    // false and releases, and the frame after can press again. Each tap therefore
                    // lasts one frame, repeating every other frame while the time stays in the
                    // window.
                    if (swing.swingState == SwingAnim.SwingState.Waiting)
                        return !_holding && time > 0.25f && time < 0.35f;
                    // On the rope, the same one-frame taps come once the animation time passes
                    // 0.85, which lets go near the far end of the swing.
                    if (swing.swingState == SwingAnim.SwingState.OnSwing)
                        return !_holding && time > 0.85f;
                    // Any other swing state keeps the button up.
                    return false;
                }

                return ClearAhead(player);
            }

            /// <summary>
            /// False while an obstacle is just ahead of the actor on the path.
            /// </summary>
            static bool ClearAhead(ActorControllerBase actor)
            {
                // Uses the stage's own forward and right axes, so distances stay correct on a
                // stage that a Left or Right turn has rotated.
                var stage = actor.CurrentStage;
                // Only active colliders are returned by default, so inactive obstacles are
                // ignored. Any collider not tagged Obstacle, such as the climb wall, never blocks.
                foreach (var collider in stage.GetComponentsInChildren<Collider>())
                {
                    if (!collider.CompareTag("Obstacle"))
                        continue;
                    var offset = collider.transform.position - actor.transform.position;
                    float ahead = Vector3.Dot(offset, stage.transform.forward);
                    float side = Vector3.Dot(offset, stage.transform.right);
                    // Blocks for an obstacle more than 1.2 and less than 3.5 units ahead, within
                    // 2.5 to either side and 3 up or down. Example: an offset of 2 ahead, 1 to the
                    // side and 0 up blocks. Offsets of 4 ahead, or of -1 (behind), are clear.
                    if (ahead > 1.2f && ahead < 3.5f && Mathf.Abs(side) < 2.5f && Mathf.Abs(offset.y) < 3f)
                        return false;
                }

                return true;
            }
        }
    }
}
