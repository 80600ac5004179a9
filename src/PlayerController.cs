/*
 * Ties the player actor to TouchManager's three touch events from Start until OnDestroy. A held
 * touch moves it one stage step per frame and hides the hold-to-run hint the first time. A touch
 * start while the current move type is swing calls JumpToSwing, and a release stops the actor.
 * Starting and moving are gated by CanRun, which also rules out bonus levels.
 */
using DataScripts;
using GameUI;
using LevelsVisuals;
using ToolScripts;
using UnityEngine;

/// <summary>
/// The player's actor: runs while the touch is held, stops when it ends; a tap on a swing jumps
/// on it or lets go of it.
/// </summary>
public class PlayerController : ActorControllerBase
{
    protected override void Start()
    {
        // The base Start runs before the handlers are attached.
        base.Start();
        TouchManager.Instance.onTouchStarted += OnTouchStarted;
        TouchManager.Instance.onTouchMoved += OnTouchMoved;
        TouchManager.Instance.onTouchEnded += OnTouchEnded;
    }

    private void OnDestroy()
    {
        // TouchManager clears Instance in its own OnDestroy, so if it was destroyed first there is
        // nothing left to unsubscribe from.
        if (!TouchManager.Instance)
            return;
        TouchManager.Instance.onTouchStarted -= OnTouchStarted;
        TouchManager.Instance.onTouchMoved -= OnTouchMoved;
        TouchManager.Instance.onTouchEnded -= OnTouchEnded;
    }

    /// <summary>
    /// Re-evaluated on every event. CurrentStage is tested as a Unity object, so a missing or
    /// destroyed stage also blocks running.
    /// </summary>
    private bool CanRun => GamePlayManager.Instance.isGameStarted && IsActive && !IsLevelCompleted && CurrentStage &&
                           LevelManager.Instance.CurrentLevel.levelType != LevelType.BonusLevel;

    private void OnTouchStarted(TouchInput touch)
    {
        if (CanRun && SelectedCharacter.animController.currentMoveType == MoveType.swing)
            JumpToSwing();
    }

    private void OnTouchMoved(TouchInput touch)
    {
        if (!CanRun)
            return;

        var holdToRunText = UiManager.Instance.gamePlayUi.holdToRunText.gameObject;
        if (holdToRunText.activeSelf)
            holdToRunText.SetActive(false);

        Move(CurrentStage.EvaluateMovementVector(this));
    }

    private void OnTouchEnded(TouchInput touch)
    {
        // Not gated by CanRun, so a release still stops the actor after the game stops or on a
        // bonus level.
        if (IsActive && !IsLevelCompleted)
            StopActor();
    }
}
