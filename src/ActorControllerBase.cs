using System;
using System.Collections;
using System.Collections.Generic;
using Anims;
using DataScripts;
using LevelsVisuals;
using ToolScripts.ColliderBridge;
using UnityEngine;

/// <summary>
/// An actor running the level's stages one after another. Its distance in the stage is where its
/// position falls on the stage path, so it grows only when the AnimController really moved it.
/// </summary>
public class ActorControllerBase : MonoBehaviour
{
    public List<CharacterBase> characters = new List<CharacterBase>();
    public float respawnDelay = 1.5f;

    public Action<StageScript> onStageCompleted;
    public Action<StageScript> onStageFailed;
    public Action<ActorControllerBase> onLevelCompleted;

    public ColliderListener ColliderListener { get; private set; }
    public CharacterBase SelectedCharacter { get; private set; }
    public int FinishAnimationId { get; private set; }
    public int CurrentStageIndex { get; private set; }
    public bool IsLevelCompleted { get; set; }
    public bool IsActive => !_failing && _visible;

    private bool _failing;
    private bool _visible = true;
    private Coroutine _respawnRoutine;

    public StageScript CurrentStage => LevelManager.Instance ? LevelManager.Instance.GetStage(CurrentStageIndex) : null;

    /// <summary>
    /// The actor's position projected on the current stage's path, clamped to [0, length].
    /// </summary>
    public float CurrentDistanceInStage
    {
        get
        {
            var stage = CurrentStage;
            if (!stage)
                return 0;
            var distance = Vector3.Dot(transform.position - stage.StartPosition, stage.transform.forward);
            return Mathf.Clamp(distance, 0, stage.length);
        }
    }

    protected virtual void Awake()
    {
        // The character hierarchy exists already, so the listener bridges all its colliders.
        ColliderListener = gameObject.AddComponent<ColliderListener>();
        SelectedCharacter = characters.Find(c => c.characterId == 0);
        if (!SelectedCharacter)
            SelectedCharacter = characters[0];
    }

    protected virtual void Start()
    {
        SetCharacterType(SelectedCharacter.characterId);
    }

    public void SetCharacterType(int id)
    {
        var character = characters.Find(c => c.characterId == id);
        if (!character)
            return;
        SelectedCharacter = character;
        UpdateCharactersActive();
    }

    public void SetCharacterTexture(Texture texture)
    {
        if (SelectedCharacter.meshRenderer && SelectedCharacter.meshRenderer.sharedMaterial)
            SelectedCharacter.meshRenderer.sharedMaterial.mainTexture = texture;
    }

    public void SetAnimation(int danceId)
    {
        FinishAnimationId = danceId;
    }

    public void SetVisible(bool visible)
    {
        _visible = visible;
        UpdateCharactersActive();
    }

    private void UpdateCharactersActive()
    {
        foreach (var character in characters)
            character.gameObject.SetActive(_visible && character == SelectedCharacter);
    }

    public void Move(MovementData movementData)
    {
        var stage = CurrentStage;
        if (!stage || !IsActive || IsLevelCompleted)
            return;

        SelectedCharacter.animController.Move(movementData, this);
        if (CurrentDistanceInStage >= stage.length)
            CompleteStage(stage);
    }

    private void CompleteStage(StageScript stage)
    {
        onStageCompleted?.Invoke(stage);
        var next = LevelManager.Instance.GetStage(CurrentStageIndex + 1);
        if (next)
        {
            CurrentStageIndex++;
            PlaceAtStart(next);
            return;
        }

        IsLevelCompleted = true;
        StopActor();
        onLevelCompleted?.Invoke(this);
        GamePlayManager.Instance.OnActorFinished(this);
    }

    private void PlaceAtStart(StageScript stage)
    {
        transform.position = stage.StartPosition;
        transform.forward = stage.transform.forward;
    }

    public void StopActor()
    {
        SelectedCharacter.animController.Stop();
    }

    public void JumpToSwing()
    {
        var swingAnim = SelectedCharacter.GetComponent<SwingAnim>();
        if (swingAnim)
            swingAnim.Jump();
    }

    /// <summary>
    /// Ragdolls the actor with the force and respawns it at the stage start after respawnDelay.
    /// Ignored while it already fails, is hidden or has finished. In a bonus level it stays down.
    /// </summary>
    public void Fail(Vector3 force)
    {
        if (!IsActive || IsLevelCompleted)
            return;

        _failing = true;
        Debug.Log($"{name} failed on stage {CurrentStageIndex}");
        SelectedCharacter.animController.AddRagdollForce(force);
        onStageFailed?.Invoke(CurrentStage);
        _respawnRoutine = StartCoroutine(RespawnAfterDelay());
    }

    private IEnumerator RespawnAfterDelay()
    {
        yield return new WaitForSeconds(respawnDelay);
        _respawnRoutine = null;
        if (LevelManager.Instance.CurrentLevel.levelType != LevelType.BonusLevel)
            Respawn();
    }

    protected virtual void Respawn()
    {
        var stage = CurrentStage;
        if (stage)
            PlaceAtStart(stage);
        SelectedCharacter.animController.ReSpawnPlayer(stage ? stage.GetAnimationDataForDistance(0).moveType : MoveType.run);
        _failing = false;
        Debug.Log($"{name} respawned on stage {CurrentStageIndex}");
    }

    /// <summary>
    /// Called for every actor at each level start: first stage, not completed, animation reset.
    /// </summary>
    public void ResetToLevelStart()
    {
        if (_respawnRoutine != null)
        {
            StopCoroutine(_respawnRoutine);
            _respawnRoutine = null;
        }

        _failing = false;
        IsLevelCompleted = false;
        CurrentStageIndex = 0;
        var stage = CurrentStage;
        if (stage)
            PlaceAtStart(stage);
        // A hidden character has no running coroutines to reset and cannot start one.
        if (SelectedCharacter.gameObject.activeInHierarchy)
            SelectedCharacter.animController.ResetAnim();
    }
}
