/*
 * Drives the menu, race, results and analytics flow, and checks that remote config falls back to
 * defaults. It also covers several small UI helpers. Game is the shared starter used here and in
 * BonusTests: it can store a level list as JSON under LevelInfoNew, builds the scene, and steps
 * one frame so start-up code has run. Game.Sent searches the recorded analytics events. Each test
 * resets the engine and clears those events so counts start from zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.HSVPicker;
using DataScripts;
using GameUI;
using LevelsVisuals;
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

static class Game
{
    /// <summary>
    /// One normal level (levelType 0) with id 7 and a single stage, obstacle id 0.
    /// </summary>
    public const string Climb = "{\"levels\":[{\"levelType\":0,\"levelId\":7,\"obstacleIds\":[0]}]}";

    public static Scene Start(string levels = null)
    {
        // With null, the stored level list is left untouched.
        if (levels != null)
            PlayerPrefs.SetString("LevelInfoNew", levels);
        var scene = Scene.Build();
        Engine.Step();
        return scene;
    }

    /// <summary>
    /// Matches an event by id. When map is null the event must carry no data; otherwise its mapID
    /// must equal map, for example _0_ for a level whose only obstacle is 0.
    /// </summary>
    public static bool Sent(string id, string map) =>
        TalkingDataGA.Events.Exists(e => e.Key == id && (map == null ? e.Value == null : (string)e.Value["mapID"] == map));
}

public class FlowTests
{
    public FlowTests()
    {
        Engine.Reset();
        // The event list is static, so it is cleared here as well as resetting the engine.
        TalkingDataGA.Events.Clear();
    }

    [Fact]
    public void ALevelGoesThroughEachPanelToItsRank()
    {
        var s = Game.Start(Game.Climb);
        var ui = s.uiManager;
        Assert.True(ui.mainMenuUi.gameObject.activeSelf);
        // Settings opens over the current panel, and Back returns to exactly the panel it came
        // from.
        ui.mainMenuUi.SettingsButtonClicked();
        Assert.True(ui.settingsPanel.gameObject.activeSelf);
        ui.settingsPanel.BackButtonClicked();
        Assert.True(ui.mainMenuUi.gameObject.activeSelf);
        Assert.False(ui.settingsPanel.gameObject.activeSelf);

        ui.mainMenuUi.PlayButtonClicked();
        Assert.True(ui.searchingUi.gameObject.activeSelf);
        // The searching panel names three distinct opponents; blank entries are left out of the
        // count.
        var names = ui.searchingUi.opponentNames.Select(t => t.text).ToList();
        Assert.Equal(3, names.Where(n => !string.IsNullOrEmpty(n)).Distinct().Count());
        // After 1.6 s of searching, the gameplay panel shows a countdown starting at 3. The game
        // starts only once the countdown has run out, somewhere before 4.6 s.
        Engine.Run(1.6f);
        Assert.True(ui.gamePlayUi.gameObject.activeSelf);
        Assert.Equal("3", ui.gamePlayUi.countdownText.text);
        Assert.False(s.gamePlayManager.isGameStarted);
        Engine.Run(3f);
        Assert.True(s.gamePlayManager.isGameStarted);

        // Holding the button runs the player, who finishes the one short stage first within six
        // seconds. That gives rank #1, a Win Map event for map _0_, and season 1.
        Input.SetMouseButton(0, true);
        Engine.Run(6f);
        Assert.True(ui.levelCompletedUi.gameObject.activeSelf);
        Assert.False(ui.gamePlayUi.gameObject.activeSelf);
        Assert.Equal("#1", ui.levelCompletedUi.rankText.text);
        Assert.True(Game.Sent("Win Map", "_0_"));
        Assert.Equal(1, SeasonManager.CurrentSeason);
        Assert.Null(Engine.LastException);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(0)]
    public void FinishLevelWhenLastEndsTheLevelOnceEveryAiFinished(int flag)
    {
        PlayerPrefs.SetInt("FinishLevelWhenLast", flag);
        var s = Game.Start(Game.Climb);
        foreach (var ai in s.ais)
            s.gamePlayManager.OnActorFinished(ai);
        Assert.Equal(flag == 1, s.uiManager.levelCompletedUi.gameObject.activeSelf);
        s.gamePlayManager.OnActorFinished(s.player);
        Assert.Equal("#4", s.uiManager.levelCompletedUi.rankText.text);
        Assert.True(Game.Sent("Lose Map", "_0_"));
        Assert.False(Game.Sent("Win Map", "_0_"));
        Assert.Equal(0, SeasonManager.CurrentSeason);
        Assert.Equal(1, SeasonManager.CompletedLevels);
    }

    [Fact]
    public void RankCountsOpponentsOnceSettingsGoesBackAndContinueGoesOn()
    {
        var s = Game.Start();
        var gpm = s.gamePlayManager;
        gpm.OnActorFinished(s.ais[1]);
        // AI 1 finishing twice counts once, so the player ranks #2 behind it. AI 0 finishing
        // afterwards does not change that rank.
        gpm.OnActorFinished(s.ais[1]);
        gpm.OnActorFinished(s.player);
        gpm.OnActorFinished(s.ais[0]);
        Assert.Equal("#2", s.uiManager.levelCompletedUi.rankText.text);
        Assert.Equal(1, SeasonManager.CompletedLevels);
        // With no level list, the game starts at level id 0.
        Assert.Equal(0, LevelManager.Instance.CurrentLevel.levelId);
        // Settings opened over the results returns to the results on Back.
        s.uiManager.ShowPanel(UiManager.UiPanelType.Settings);
        s.uiManager.settingsPanel.BackButtonClicked();
        Assert.True(s.uiManager.levelCompletedUi.gameObject.activeSelf);

        s.uiManager.levelCompletedUi.ContinueButtonClicked();
        // After continue and one frame, level id 1 is loaded as a normal level, the main menu is
        // up and the game is stopped.
        Engine.Step();
        Assert.Equal(1, LevelManager.Instance.CurrentLevel.levelId);
        Assert.Equal(LevelType.Normal, LevelManager.Instance.CurrentLevel.levelType);
        Assert.True(s.uiManager.mainMenuUi.gameObject.activeSelf);
        Assert.False(gpm.isGameStarted);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void AnalyticsSendsTheMapOfTheLevelWithThatId()
    {
        // Two levels, 7 and 9. The map id joins a level's obstacle ids between underscores, so 3,
        // 7, 9 becomes _3_7_9_.
        Game.Start("{\"levels\":[{\"levelId\":7,\"obstacleIds\":[3,7,9]},{\"levelId\":9,\"obstacleIds\":[5]}]}");
        var analytics = AnalyticsManager.instance;
        analytics.SendLoseEvent(7);
        analytics.SendWinEvent(9);
        // Level 8 does not exist, so its win and lose calls record nothing. Only three events are
        // logged, in call order.
        analytics.SendWinEvent(8);
        analytics.SendLoseEvent(8);
        analytics.FreeGoldButtonCompleted();
        Assert.Equal(new[] { "Lose Map", "Win Map", "FreeGoldButtonCompleted" }, TalkingDataGA.Events.Select(e => e.Key));
        Assert.True(Game.Sent("Lose Map", "_3_7_9_"));
        Assert.True(Game.Sent("Win Map", "_5_"));
        Assert.True(Game.Sent("FreeGoldButtonCompleted", null));
    }

    [Fact]
    public void SavedPreferencesSetAiPowerSpeedAndLevels()
    {
        // The AI starts at 40. A win adds 7 but is capped at 45 (40 + 7 = 47, kept at 45). A loss
        // then takes 50 from 45 and gives 0, not -5.
        PlayerPrefs.SetInt("AiStartValue", 40);
        PlayerPrefs.SetInt("AiIncreaseValue", 7);
        PlayerPrefs.SetInt("AiDecreaseValue", 50);
        PlayerPrefs.SetInt("MaxAiPower", 45);
        PlayerPrefs.SetFloat("GlobalSpeedMultiplier", 1.5f);
        var s = Game.Start("{\"levels\":[{\"levelType\":0,\"levelId\":7,\"obstacleIds\":[3,2]}]}");
        Assert.Equal(40, GamePlayManager.AiPower);
        Assert.Equal(1.5f, GamePlayManager.GlobalSpeedMultiplier);
        // The single JSON level becomes the only level and is loaded as current, with its obstacle
        // ids 3 and 2 built as stages in that order.
        var level = Assert.Single(GameManager.Instance.Levels);
        Assert.Equal(new[] { 3, 2 }, level.obstacleIds);
        Assert.Equal(7, LevelManager.Instance.CurrentLevel.levelId);
        Assert.Equal(new[] { 3, 2 }, LevelManager.Instance.Stages.Select(st => st.stageId));

        s.gamePlayManager.OnActorFinished(s.player);
        Assert.Equal(45, GamePlayManager.AiPower);
        // LoadNextLevel is called straight away. With AI 0 finishing first, the player loses.
        s.gamePlayManager.LoadNextLevel();
        s.gamePlayManager.OnActorFinished(s.ais[0]);
        s.gamePlayManager.OnActorFinished(s.player);
        Assert.Equal(0, GamePlayManager.AiPower);
        Assert.Null(Engine.LastException);
    }

    /// <summary>
    /// Each row holds a remote-config key, the value expected when nothing is stored, a value to
    /// store, and a getter for the static FirebaseController property it feeds. Every stored value
    /// differs from its default, so each read can be seen to come from storage.
    /// </summary>
    static readonly (string key, object def, object saved, Func<object> get)[] Config =
    {
        ("FinishLevelWhenLast", true, false, () => FirebaseController.FinishLevelWhenLast),
        ("AiIncreaseValue", 3, 4, () => FirebaseController.LevelSucceededPoint),
        ("AiDecreaseValue", 3, 5, () => FirebaseController.LevelFailedPoint),
        ("LevelInfoNew", "", "{}", () => FirebaseController.LevelInfo),
        ("StartFromRandomLevels", false, true, () => FirebaseController.StartFromRandomLevels),
        ("ExcludedLevelIds", "", "1", () => FirebaseController.ExcludedLevelIds),
        ("LevelList", "", "2", () => FirebaseController.LevelList),
        ("LevelWinPoints", "3, 10000", "4,5", () => FirebaseController.LevelWinPoints),
        ("DynamicThemeOn", false, true, () => FirebaseController.DynamicThemeOn),
        ("BonusModeFrequency", 2, 6, () => FirebaseController.BonusModeFrequency),
        ("BonusLevelGoldPerActor", 10, 7, () => FirebaseController.BonusLevelGoldPerActor),
        ("BonusLevelOn", true, false, () => FirebaseController.BonusLevelOn),
        ("AiStartValue", 10, 8, () => FirebaseController.AIStartValue),
        ("StageCountInLevel", 2, 3, () => FirebaseController.StageCountInLevel),
        ("FunStageFrequency", 30, 9, () => FirebaseController.FunStageFrequency),
        ("GlobalSpeedMultiplier", 1f, 2f, () => FirebaseController.GlobalSpeedMultiplier),
        ("SeasonRewardedStatus", false, true, () => FirebaseController.SeasonRewardedStatus),
        ("InterstitialCooldown", 30, 11, () => FirebaseController.InterstitialCooldown),
        ("DefaultAiMistakeRate", 0.1f, 0.3f, () => FirebaseController.DefaultAiMistakeRate),
        ("MinAiMistakeRate", 0.2f, 0.4f, () => FirebaseController.MinAiMistakeRate),
        ("AiPowerCoefficient", 0f, 0.5f, () => FirebaseController.AiPowerCoefficient),
        ("MathpowerOfAiPower", 2f, 3f, () => FirebaseController.MathpowerOfAiPower),
        ("UseFormerAiSystem", false, true, () => FirebaseController.UseFormerAiSystem),
        ("MaxAiPower", 90, 12, () => FirebaseController.MaxAiPower),
    };

    [Fact]
    public void RemoteConfigReadsEveryKeyElseItsDefault()
    {
        var s = Game.Start();
        // Before anything is stored, every property holds its default.
        Assert.All(Config, c => Assert.Equal(c.def, c.get()));
        foreach (var c in Config)
        {
            // Bools are stored as the ints 1 or 0; ints, floats and strings use the matching
            // setter.
            if (c.saved is bool b) PlayerPrefs.SetInt(c.key, b ? 1 : 0);
            else if (c.saved is int i) PlayerPrefs.SetInt(c.key, i);
            else if (c.saved is float f) PlayerPrefs.SetFloat(c.key, f);
            else PlayerPrefs.SetString(c.key, (string)c.saved);
        }
        var config = s.root.GetComponentInChildren<FirebaseController>();
        // DisplayData copies the stored values into the statics.
        config.DisplayData();
        Assert.All(Config, c => Assert.Equal(c.saved, c.get()));
        // A stored 2 reads as false, so BonusLevelOn is not simply any non-zero value.
        PlayerPrefs.SetInt("BonusLevelOn", 2);
        config.DisplayData();
        Assert.False(FirebaseController.BonusLevelOn);
        // The statics outlive Engine.Reset: leave the defaults for other tests.
        PlayerPrefs.DeleteAll();
        config.DisplayData();
    }

    [Fact]
    public void NicknamesAreNotRepeatedWhileUnusedOnesRemain()
    {
        // Forty draws in a row are all different, so no name comes back while unused ones remain
        // in the pool.
        var names = Enumerable.Range(0, 40).Select(_ => FakeNicknames.GetRandomName()).ToList();
        Assert.Equal(40, names.Distinct().Count());
    }

    [Fact]
    public void AnnouncementShowsOncePerSessionAndGoesAfterThreeSeconds()
    {
        // The announcement counter is static, so it is zeroed for this test.
        UiManager.announcementCount = 0;
        // Each banner starts with its Image disabled. One frame is stepped so its start-up runs
        // before the next banner is made.
        GameObject Banner()
        {
            var go = new GameObject("Banner");
            go.AddComponent<Image>().enabled = false;
            go.AddComponent<Announcementcontrol>();
            Engine.Step();
            return go;
        }
        var first = Banner();
        var second = Banner();
        // The first banner of the session shows with its image enabled; the second one hides
        // itself.
        Assert.True(first.activeSelf && first.GetComponent<Image>().enabled);
        Assert.False(second.activeSelf);
        Engine.Run(2.9f);
        // Both objects still exist at 2.9 s and are destroyed by 3.1 s. Unity's bool conversion
        // turns false for destroyed objects.
        Assert.True(first && second);
        Engine.Run(0.2f);
        Assert.False(first || second);
    }

    [Fact]
    public void ColorImageFollowsThePickerUntilDestroyed()
    {
        var go = new GameObject("Picker");
        // Components are added while the object is inactive, so ColorImage already has its picker
        // when activation starts it.
        go.SetActive(false);
        var picker = go.AddComponent<ColorPicker>();
        var image = go.AddComponent<Image>();
        go.AddComponent<ColorImage>().picker = picker;
        go.SetActive(true);
        picker.CurrentColor = Color.red;
        Assert.Equal(Color.red, image.color);
        // Once ColorImage is destroyed and a frame passes, picker changes no longer reach the
        // image and raise no exception.
        UnityEngine.Object.Destroy(image.GetComponent<ColorImage>());
        Engine.Step();
        picker.CurrentColor = Color.blue;
        Assert.Equal(Color.red, image.color);
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void ColorPresetsAreSharedPerIdAndReportUpdates()
    {
        // Get with the same id returns the same list; Get with no id returns a different one.
        var list = ColorPresetManager.Get("flow tests");
        Assert.Same(list, ColorPresetManager.Get("flow tests"));
        Assert.NotSame(list, ColorPresetManager.Get());
        var seen = new List<List<Color>>();
        // Each update is copied, so later changes to the list do not alter what was recorded.
        list.OnColorsUpdated += c => seen.Add(new List<Color>(c));
        list.AddColor(Color.red);
        // UpdateList replaces the colours rather than appending, so red is gone afterwards.
        list.UpdateList(new[] { Color.blue, Color.green });
        Assert.Equal(new[] { Color.red }, seen[0]);
        Assert.Equal(new[] { Color.blue, Color.green }, seen[1]);
        Assert.Equal(seen[1], ColorPresetManager.Get("flow tests").Colors);
    }
}
