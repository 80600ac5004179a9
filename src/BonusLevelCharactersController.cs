/*
 * Routes touch input to PositionFinder during a bonus level and prepares the actors when a bonus
 * level is initialized. Touch movement counts only in a bonus level once the game has started; it
 * hides the hold-to-run text and forwards the touch. Touch end is forwarded whenever the game has
 * started. On bonus-level initialization every actor gets character type 0 and is made visible.
 */
using System;
using System.Collections.Generic;
using DataScripts;
using GameUI;
using LevelsVisuals;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class BonusLevelCharactersController : MonoBehaviour
{
  public List<ActorControllerBase> allActors;
  private List<ActorControllerBase> _actorsCompletedCurrentStage;
  private List<ActorControllerBase> _currentActors;
  readonly List<Vector3> _defaultPositions = new List<Vector3>();
  private bool isPressing = false;
  public Material bonusActorMaterial;

  /// <summary>
  /// Re-resolved on each access from PositionFinder's current stage index.
  /// </summary>
  public StageScript CurrentStage => LevelManager.Instance.GetStage(PositionFinder.instance.GetCurrentStageIndex());
  private void Awake()
  {
    // A separate list copy, so adding to or removing from it leaves allActors untouched.
    _currentActors = new List<ActorControllerBase>(allActors);
    _actorsCompletedCurrentStage = new List<ActorControllerBase>();
  }

  void Start()
  {
    ToolScripts.TouchManager.Instance.onTouchMoved += OnTouchMoved;
    ToolScripts.TouchManager.Instance.onTouchEnded += OnTouchEnded;
    GamePlayManager.Instance.onLevelInitialized += level =>
    {
      if (level.levelType == LevelType.BonusLevel)
      {
        foreach (var t in allActors)
        {
          t.SetCharacterType(0);
          t.SetVisible(true);
        }
      }
    };
  }

  public void SetCharacterTexture(Texture texture)
  {
    // Sets the texture on the shared material, so every renderer using bonusActorMaterial changes
    // with it.
    bonusActorMaterial.SetTexture("_FillTexture", texture);
  }
  void OnTouchMoved(ToolScripts.TouchInput touch)
  {
    if (LevelManager.Instance.CurrentLevel.levelType == LevelType.BonusLevel && GamePlayManager.Instance.isGameStarted)
    {
      isPressing = true;
      UiManager.Instance.gamePlayUi.holdToRunText.gameObject.SetActive(false);

      PositionFinder.instance.OnTouchMoved();
    }
  }
  void OnTouchEnded(ToolScripts.TouchInput touch)
  {
    // Unlike touch movement, this does not check the level type.
    if (GamePlayManager.Instance.isGameStarted)
      PositionFinder.instance.OnTouchEnded();
  }
  void Update()
  {
    if (!GamePlayManager.Instance.isGameStarted)
      return;

  }
}
