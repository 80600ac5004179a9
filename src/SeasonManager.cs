using System;
using DataScripts;
using UnityEngine;

/// <summary>
/// Keeps the season and the count of finished levels; the count is the index of the next normal
/// level.
/// </summary>
public class SeasonManager : MonoBehaviour
{
    public static SeasonManager Instance { get; private set; }

    public Action<Level, int> OnGameFinishProcessed;

    public static int CurrentSeason
    {
        get => PlayerPrefs.GetInt(PlayerPrefKeys.CurrentSeason, 0);
        private set => PlayerPrefs.SetInt(PlayerPrefKeys.CurrentSeason, value);
    }

    public static int CompletedLevels
    {
        get => PlayerPrefs.GetInt(PlayerPrefKeys.CompletedLevels, 0);
        private set => PlayerPrefs.SetInt(PlayerPrefKeys.CompletedLevels, value);
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Every finished level counts; only a win (rank 1) moves the season on.
    /// </summary>
    public void ProcessFinishedLevel(Level level, int rank)
    {
        CompletedLevels++;
        if (rank == 1)
        {
            CurrentSeason++;
        }

        PlayerPrefs.Save();
        Debug.Log($"Level {level.levelId} finished with rank {rank}. Season {CurrentSeason}, completed levels {CompletedLevels}");
        OnGameFinishProcessed?.Invoke(level, rank);
    }
}
