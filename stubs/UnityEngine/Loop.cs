// Stand-in for Unity's engine API: the player loop (EngineLoop, stepped by the host or tests one frame at a
// time), MonoBehaviour messages by reflection, Destroy at end of frame, and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The player loop. Per frame: Start (for scripts not yet started), FixedUpdate, Update, Invoke
    /// timers, coroutines, LateUpdate, WaitForEndOfFrame coroutines, then pending Destroys.</summary>
    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> s_DestroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static float s_FixedAccumulator;

        public static int FrameCount { get; private set; }
        public static bool InStep { get; private set; }
        public static bool IsQuitting { get; private set; }

        public static void Step(float deltaTime = 1f / 60f)
        {
            FrameCount++;
            Time.Advance(deltaTime);
            InStep = true;
            try
            {
                AsyncOperation.PollAll();
                foreach (var mb in s_Behaviours.ToArray())
                    if (mb.m_StartPending && !mb.m_Destroyed && mb.isActiveAndEnabled)
                    {
                        mb.m_StartPending = false; mb.m_Started = true;
                        Send(mb, "Start");
                    }
                s_FixedAccumulator += Time.deltaTime;
                // Runs at most 10 FixedUpdate passes per Step and keeps any leftover time in
                // s_FixedAccumulator for later Steps. Unity has no such fixed count; it bounds
                // catch-up through Time.maximumDeltaTime.
                for (int n = 0; Time.fixedDeltaTime > 0 && s_FixedAccumulator >= Time.fixedDeltaTime && n < 10; n++)
                {
                    s_FixedAccumulator -= Time.fixedDeltaTime;
                    Time.s_InFixedStep = true;
                    try { CallAll("FixedUpdate"); } finally { Time.s_InFixedStep = false; }
                }
                CallAll("Update");
                Coroutines.RunInvokes();
                Coroutines.Resume(false);
                CallAll("LateUpdate");
                Coroutines.Resume(true);
                ProcessDestroyQueue();
                Input.EndFrame();
            }
            finally { InStep = false; }
        }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int steps = Math.Max(1, (int)Math.Ceiling(seconds / deltaTime - 1e-4));
            for (int i = 0; i < steps; i++) Step(deltaTime);
        }

        /// <summary>Sends OnApplicationQuit to every script, raises Application.quitting and saves PlayerPrefs.</summary>
        public static void Quit()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            foreach (var mb in s_Behaviours.ToArray()) if (!mb.m_Destroyed && mb.m_Awoken) Send(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            PlayerPrefs.Save();
        }

        /// <summary>For tests: destroys every object (with OnDisable/OnDestroy), clears coroutines, pending destroys,
        /// Time, Input, Screen size and the engine's static registries. PlayerPrefs are re-read from their file on next use.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_All.ToArray()) if (!go.m_Destroyed && go.transform.parent == null) DestroyNow(go);
            GameObject.s_All.Clear(); s_Behaviours.Clear(); s_DestroyQueue.Clear();
            Coroutines.Reset(); AsyncOperation.s_Pending.Clear();
            FrameCount = 0; s_FixedAccumulator = 0; IsQuitting = false;
            Time.Reset(); Input.Reset(); PlayerPrefs.Reset(); AssetBundle.UnloadAllAssetBundles(false);
            EventSystems.EventSystem.current = null;
            Application.Reset(); Screen.width = 1920; Screen.height = 1080; Debug.unityLogger.logEnabled = true;
        }

        static void CallAll(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) Send(mb, message);
        }

        internal static void Register(MonoBehaviour mb)
        {
            s_Behaviours.Add(mb); mb.m_Registered = true;
            if (mb.gameObject.activeInHierarchy) Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true; mb.m_StartPending = true;
                Send(mb, "Awake");
                if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabled && !mb.m_OnEnableSent) { mb.m_OnEnableSent = true; Send(mb, "OnEnable"); }
        }

        static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
        {
            if (mb.m_OnEnableSent) { mb.m_OnEnableSent = false; Send(mb, "OnDisable"); }
            if (stopCoroutines) Coroutines.StopAll(mb);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.enabled) Activate(mb); else Deactivate(mb, false);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var g in Affected(go).ToList())
                foreach (var mb in g.m_Components.OfType<MonoBehaviour>().ToArray())
                    if (!mb.m_Destroyed && mb.m_Registered)
                    {
                        if (nowActive) { if (g.activeInHierarchy) Activate(mb); }
                        else Deactivate(mb, true);
                    }
        }

        static IEnumerable<GameObject> Affected(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.m_Children.ToArray())
                if (c.gameObject.activeSelf) foreach (var g in Affected(c.gameObject)) yield return g;
        }

        internal static void QueueDestroy(Object obj, float t) => s_DestroyQueue.Add((obj, Time.time + t));

        static void ProcessDestroyQueue()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = s_DestroyQueue.Where(e => e.at <= Time.time + 1e-6f).ToList();
                if (due.Count == 0) return;
                foreach (var e in due) s_DestroyQueue.Remove(e);
                foreach (var e in due) DestroyNow(e.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = go.SelfAndDescendants(true).ToList();
                    foreach (var g in all) foreach (var mb in g.m_Components.OfType<MonoBehaviour>().ToArray()) Deactivate(mb, true);
                    foreach (var g in all) foreach (var mb in g.m_Components.OfType<MonoBehaviour>().ToArray()) if (mb.m_Awoken && !mb.m_Destroyed) Send(mb, "OnDestroy");
                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    go.transform.m_Parent = null;
                    foreach (var g in all)
                    {
                        foreach (var c in g.m_Components) { c.m_Destroyed = true; if (c is MonoBehaviour mb) { s_Behaviours.Remove(mb); mb.m_Registered = false; Coroutines.StopAll(mb); Coroutines.CancelInvoke(mb, null); } }
                        g.m_Destroyed = true;
                        GameObject.s_All.Remove(g);
                    }
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        Deactivate(m, true);
                        if (m.m_Awoken) Send(m, "OnDestroy");
                        s_Behaviours.Remove(m); m.m_Registered = false; Coroutines.CancelInvoke(m, null);
                    }
                    c.m_Destroyed = true;
                    c.gameObject?.m_Components.Remove(c);
                    break;
                default:
                    if (obj is ScriptableObject) { SendMessageTo(obj, "OnDisable"); SendMessageTo(obj, "OnDestroy"); }
                    obj.m_Destroyed = true;
                    break;
            }
        }

        /// <summary>Finds a method by name with the given parameter count on the type or its bases, private ones too.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_Methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount && !x.IsGenericMethodDefinition);
            return s_Methods[key] = m;
        }

        /// <summary>Calls a message on one object; an exception it throws is logged and the caller goes on.</summary>
        internal static void Send(MonoBehaviour mb, string message) => SendMessageTo(mb, message);

        internal static void SendMessageTo(object target, string message, object arg = null)
        {
            var t = target.GetType();
            MethodInfo m = null;
            if (arg != null) m = FindMethod(t, message, 1);
            if (m == null) { m = FindMethod(t, message, 0); arg = null; }
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, arg != null ? new[] { arg } : null);
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogUncaught(e.InnerException ?? e); }
        }

        /// <summary>Sends a message taking a bool (OnApplicationFocus/OnApplicationPause) to every live script.</summary>
        public static void Broadcast(string message, object arg = null)
        {
            foreach (var mb in s_Behaviours.ToArray()) if (!mb.m_Destroyed && mb.m_Awoken) SendMessageTo(mb, message, arg);
        }
    }

    public static class Time
    {
        static float s_DeltaTime;
        internal static bool s_InFixedStep;
        /// <summary>The frame's time step (fixedDeltaTime inside FixedUpdate).</summary>
        public static float deltaTime { get => s_InFixedStep ? fixedDeltaTime : s_DeltaTime; private set => s_DeltaTime = value; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Advances only by the dt values passed to EngineLoop.Step. In Unity it reads real elapsed
        /// time.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// Returns time, so it never restarts. In Unity it counts from when the last scene finished
        /// loading.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        /// <summary>
        /// Returns the frame's time here. In Unity it is the time at which the latest FixedUpdate
        /// step began.
        /// </summary>
        public static float fixedTime => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Equals deltaTime here, with no smoothing. Unity averages recent frame times.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount => EngineLoop.FrameCount;
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = Math.Min(dt, maximumDeltaTime) * timeScale; time += deltaTime;
        }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = 0; fixedDeltaTime = 0.02f; timeScale = 1f; }
    }
}
