// Tests of the framework parts (FENLEREN), run on the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using FENLEREN;
using FENLEREN.AssetBundles;
using FENLEREN.Core;
using FENLEREN.Debugging;
using FENLEREN.GDPR;
using FENLEREN.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Joins the Engine collection with the other engine tests, which share one global engine state.
/// </summary>
[Collection("Engine")]
public class FenlerenTests : EngineTest
{
    /// <summary>
    /// Two probe types are used because Singleton keeps one instance per type argument: one is
    /// placed in the scene beforehand and the other never is.
    /// </summary>
    public class SceneProbe : Singleton<SceneProbe> { }
    public class LazyProbe : Singleton<LazyProbe> { }

    /// <summary>
    /// Instance must return a component already in the scene, through both the derived and the
    /// generic name. When none exists it must create one and return that same object on later
    /// calls.
    /// </summary>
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

    /// <summary>
    /// A delayed call fires once after its delay in game time. It does not fire when its owner
    /// object is destroyed first, or after GlobalStopAllCoroutines.
    /// </summary>
    [Fact]
    public void CoroutineExecutorRunsDelayedCallsAndStopsThemAll()
    {
        int calls = 0;
        CoroutineExecutor.Instance.DelayedExecute(() => calls++, 0.5f);
        // After 0.3 s the 0.5 s delay has not passed. The next 0.3 s brings the total to 0.6 s,
        // past the delay, so calls becomes 1.
        EngineLoop.Run(0.3f);
        Assert.Equal(0, calls);
        EngineLoop.Run(0.3f);
        Assert.Equal(1, calls);

        var owner = new GameObject("Owner");
        CoroutineExecutor.Instance.DelayedExecute(() => calls++, 0.2f, owner);
        // Destroying the owner before its 0.2 s delay cancels the call, so calls stays at 1.
        UnityEngine.Object.Destroy(owner);
        EngineLoop.Run(0.5f);
        Assert.Equal(1, calls);

        CoroutineExecutor.Instance.DelayedExecute(() => calls++, 0.2f);
        CoroutineExecutor.Instance.GlobalStopAllCoroutines();
        EngineLoop.Run(0.5f);
        Assert.Equal(1, calls);
    }

    /// <summary>
    /// A missing bundle folder gives null. A loaded bundle is shared across tags and stays cached
    /// while any of its tags is still loaded. A forced reload replaces the cached object.
    /// </summary>
    [Fact]
    public void AssetBundleManagerCachesBundlesUntilTheirTagsAreUnloaded()
    {
        // The bundle is a folder under streamingAssetsPath, and the Guid keeps its name apart from
        // any other run's folder.
        string name = "fenleren_test_" + Guid.NewGuid().ToString("N");
        string folder = Path.Combine(Application.streamingAssetsPath, name);
        Directory.CreateDirectory(folder);
        try
        {
            AssetBundleManager manager = AssetBundleManager.Instance;
            Assert.Null(manager.LoadBundle(name + "_absent", "ingame"));

            AssetBundle first = manager.LoadBundle(name, "ingame");
            Assert.NotNull(first);
            // Loading under a second tag returns the cached bundle instead of a new one.
            Assert.Same(first, manager.LoadBundle(name, "frontend"));

            manager.UnloadBundlesWithTag("ingame");
            // After ingame is unloaded the frontend tag still holds the bundle, so this load
            // returns the same object.
            Assert.Same(first, manager.LoadBundle(name));
            manager.UnloadBundlesWithTag("frontend");
            Assert.Same(first, manager.LoadBundle(name, "ingame"));

            // The third argument forces a new bundle object even though one is cached.
            var reloaded = manager.LoadBundle(name, "ingame", true);
            Assert.NotSame(first, reloaded);
            manager.UnloadBundlesWithTag("ingame");
            // Unloading ingame, the reloaded bundle's only tag, drops it, so the next load builds
            // another object.
            Assert.NotSame(reloaded, manager.LoadBundle(name, "ingame"));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// A listener registered with an enum value is reached by sending the value's name as a string.
    /// An event with no listener reaches neither list entry.
    /// </summary>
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

    /// <summary>
    /// Checks the log line format: type, the tag in brackets, then the formatted text. Also checks
    /// that a bug report writes both the file added by a pre-send listener and the tracking log
    /// under the session folder.
    /// </summary>
    [Fact]
    public void LoggerTagsLinesAndDebugFilesGoUnderTheSession()
    {
        var lines = new List<string>();
        // Each line is recorded as log type, a space and the message, the form the asserts below
        // expect.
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

        // Registered as a pre-send listener, so the game file is written while SendBugReport runs.
        Action dump = () => FENLEREN.Debugging.Utils.AppendToFile(DebugSystem.SessionId, "game.json", "{}", EDebugFileTypes.GameData);
        DebugSystem.OnPreSendBugReport += dump;
        try
        {
            DebugSystem.Instance.Tracking.LogEvent("Starting game");
            DebugSystem.SendBugReport();
        }
        finally
        {
            // Removing the listener in finally keeps the static event from holding it if the
            // report throws.
            DebugSystem.OnPreSendBugReport -= dump;
        }
        // Debug files live under persistentDataPath, which is this test's folder, then DebugFiles,
        // the session id and a folder per file type.
        string session = Path.Combine(m_Dir, "DebugFiles", DebugSystem.SessionId);
        Assert.Equal("{}", File.ReadAllText(Path.Combine(session, "GameData", "game.json")));
        // Only the end of the tracking file is checked: the event text followed by a newline.
        Assert.EndsWith(" Starting game\n", File.ReadAllText(Path.Combine(session, "TrackFile", "track.txt")));
    }

    /// <summary>
    /// LoadResource joins the folder prefix and file name under Assets/Battleship/Resources and
    /// loads the asset through AssetBundleManager with the given tag. It gives null when the bundle
    /// is missing.
    /// </summary>
    [Fact]
    public void ResourceManagerLoadsThroughTheBundleManager()
    {
        string name = "fenleren_test_" + Guid.NewGuid().ToString("N");
        string folder = Path.Combine(Application.streamingAssetsPath, name);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Classic.bytes"), "arena");
        try
        {
            TextAsset arena = Battleship.UI.ResourceManager.LoadResource<TextAsset>("Classic.bytes", "Arena/", name, "ingame");
            Assert.Equal("arena", arena.text);
            // As a worked case, Arena/ and Classic.bytes give
            // Assets/Battleship/Resources/Arena/Classic.bytes inside the bundle.
            Assert.True(AssetBundleManager.Instance.LoadBundle(name).Contains("Assets/Battleship/Resources/Arena/Classic.bytes"));
            Assert.Null(Battleship.UI.ResourceManager.LoadResource<Sprite>("X.png", "Textures/", name + "_absent", "ingame"));
            // Unloading the tag leaves no cached bundle behind for a folder that is about to be
            // deleted.
            AssetBundleManager.Instance.UnloadBundlesWithTag("ingame");
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// SetUserConsent stores 1 or 0 under user_consent and selects the credential pair of the
    /// matching name. SetParentNeed stores user_underage.
    /// </summary>
    [Fact]
    public void GDPRControllerKeepsConsentInTheLaunchKeys()
    {
        // The same credentials as the GS/BattleshipGamesparksSettings resource.
        Battleship.GameSparks.BattleshipGamesparksSettings.Instance.AddCredentials(new Battleship.GameSparks.BattleshipGamesparksSettings.SGSCredentials("consent", "consent-api-secret"));
        Battleship.GameSparks.BattleshipGamesparksSettings.Instance.AddCredentials(new Battleship.GameSparks.BattleshipGamesparksSettings.SGSCredentials("no_consent", "no-consent-api-secret"));
        var changes = new List<bool>();
        GDPRController.Instance.UpdateUserConsentEvent += changes.Add;

        GDPRController.Instance.SetUserConsent(true);
        // The repeated true call adds no second event, as the final list of two changes shows.
        GDPRController.Instance.SetUserConsent(true);
        // The default of 0 makes a missing key fail this check; the 1 below does the same for the
        // stored 0.
        Assert.Equal(1, PlayerPrefs.GetInt("user_consent", 0));
        Assert.True(GDPRController.Instance.userConsent);
        Assert.Equal("consent", GDPRController.Instance.credentialsName);
        Assert.Equal("consent-api-secret", GDPRController.Instance.credentialsSecret);

        GDPRController.Instance.SetUserConsent(false);
        Assert.Equal(0, PlayerPrefs.GetInt("user_consent", 1));
        Assert.Equal("no_consent", GDPRController.Instance.credentialsName);
        Assert.Equal(new[] { true, false }, changes.ToArray());

        Assert.False(GDPRController.Instance.needParentConsent);
        GDPRController.Instance.SetParentNeed(true);
        Assert.Equal(1, PlayerPrefs.GetInt("user_underage", 0));
        Assert.True(GDPRController.Instance.needParentConsent);
    }

    /// <summary>
    /// Fifty questions are built so more than one generated question is checked, each through the
    /// labels passed by ref.
    /// </summary>
    [Fact]
    public void ParentChallengeQuestionFillsTheLabels()
    {
        TextMeshProUGUI correct = new GameObject("Correct").AddComponent<TextMeshProUGUI>();
        TextMeshProUGUI incorrect = new GameObject("Incorrect").AddComponent<TextMeshProUGUI>();
        TextMeshProUGUI challenge = new GameObject("Challenge").AddComponent<TextMeshProUGUI>();
        for (int i = 0; i < 50; i++)
        {
            new GDPRController.QuestionsAndAnswer(ref correct, ref incorrect, ref challenge);
            // The challenge must be three space-separated words, a factor, a sign and a factor.
            // The product of words 0 and 2 must equal the correct label.
            string[] parts = challenge.text.Split(' ');
            Assert.Equal((int.Parse(parts[0]) * int.Parse(parts[2])).ToString(), correct.text);
            Assert.NotEqual(correct.text, incorrect.text);
        }
    }

    /// <summary>
    /// Every key reaches OnKeyPressed. Digits append to InputValue and -1 empties it, so 1 then 7
    /// gives 17, and -1 then gives an empty string.
    /// </summary>
    [Fact]
    public void KeypadBuildsTheValueAndClearsOnMinusOne()
    {
        Keypad keypad = new GameObject("Keypad").AddComponent<Keypad>();
        var keys = new List<string>();
        keypad.OnKeyPressed = keys.Add;
        keypad.PressKey("1");
        keypad.PressKey("7");
        Assert.Equal("17", keypad.InputValue);
        keypad.PressKey("-1");
        Assert.Equal("", keypad.InputValue);
        Assert.Equal(new[] { "1", "7", "-1" }, keys.ToArray());
    }

    /// <summary>
    /// With consent already stored, the splash's end step must mark the consent controller done
    /// without asking and leave the stored consent at 1.
    /// </summary>
    [Fact]
    public void SplashScreenSkipsConsentWhenItIsStored()
    {
        PlayerPrefs.SetInt("user_consent", 1);
        GDPRPopupController gdpr = new GameObject("GDPR").AddComponent<GDPRPopupController>();
        Assert.True(gdpr.UserConsent);

        var splash = new GameObject("Splash");
        // The splash object stays inactive while its private fields are set by reflection, so it
        // does not wake before the loading image and name are in place.
        splash.SetActive(false);
        Battleship.SplashScreen screen = splash.AddComponent<Battleship.SplashScreen>();
        typeof(Battleship.SplashScreen).GetField("m_LoadingScreen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(screen, new GameObject("Loading").AddComponent<Image>());
        typeof(Battleship.SplashScreen).GetField("m_LoadingScreenName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(screen, "Loading");
        typeof(Battleship.SplashScreen).GetMethod("_AfterAllSplashes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(screen, null);

        Assert.True(GDPRPopupController.Instance.Done);
        Assert.Equal(1, PlayerPrefs.GetInt("user_consent", 0));
    }

    [Fact]
    public void DebugFunctionsAreListedAndRunByName()
    {
        // Both names must appear among the debug functions listed by GetDebugFunctions.
        Assert.Contains(DebugSystem.GetDebugFunctions(), m => m.Name == "SaveUser");
        Assert.Contains(DebugSystem.GetDebugFunctions(), m => m.Name == "GiveEnergyCheat");

        var flag = typeof(Battleship.GameLogic.Player.States.HSingleShotState).GetField("s_RequireMouseOverCell", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        // The starting value is read instead of assumed, since a static flag keeps its value
        // across tests in the process. Two toggles must restore it.
        bool before = (bool)flag.GetValue(null);
        DebugSystem.ExecuteDebugFunction("ToogleSingleShotMouseOverCellRequired");
        Assert.Equal(!before, (bool)flag.GetValue(null));
        DebugSystem.ExecuteDebugFunction("ToogleSingleShotMouseOverCellRequired");
        Assert.Equal(before, (bool)flag.GetValue(null));
    }
}
