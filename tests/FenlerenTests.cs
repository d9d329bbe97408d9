// Tests of the framework parts written for issue 6 (FENLEREN), run on the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using FENLEREN;
using FENLEREN.AssetBundles;
using FENLEREN.Core;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class FenlerenTests : IDisposable
{
    public class SceneProbe : Singleton<SceneProbe> { }
    public class LazyProbe : Singleton<LazyProbe> { }

    readonly string m_Dir;

    public FenlerenTests()
    {
        EngineLoop.Reset();
        m_Dir = Path.Combine(Path.GetTempPath(), "fenleren-tests-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = m_Dir;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(m_Dir)) Directory.Delete(m_Dir, true);
    }

    [Fact]
    public void SingletonFindsTheSceneObjectOrCreatesOne()
    {
        var placed = new GameObject("Placed").AddComponent<SceneProbe>();
        Assert.Same(placed, SceneProbe.Instance);
        Assert.Same(placed, Singleton<SceneProbe>.Instance);

        LazyProbe created = LazyProbe.Instance;
        Assert.NotNull(created);
        Assert.Same(created, LazyProbe.Instance);
    }

    [Fact]
    public void PlayerPrefsWrapperUsesTheKeysAsGiven()
    {
        PlayerPrefsWrapper.SetInt("user_consent", 1);
        PlayerPrefsWrapper.SetString("langCode", "fr");
        Assert.Equal(1, PlayerPrefs.GetInt("user_consent", 0));
        Assert.Equal("fr", PlayerPrefs.GetString("langCode", null));
        Assert.True(PlayerPrefsWrapper.HasKey("user_consent"));
        PlayerPrefsWrapper.DeleteKey("user_consent");
        Assert.False(PlayerPrefs.HasKey("user_consent"));
        Assert.Equal(7, PlayerPrefsWrapper.GetInt("user_consent", 7));

        PlayerPrefsSerializer.Save("goods", new List<string> { "a", "b" });
        Assert.Equal(new List<string> { "a", "b" }, PlayerPrefsSerializer.Load<List<string>>("goods"));
        Assert.Null(PlayerPrefsSerializer.Load<List<string>>("missing"));
    }

    [Fact]
    public void CoroutineExecutorRunsDelayedCallsAndStopsThemAll()
    {
        int calls = 0;
        CoroutineExecutor.Instance.DelayedExecute(() => calls++, 0.5f);
        EngineLoop.Run(0.3f);
        Assert.Equal(0, calls);
        EngineLoop.Run(0.3f);
        Assert.Equal(1, calls);

        var owner = new GameObject("Owner");
        CoroutineExecutor.Instance.DelayedExecute(() => calls++, 0.2f, owner);
        UnityEngine.Object.Destroy(owner);
        EngineLoop.Run(0.5f);
        Assert.Equal(1, calls);

        CoroutineExecutor.Instance.DelayedExecute(() => calls++, 0.2f);
        CoroutineExecutor.Instance.GlobalStopAllCoroutines();
        EngineLoop.Run(0.5f);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void AssetBundleManagerCachesBundlesUntilTheirTagsAreUnloaded()
    {
        string name = "fenleren_test_" + Guid.NewGuid().ToString("N");
        string folder = Path.Combine(Application.streamingAssetsPath, name);
        Directory.CreateDirectory(folder);
        try
        {
            AssetBundleManager manager = AssetBundleManager.Instance;
            Assert.Null(manager.LoadBundle(name + "_absent", "ingame"));

            AssetBundle first = manager.LoadBundle(name, "ingame");
            Assert.NotNull(first);
            Assert.Same(first, manager.LoadBundle(name, "frontend"));

            manager.UnloadBundlesWithTag("ingame");
            Assert.Same(first, manager.LoadBundle(name));
            manager.UnloadBundlesWithTag("frontend");
            Assert.Same(first, manager.LoadBundle(name, "ingame"));

            var reloaded = manager.LoadBundle(name, "ingame", true);
            Assert.NotSame(first, reloaded);
            manager.UnloadBundlesWithTag("ingame");
            Assert.NotSame(reloaded, manager.LoadBundle(name, "ingame"));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void EventManagerCallsListenersByNameAndEnumName()
    {
        var got = new List<object>();
        EventManager.Instance.RegisterListener("ConnectionUpdate", o => got.Add(o));
        EventManager.Instance.RegisterListener(DayOfWeek.Monday, o => got.Add("enum:" + o));
        EventManager.Instance.SendEvent("ConnectionUpdate", true);
        EventManager.Instance.SendEvent("Monday", 3);
        EventManager.Instance.SendEvent("Nobody");
        Assert.Equal(new object[] { true, "enum:3" }, got.ToArray());
    }

    [Fact]
    public void LoggerTagsLinesAndDebugFilesGoUnderTheSession()
    {
        var lines = new List<string>();
        Application.LogCallback cb = (m, s, t) => lines.Add(t + " " + m);
        Application.logMessageReceived += cb;
        try
        {
            M.Init("devhost.example");
            M.LogWarningF("GS.GSChallengeActions", "Callbacks already set up for player {0}", "p1");
            M.LogErrorF("UI.MenuManager", new GameObject("Menu"), "{0} cannot be closed", "Menu");
        }
        finally
        {
            Application.logMessageReceived -= cb;
        }
        Assert.Contains("Warning [GS.GSChallengeActions] Callbacks already set up for player p1", lines);
        Assert.Contains("Error [UI.MenuManager] Menu cannot be closed", lines);

        Action dump = () => FENLEREN.Debugging.Utils.AppendToFile(DebugSystem.SessionId, "game.json", "{}", EDebugFileTypes.GameData);
        DebugSystem.OnPreSendBugReport += dump;
        try
        {
            DebugSystem.Instance.Tracking.LogEvent("Starting game");
            DebugSystem.SendBugReport();
        }
        finally
        {
            DebugSystem.OnPreSendBugReport -= dump;
        }
        string session = Path.Combine(m_Dir, "DebugFiles", DebugSystem.SessionId);
        Assert.Equal("{}", File.ReadAllText(Path.Combine(session, "GameData", "game.json")));
        Assert.EndsWith(" Starting game\n", File.ReadAllText(Path.Combine(session, "TrackFile", "track.txt")));
    }
}
