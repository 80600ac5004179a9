using System;
using System.Collections.Generic;
using DataScripts;
using UnityEngine;

/// <summary>
/// Raises the shared update events, keeps the gold count and hands out the level list.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public LevelData levelData;
    public Action onUpdate;
    public Action onFixedUpdate;

    public int GoldCount
    {
        get => PlayerPrefs.GetInt(PlayerPrefKeys.GoldCount, 0);
        set
        {
            PlayerPrefs.SetInt(PlayerPrefKeys.GoldCount, value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The remote level list when FirebaseController has one, else the generated levels. Read at
    /// each use, since FirebaseController loads LevelInfo in its Start.
    /// </summary>
    public List<Level> Levels
    {
        get
        {
            if (!string.IsNullOrEmpty(FirebaseController.LevelInfo))
            {
                FirebaseLevels remote = JsonUtility.FromJson<FirebaseLevels>(FirebaseController.LevelInfo);
                if (remote != null && remote.levels != null)
                {
                    return remote.levels;
                }
            }

            return levelData ? levelData.GeneratedLevels : new List<Level>();
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        if (GameUI.UiManager.Instance)
        {
            GameUI.UiManager.Instance.Initialize();
        }
    }

    private void Update()
    {
        onUpdate?.Invoke();
    }

    private void FixedUpdate()
    {
        onFixedUpdate?.Invoke();
    }

    public Level GetLevelWithID(int id)
    {
        return Levels.Find(level => level.levelId == id);
    }
}
