using System;
using System.Collections.Generic;
using AI;
using DataScripts;
using LevelsVisuals;
using UnityEngine;

/// <summary>
/// Runs the level flow: builds each level, starts the race, ranks the player when it ends and
/// picks the next level, a bonus level every few seasons.
/// </summary>
public class GamePlayManager : MonoBehaviour
{
    public static GamePlayManager Instance { get; private set; }

    public List<StageScript> stages;
    public PlayerController player;
    public List<AIController> aiControllers = new List<AIController>();
    public bool isGameStarted;

    public Action<Level> onLevelInitialized;
    public Action onSearchingStarted;
    public Action onLoadBonusLevelCalled;
    public Action<int> onBonusLevelCompleted;

    public Level CurrentLevel { get; private set; }

    private readonly List<ActorControllerBase> _finishedActors = new List<ActorControllerBase>();
    private bool _levelFinished;
    private bool _lastLevelWon;

    public static float GlobalSpeedMultiplier => FirebaseController.GlobalSpeedMultiplier;

    /// <summary>
    /// Starts at FirebaseController.AIStartValue; the saved value is used once a finished level
    /// has moved it.
    /// </summary>
    public static int AiPower
    {
        get
        {
            if (PlayerPrefs.GetInt(PlayerPrefKeys.AiStartValueTaken, 0) != 1)
            {
                return FirebaseController.AIStartValue;
            }

            return PlayerPrefs.GetInt(PlayerPrefKeys.AiPower, FirebaseController.AIStartValue);
        }
        private set
        {
            PlayerPrefs.SetInt(PlayerPrefKeys.AiPower, value);
            PlayerPrefs.SetInt(PlayerPrefKeys.AiStartValueTaken, 1);
        }
    }

    private IEnumerable<ActorControllerBase> Actors
    {
        get
        {
            yield return player;
            foreach (AIController ai in aiControllers)
            {
                yield return ai;
            }
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        InitializeLevel(GetNormalLevel());
    }

    /// <summary>
    /// The level at the saved count of finished levels, wrapping over the level list.
    /// </summary>
    private Level GetNormalLevel()
    {
        List<Level> levels = GameManager.Instance.Levels;
        if (levels.Count == 0)
        {
            Debug.LogError("No levels to play");
            return null;
        }

        return levels[SeasonManager.CompletedLevels % levels.Count];
    }

    public void InitializeLevel(Level level)
    {
        if (level == null)
        {
            return;
        }

        CurrentLevel = level;
        isGameStarted = false;
        _levelFinished = false;
        _finishedActors.Clear();
        LevelManager.Instance.BuildLevel(level);

        bool normal = level.levelType == LevelType.Normal;
        if (normal)
        {
            // Looks are set before the reset, so the character chosen here is the one reset.
            foreach (ActorControllerBase actor in Actors)
            {
                actor.SetVisible(true);
            }

            StoreManager.Instance.WearItemsInUse(player);
            foreach (AIController ai in aiControllers)
            {
                ai.GenerateRandomCharType();
                ai.GenerateRandomSkin();
                ai.GenerateRandomAnimation();
            }
        }

        foreach (ActorControllerBase actor in Actors)
        {
            // Hidden after the reset, since a hidden character's animation is not reset.
            actor.ResetToLevelStart();
            if (!normal)
            {
                actor.SetVisible(false);
            }
        }

        Debug.Log($"Level {level.levelId} ({level.levelType}) initialized: {string.Join(",", level.obstacleIds)}");
        onLevelInitialized?.Invoke(level);
    }

    public void StartSearching()
    {
        onSearchingStarted?.Invoke();
    }

    public void StartGame()
    {
        isGameStarted = true;
        Debug.Log("Game started");
    }

    /// <summary>
    /// Called by an actor that completed the last stage. Bonus level actors are counted by
    /// PositionFinder instead.
    /// </summary>
    public void OnActorFinished(ActorControllerBase actor)
    {
        if (_levelFinished || CurrentLevel == null || CurrentLevel.levelType != LevelType.Normal ||
            actor is BonusLevelActor || _finishedActors.Contains(actor))
        {
            return;
        }

        _finishedActors.Add(actor);
        Debug.Log($"{actor.name} finished {_finishedActors.Count}.");

        bool everyAiFinished = aiControllers.TrueForAll(ai => _finishedActors.Contains(ai));
        if (actor == player || (FirebaseController.FinishLevelWhenLast && everyAiFinished))
        {
            // The player ranks after every opponent that finished before it.
            int rank = 1 + _finishedActors.FindAll(a => a != player).Count;
            FinishLevel(rank);
        }
    }

    private void FinishLevel(int rank)
    {
        isGameStarted = false;
        _levelFinished = true;
        _lastLevelWon = rank == 1;

        ActorControllerBase winner = _lastLevelWon ? player : _finishedActors[0];
        foreach (ActorControllerBase actor in Actors)
        {
            AnimController animController = actor.SelectedCharacter.animController;
            if (actor == winner)
            {
                animController.StartDance(actor.FinishAnimationId);
            }
            else
            {
                animController.StartLoseDance();
            }
        }

        if (AnalyticsManager.instance)
        {
            if (_lastLevelWon)
            {
                AnalyticsManager.instance.SendWinEvent(CurrentLevel.levelId);
            }
            else
            {
                AnalyticsManager.instance.SendLoseEvent(CurrentLevel.levelId);
            }
        }

        AiPower = _lastLevelWon
            ? Mathf.Min(AiPower + FirebaseController.LevelSucceededPoint, FirebaseController.MaxAiPower)
            : Mathf.Max(AiPower - FirebaseController.LevelFailedPoint, 0);
        Debug.Log($"Rank {rank}, AiPower {AiPower}");

        SeasonManager.Instance.ProcessFinishedLevel(CurrentLevel, rank);
    }

    /// <summary>
    /// Called by PositionFinder once no bonus actor is left running.
    /// </summary>
    public void CompleteBonusLevel(int completedActors)
    {
        if (!isGameStarted || CurrentLevel == null || CurrentLevel.levelType != LevelType.BonusLevel)
        {
            return;
        }

        isGameStarted = false;
        Debug.Log($"Bonus level completed by {completedActors} actors");
        onBonusLevelCompleted?.Invoke(completedActors);
    }

    /// <summary>
    /// After a won normal level, a season that is a multiple of BonusModeFrequency brings its bonus
    /// level once; otherwise the next normal level loads.
    /// </summary>
    public void LoadNextLevel()
    {
        int season = SeasonManager.CurrentSeason;
        bool bonusDue = CurrentLevel != null && CurrentLevel.levelType == LevelType.Normal && _lastLevelWon &&
                        FirebaseController.BonusLevelOn && FirebaseController.BonusModeFrequency > 0 &&
                        season % FirebaseController.BonusModeFrequency == 0 &&
                        PlayerPrefs.GetInt(PlayerPrefKeys.LastPlayedBonusLevelSeason, 0) != season;
        _lastLevelWon = false;

        if (!bonusDue)
        {
            InitializeLevel(GetNormalLevel());
            return;
        }

        PlayerPrefs.SetInt(PlayerPrefKeys.LastPlayedBonusLevelSeason, season);
        var bonusLevel = new Level
        {
            levelType = LevelType.BonusLevel,
            levelId = -1,
            obstacleIds = new List<int>(CurrentLevel.obstacleIds)
        };
        InitializeLevel(bonusLevel);
        // Raised after the level is initialized, whose event shows the main panel, so the bonus
        // loading panel is the one left shown.
        onLoadBonusLevelCalled?.Invoke();
    }
}
