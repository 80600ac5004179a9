/*
 * Exercises the bonus level and level generation end to end. Each test seeds PlayerPrefs, starts a
 * scene through Game.Start, and drives it by calling manager and UI handlers directly. Time moves
 * only through Engine.Step and Engine.Run. The bonus tests share WinAndContinue, which wins the
 * single climb level and presses continue, so the bonus decision is made on that transition. The
 * last two tests check that generated levels never make two same-direction turns in a row, and
 * that built stages join end to end.
 */
using System.Collections.Generic;
using System.Linq;
using DataScripts;
using LevelsVisuals;
using UnityEngine;
using Xunit;
using Dir = StageScript.StageDirection;

public class BonusTests
{
    /// <summary>
    /// The engine is reset before each test. AssemblyInfo disables parallel runs, so no two tests
    /// ever touch this shared engine state at once.
    /// </summary>
    public BonusTests() => Engine.Reset();

    // Wins level 7 (one climb stage) and continues.
    static Play.Scene WinAndContinue()
    {
        var s = Game.Start(Game.Climb);
        s.gamePlayManager.OnActorFinished(s.player);
        s.uiManager.levelCompletedUi.ContinueButtonClicked();
        return s;
    }

    [Fact]
    public void TheCrowdRunsOnTouchAndEachArrivalEarnsGold()
    {
        // Season 1 plus a win is enough for a bonus level. Starting gold of 5 and 7 gold per actor
        // keep the expected totals easy to trace.
        PlayerPrefs.SetInt("CurrentSeason", 1);
        PlayerPrefs.SetInt("GoldCount", 5);
        PlayerPrefs.SetInt("BonusLevelGoldPerActor", 7);
        var s = WinAndContinue();
        var ui = s.uiManager;
        Assert.Equal(LevelType.BonusLevel, LevelManager.Instance.CurrentLevel.levelType);
        Assert.Equal(new[] { 0 }, LevelManager.Instance.CurrentLevel.obstacleIds);
        Assert.True(ui.bonusLoadingUi.gameObject.activeSelf);
        // One frame later the bonus loading panel has given way to the gameplay panel.
        Engine.Step();
        Assert.True(ui.gamePlayUi.gameObject.activeSelf);
        var crowd = PositionFinder.instance.actors;
        // The crowd gathered by PositionFinder holds five actors, and gold is paid for each one
        // that arrives.
        Assert.Equal(5, crowd.Count);
        Input.SetMouseButton(0, true);
        Engine.Run(1f);
        // Even with the button held, no bonus actor has moved during the first second.
        Assert.All(s.bonusActors, a => Assert.Equal(0f, a.CurrentDistanceInStage));

        Engine.Run(2.2f);
        Assert.True(s.gamePlayManager.isGameStarted);
        var start = s.player.transform.position;
        // Hitting actor 1 marks its crowd entry as died, so only the other four can arrive.
        s.bonusActors[1].Fail(Vector3.up);
        Assert.Equal(BonusActor.ActorState.died, crowd[1].playerState);
        Engine.Run(0.5f);
        Assert.True(s.bonusActors[0].CurrentDistanceInStage > 0f);
        // The player stays where it stood while the crowd runs.
        Assert.Equal(start, s.player.transform.position);
        Engine.Run(8f);
        Assert.True(ui.bonusCompletedUi.gameObject.activeSelf);
        Assert.Equal(4, crowd.Count(a => a.playerState == BonusActor.ActorState.success));
        // Four arrivals at 7 gold each give +28, and the saved total is 5 + 28 = 33.
        Assert.Equal("+28", ui.bonusCompletedUi.goldText.text);
        Assert.Equal(33, GameManager.Instance.GoldCount);

        // Continuing from the bonus result returns to a normal level at the main menu.
        ui.bonusCompletedUi.ContinueButtonClicked();
        Assert.Equal(LevelType.Normal, LevelManager.Instance.CurrentLevel.levelType);
        Assert.True(ui.mainMenuUi.gameObject.activeSelf);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void ABonusLevelEndsWithNoGoldWhenEveryActorIsHit()
    {
        PlayerPrefs.SetInt("CurrentSeason", 1);
        var s = WinAndContinue();
        Engine.Run(3.1f);
        // With every actor hit before any arrives, the result panel opens at once with +0 and the
        // game stops.
        s.bonusActors.ForEach(a => a.Fail(Vector3.up));
        Assert.True(s.uiManager.bonusCompletedUi.gameObject.activeSelf);
        Assert.Equal("+0", s.uiManager.bonusCompletedUi.goldText.text);
        Assert.False(s.gamePlayManager.isGameStarted);
    }

    /// <summary>
    /// Each case sets at most one pref, written as key=value. Season 1 alone gives a bonus, season
    /// 2 gives one with BonusModeFrequency 3, and season 0 gives none. LastPlayedBonusLevel 2 or
    /// BonusLevelOn 0 blocks it. After the win the season always advances by one.
    /// </summary>
    [Theory]
    [InlineData(1, "", true)]
    [InlineData(2, "BonusModeFrequency=3", true)]
    [InlineData(0, "", false)]
    [InlineData(1, "LastPlayedBonusLevel=2", false)]
    [InlineData(1, "BonusLevelOn=0", false)]
    public void ABonusLevelFollowsAWinIntoANewBonusSeason(int season, string pref, bool bonus)
    {
        PlayerPrefs.SetInt("CurrentSeason", season);
        // An empty pref string leaves PlayerPrefs untouched.
        if (pref != "")
            PlayerPrefs.SetInt(pref.Split('=')[0], int.Parse(pref.Split('=')[1]));
        WinAndContinue();
        Assert.Equal(season + 1, SeasonManager.CurrentSeason);
        Assert.Equal(bonus, LevelManager.Instance.CurrentLevel.levelType == LevelType.BonusLevel);
    }

    [Fact]
    public void NoBonusLevelFollowsALoss()
    {
        PlayerPrefs.SetInt("CurrentSeason", 2);
        var s = Game.Start(Game.Climb);
        // An AI finishing first turns the player's finish into a loss, so the season stays at 2
        // and no bonus follows.
        s.gamePlayManager.OnActorFinished(s.ais[0]);
        s.gamePlayManager.OnActorFinished(s.player);
        s.uiManager.levelCompletedUi.ContinueButtonClicked();
        Assert.Equal(2, SeasonManager.CurrentSeason);
        Assert.Equal(LevelType.Normal, LevelManager.Instance.CurrentLevel.levelType);
    }

    [Fact]
    public void GeneratedLevelsNeverTurnTheSameWayTwiceInARow()
    {
        var s = Game.Start();
        // Prefab directions indexed by obstacle id: ids 0 and 3 turn left, id 1 turns right and id
        // 2 goes straight.
        var dirs = new[] { Dir.Left, Dir.Right, Dir.Straight, Dir.Left };
        for (int i = 0; i < 4; i++)
            s.stagePrefabs[i].stageDirection = dirs[i];
        s.gameManager.levelData.GenerateLevelData();
        // Each pass sets StageCountInLevel and expects this set of stage counts among the
        // generated levels. A count of 4 yields levels of 2 and 3 stages, 3 yields only 3, and 2
        // yields only 2.
        foreach (var (count, sizes) in new[] { (4, new[] { 2, 3 }), (3, new[] { 3 }), (2, new[] { 2 }) })
        {
            FirebaseController.StageCountInLevel = count;
            var levels = s.gameManager.levelData.GeneratedLevels;
            Assert.Equal(Enumerable.Range(0, 100), levels.Select(l => l.levelId));
            Assert.Equal(sizes, levels.Select(l => l.obstacleIds.Count).Distinct().OrderBy(n => n));
            foreach (var level in levels)
            {
                // Straight stages are dropped first, so left, straight, left still counts as two
                // lefts in a row.
                var turns = level.obstacleIds.Select(id => dirs[id]).Where(d => d != Dir.Straight).ToList();
                for (int i = 1; i < turns.Count; i++)
                    Assert.NotEqual(turns[i - 1], turns[i]);
            }
            // GetLevelWithID hands back the same obstacle list as the generated level. Generated
            // ids run from 0 to 99, so id 100 finds nothing.
            Assert.Same(levels[42].obstacleIds, s.gameManager.GetLevelWithID(42).obstacleIds);
        }
        Assert.Null(s.gameManager.GetLevelWithID(100));
    }

    [Fact]
    public void StagesAreBuiltEndToEndAndATurnTurnsTheNext()
    {
        var s = Game.Start();
        s.stagePrefabs[0].stageDirection = Dir.Left;
        s.stagePrefabs[1].stageDirection = Dir.Right;
        // Ids 0 and 1 are set to turn, so each stage after a turn faces a new way.
        LevelManager.Instance.BuildLevel(new Level { obstacleIds = new List<int> { 0, 2, 1, 3 } });
        var stages = LevelManager.Instance.Stages;
        Assert.Equal(new[] { 0, 2, 1, 3 }, stages.Select(st => st.stageId));
        for (int i = 1; i < 4; i++)
            Assert.True((stages[i].StartPosition - stages[i - 1].EndPosition).magnitude < 1e-3f);
        // A stage's own turn affects only the stages after it. Id 0 turns left, so ids 2 and 1
        // face left; id 1 turns right, so id 3 faces forward again.
        var forwards = new[] { Vector3.forward, Vector3.left, Vector3.left, Vector3.forward };
        for (int i = 0; i < 4; i++)
            Assert.True((stages[i].transform.forward - forwards[i]).magnitude < 1e-3f, $"stage {i}");
    }
}
