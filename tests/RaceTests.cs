/*
 * Checks how AI opponents race: stopping at decision points and crossing inside a timing window,
 * mistake rates, respawn, and the skins, characters and dances they pick. Field reads private
 * fields by reflection, and Near compares vectors within a tolerance. Start builds the scene,
 * steps one frame, and can load a level made from the given obstacle ids. Each test resets the
 * engine first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AI;
using Anims;
using DataScripts;
using LevelsVisuals;
using Play;
using ToolScripts;
using UnityEngine;
using Xunit;

public class RaceTests
{
    public RaceTests() => Engine.Reset();

    /// <summary>
    /// Reads a private instance field by name. A wrong name makes GetField return null, and the
    /// call then throws.
    /// </summary>
    internal static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    internal static void Near(Vector3 a, Vector3 b, float eps = 1e-3f) => Assert.True(Vector3.Distance(a, b) < eps, $"{a} != {b}");

    internal static Scene Start(params int[] level)
    {
        var s = Scene.Build();
        Engine.Step();
        // With no ids, the scene keeps the level it loaded at start-up.
        if (level.Length > 0)
            GamePlayManager.Instance.InitializeLevel(new Level { obstacleIds = new List<int>(level) });
        return s;
    }

    static List<AiDecisionPoint> Done(AIController ai) => Field<List<AiDecisionPoint>>(ai, "_completedDecisionPoints");

    [Theory, InlineData(0), InlineData(1)]
    public void AiStopsAtDecisionPointAndCrossesInsideTheWindow(int former)
    {
        // Runs once with each AI system. With power 100 and a minimum mistake rate of 0, the rate
        // is (1 - 1) * default + 0 = 0, so the AI has to wait for a proper window.
        PlayerPrefs.SetInt("UseFormerAiSystem", former);
        PlayerPrefs.SetInt("AiStartValue", 100);
        PlayerPrefs.SetFloat("MinAiMistakeRate", 0);
        var ai = Start().ais[0];
        var stage = ai.CurrentStage;
        GamePlayManager.Instance.StartGame();
        var stops = new List<float>();
        float forward = 1;
        // Each frame the AI spends waiting records its distance and animation forward value. The
        // loop ends when the AI has passed its first decision point or 10 s have elapsed.
        while (Done(ai).Count == 0 && Time.time < 10)
        {
            Engine.Step();
            if (!Field<bool>(ai, "_waitingObstacle")) continue;
            stops.Add(ai.CurrentDistanceInStage);
            forward = ai.SelectedCharacter.animController.GetForward();
        }
        float t = stage.GetCurrentAnimTime();
        // The AI crossed while the stage's animation time lay strictly inside one of the point's
        // windows.
        Assert.Contains(stage.GetComponentInChildren<AiDecisionPoint>().properTimeIntervalToMove, w => t > w.x && t < w.y);
        Assert.True(stops.Count > 3);
        Assert.Equal(0f, forward);
        // Every waiting frame has the same distance, so the AI stands still, with forward 0, while
        // it waits.
        Assert.All(stops, d => Assert.Equal(stops[0], d));
        Assert.InRange(stops[0], 2f, 4.5f); // inside the point's trigger, body and hands reaching 0.8 ahead
        Engine.Run(0.5f);
        Assert.True(ai.CurrentDistanceInStage > stops[0] + 1); // runs on
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void MistakeRatesFollowAiPowerAndHalveOnFailure()
    {
        PlayerPrefs.SetInt("AiStartValue", 50);
        PlayerPrefs.SetFloat("DefaultAiMistakeRate", 0.2f);
        PlayerPrefs.SetFloat("MinAiMistakeRate", 0.3f);
        var ai = Start().ais[0];
        // Rates are rounded to five places so that sums like 0.5 * 0.2 + 0.3 compare exactly.
        var rates = () => (Math.Round(Field<float>(ai, "_aiMistakeRate"), 5), Math.Round(Field<float>(ai, "_formerAiMistakeRate"), 5));
        Assert.Equal((0.4, 0.5), rates()); // (1 - 0.5) * 0.2 + 0.3
        // A failure halves both rates.
        ai.Fail(Vector3.up);
        Assert.Equal((0.2, 0.25), rates());
        Engine.Run(2f);
        var stage = ai.CurrentStage;
        // Puts the AI at its stage's end, so one Move carries it into the next stage.
        ai.transform.position = stage.StartPosition + stage.transform.forward * stage.length;
        ai.Move(stage.EvaluateMovementVector(ai));
        Assert.NotSame(stage, ai.CurrentStage);
        Assert.Equal((0.4, 0.5), rates()); // a completed stage restores them
    }

    [Fact]
    public void RespawnForgetsOnlyTheCurrentStagesPointsAndSetsOpacity()
    {
        var ai = Start(2, 3).ais[0];
        var points = new List<AiDecisionPoint>();
        LevelManager.Instance.Stages.ForEach(st => points.AddRange(st.GetComponentsInChildren<AiDecisionPoint>()));
        Done(ai).AddRange(points); // two swing points (current stage), then the hammer's
        // With actorMustWalkInMiddle set, the respawned AI uses the transparent material; with it
        // unset, the default one.
        ai.CurrentStage.actorMustWalkInMiddle = true;
        ai.Fail(Vector3.up);
        Engine.Run(2f);
        // Only the points of the stage where the AI failed are forgotten; the later stage's point
        // stays.
        Assert.Equal(new[] { points[2] }, Done(ai));
        Assert.Same(ai.transparentMaterial, ai.SelectedCharacter.meshRenderer.sharedMaterial);
        ai.CurrentStage.actorMustWalkInMiddle = false;
        ai.Fail(Vector3.up);
        Engine.Run(2f);
        Assert.Same(ai.defaultMaterial, ai.SelectedCharacter.meshRenderer.sharedMaterial);
    }

    [Fact]
    public void DecisionPointTimingRules()
    {
        PlayerPrefs.SetInt("AiStartValueTaken", 1);
        PlayerPrefs.SetInt("AiPower", 100);
        var stage = new GameObject("Stage");
        // The stage stays inactive until its tween and point are in place.
        stage.SetActive(false);
        var tween = stage.AddComponent<AnimationScript>();
        var data = new AnimationData { transform = stage.transform };
        tween.animations = new List<AnimationData> { data };
        stage.AddComponent<StageScript>().obstacleAnimation = tween;
        var go = Scene.Child(stage, "Point");
        go.AddComponent<BoxCollider>();
        var p = go.AddComponent<AiDecisionPoint>();
        p.properTimeIntervalToMove = new List<Vector2> { new Vector2(0.1f, 0.2f), new Vector2(0.6f, 0.8f) };
        stage.SetActive(true);
        // at moves the tween's clock to time t by setting its offset and re-initialising, then
        // returns the point. hits counts how many of 500 calls return true, for outcomes that are
        // random.
        Func<float, AiDecisionPoint> at = t => { data.timeOffset = t; data.Init(tween, false); return p; };
        Func<Func<bool>, int> hits = f => { int n = 0; for (int i = 0; i < 500; i++) n += f() ? 1 : 0; return n; };

        Assert.True(at(0.7f).IsCurrentTimeProper(0f, false, true));   // the window holding the time
        Assert.False(at(0.81f).IsCurrentTimeProper(0f, false, true)); // instantly: strictly inside
        Assert.True(at(0.81f).IsCurrentTimeProper(2f, false, true));  // speed 2 shifts it by 0.08
        Assert.True(at(0.7f).IsCurrentTimeProper(0f, false, false));
        foreach (var (t, hit) in new[] { (0.48f, false), (0.52f, true), (0.585f, false), (0.7f, false) })
            Assert.Equal(hit, at(t).IsCurrentTimeProper(0f, true, false)); // a mistake lands just outside the nearest window
        Assert.False(at(0.52f).IsCurrentTimeProper(0f, false, false));
        Assert.True(at(0.7f).IsCurrentTimeProper(0f, true, 0.1f));
        // At 0.83, past the end of the last window, a third argument of 0.2 never succeeds in 500
        // tries, while 1 succeeds at least once.
        Assert.Equal(0, hits(() => at(0.83f).IsCurrentTimeProper(0f, false, 0.2f)));
        Assert.NotEqual(0, hits(() => at(0.83f).IsCurrentTimeProper(0f, false, 1f)));
    }

    [Fact]
    public void OpponentsWearNeitherThePlayersShirtNorEachOthers()
    {
        var s = Start();
        // Over twenty rerolls, no opponent wears the player's shirt and the three always wear
        // different ones.
        var shirt = StoreManager.Instance.ShirtInUse();
        for (int i = 0; i < 20; i++)
        {
            var worn = s.ais.ConvertAll(a => a.SelectedCharacter.meshRenderer.sharedMaterial.mainTexture);
            Assert.DoesNotContain(shirt, worn);
            Assert.Equal(3, new HashSet<Texture>(worn).Count);
            s.ais.ForEach(a => a.GenerateRandomSkin());
        }
        s.ais[0].colors = new List<Texture> { shirt }; // no free colour: the pick ends
        // Runs on a task with a two-second limit, so a pick that never ended fails the test
        // instead of hanging it.
        Assert.True(System.Threading.Tasks.Task.Run(s.ais[0].GenerateRandomSkin).Wait(2000));
    }

    [Fact]
    public void OpponentDanceIsOneOfTenAndSkinsAndCharactersComeFromSeason3()
    {
        var ai = Start().ais[0];
        var dances = new HashSet<int>();
        var looks = new HashSet<object>();
        // Before roll 900, no texture from ai.skins and no character id 1 may appear. From roll
        // 900 on the season is 3, and both must show up by the end.
        for (int i = 0; i < 1000; i++)
        {
            ai.GenerateRandomAnimation();
            dances.Add(ai.FinishAnimationId);
            if (i == 900) PlayerPrefs.SetInt("CurrentSeason", 3);
            ai.GenerateRandomSkin();
            ai.GenerateRandomCharType();
            looks.Add(ai.SelectedCharacter.meshRenderer.sharedMaterial.mainTexture);
            looks.Add(ai.SelectedCharacter.characterId);
            Assert.True(i >= 900 || !looks.Overlaps(ai.skins) && !looks.Contains(1), $"roll {i}");
        }
        // The dances picked cover exactly the ids 0 to 9.
        Assert.Equal(Enumerable.Range(0, 10), dances.OrderBy(d => d));
        Assert.Contains(1, looks);
        Assert.True(looks.Overlaps(ai.skins));
    }
}
