// Stand-in for Unity's engine API: Debug (to the console), Application, Screen, Input, Cursor, PlayerPrefs
// (kept in a file), TouchScreenKeyboard, Ping, the attributes and small enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
    }

    public static class Debug
    {
        sealed class Logger : ILogger
        {
            public bool logEnabled { get; set; } = true;
            public LogType filterLogType { get; set; } = LogType.Log;
            public void Log(LogType logType, object message) => Write(logType, message?.ToString(), null);
        }
        public static ILogger unityLogger { get; } = new Logger();
        public static bool isDebugBuild => true;

        static void Write(LogType type, string msg, string stack, bool uncaught = false)
        {
            // This stub checks only logEnabled and never consults filterLogType, so every type is
            // written; Unity's logger also drops messages of a type less severe than
            // filterLogType.
            if (!unityLogger.logEnabled && !uncaught) return;
            msg = msg ?? "Null";
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : type == LogType.Exception ? "[Exception] " : "[Error] ";
            Console.WriteLine(prefix + msg);
            Application.RaiseLog(msg, stack ?? "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString(), null);
        /// <summary>
        /// The context object is dropped here, while Unity uses it to link the console entry to
        /// that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString(), null);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message?.ToString(), null);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString(), exception?.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>An exception a script let escape from a call of the engine's (message, coroutine, callback):
        /// the engine logs it itself, so unityLogger.logEnabled doesn't silence it.</summary>
        internal static void LogUncaught(Exception exception) => Write(LogType.Exception, exception?.ToString(), exception?.StackTrace, true);
        public static void LogAssertion(object message) => Write(LogType.Assert, message?.ToString(), null);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString(), null); }
        /// <summary>
        /// Both DrawLine and DrawRay draw nothing in this stub; in Unity they draw gizmo lines in
        /// the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        /// <summary>
        /// Does nothing here, while Unity pauses the editor's play mode when it is called.
        /// </summary>
        public static void Break() { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, Switch = 32 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Portuguese = 28, Russian = 30, Spanish = 34, Unknown = 42 }

    public static class Application
    {
        static string s_PersistentDataPath;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Action<bool> focusChanged;

        /// <summary>&lt;base directory&gt;/StreamingAssets (the build copies 001_Battleship/StreamingAssets there).</summary>
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>&lt;base directory&gt;/PersistentData unless set (tests may point it at their own folder).
        /// Created on first use.</summary>
        public static string persistentDataPath
        {
            get { var p = s_PersistentDataPath ?? Path.Combine(AppContext.BaseDirectory, "PersistentData"); Directory.CreateDirectory(p); return p; }
            // Unity's persistentDataPath is read-only. Here it can be set, and setting it drops
            // the cached PlayerPrefs so the next access reads PlayerPrefs.json from the new
            // folder.
            set { s_PersistentDataPath = value; PlayerPrefs.Reset(); }
        }
        public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "Cache"); Directory.CreateDirectory(p); return p; } }
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static bool isFocused { get; set; } = true;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string identifier { get; set; } = "com.studio.game";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "Studio";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2018.4";
        /// <summary>Settable by tests; ReachableViaLocalAreaNetwork by default.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>URLs opened; nothing is launched.</summary>
        public static readonly List<string> openedURLs = new List<string>();
        public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("Application.OpenURL: " + url); }
        public static bool quitRequested { get; private set; }
        public static void Quit() { quitRequested = true; EngineLoop.Quit(); }
        /// <summary>
        /// The exit code is ignored in this stub; Unity passes it on as the process exit code on
        /// platforms that support it.
        /// </summary>
        public static void Quit(int exitCode) => Quit();
        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void Reset() { quitRequested = false; openedURLs.Clear(); isFocused = true; }
        internal static void RaiseLog(string msg, string stack, LogType type)
        {
            logMessageReceived?.Invoke(msg, stack, type);
            logMessageReceivedThreaded?.Invoke(msg, stack, type);
        }
        internal static void RaiseFocus(bool f) { isFocused = f; focusChanged?.Invoke(f); }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    /// <summary>Screen values; the host and tests set width/height directly.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// The refresh rate is always 60 here, whatever is set, unlike Unity, which reports the
        /// display's actual rate.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        /// <summary>
        /// The refresh rate argument is ignored in this stub, unlike Unity, which requests it from
        /// the display.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int refreshRate) => SetResolution(w, h, full);
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
    public enum CursorLockMode { None, Locked, Confined }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3,
    }

    /// <summary>Input state set by the host or tests (SetKey, SetMouseButton, mousePosition, SetTouches);
    /// Down/Up are true in the first frame after a change (until the end of that frame's step).</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_PrevKeys = new HashSet<KeyCode>();
        static readonly bool[] s_Mouse = new bool[3], s_PrevMouse = new bool[3];
        static Touch[] s_Touches = new Touch[0];
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static bool mousePresent { get; set; } = true;
        public static bool touchSupported { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static string inputString { get; set; } = "";
        public static Vector2 mouseScrollDelta { get; set; }

        public static void SetKey(KeyCode key, bool down) { if (down) s_Keys.Add(key); else s_Keys.Remove(key); }
        public static void SetMouseButton(int button, bool down) => s_Mouse[button] = down;
        public static void SetTouches(params Touch[] touches) => s_Touches = touches ?? new Touch[0];
        public static void SetAxis(string axis, float value) => s_Axes[axis] = value;

        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key) && !s_PrevKeys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Keys.Contains(key) && s_PrevKeys.Contains(key);
        /// <summary>
        /// Names are parsed as KeyCode enum names, case-insensitively, and an unknown name gives
        /// false. Unity takes its own key names such as "left shift" and throws ArgumentException
        /// for a name it doesn't know.
        /// </summary>
        public static bool GetKey(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKey(k);
        public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyUp(k);
        public static bool anyKey => s_Keys.Count > 0 || s_Mouse.Any(b => b);
        public static bool anyKeyDown => s_Keys.Except(s_PrevKeys).Any() || Enumerable.Range(0, 3).Any(GetMouseButtonDown);
        public static bool GetMouseButton(int b) => s_Mouse[b];
        public static bool GetMouseButtonDown(int b) => s_Mouse[b] && !s_PrevMouse[b];
        public static bool GetMouseButtonUp(int b) => !s_Mouse[b] && s_PrevMouse[b];
        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => s_Touches;
        public static Touch GetTouch(int index) => s_Touches[index];
        public static float GetAxis(string axis) => s_Axes.TryGetValue(axis, out var v) ? v : 0f;
        /// <summary>
        /// Identical to GetAxis in this stub, because values set with SetAxis are never smoothed;
        /// in Unity, GetAxis is smoothed for keyboard and joystick input and GetAxisRaw is not.
        /// </summary>
        public static float GetAxisRaw(string axis) => GetAxis(axis);
        public static bool GetButton(string button) => GetAxis(button) != 0;
        /// <summary>
        /// GetButtonDown and GetButtonUp always return false here, while Unity reports the frame in
        /// which a virtual button was pressed or released.
        /// </summary>
        public static bool GetButtonDown(string button) => false;
        public static bool GetButtonUp(string button) => false;

        internal static void EndFrame()
        {
            s_PrevKeys.Clear(); s_PrevKeys.UnionWith(s_Keys);
            Array.Copy(s_Mouse, s_PrevMouse, 3);
        }
        internal static void Reset()
        {
            s_Keys.Clear(); s_PrevKeys.Clear(); Array.Clear(s_Mouse, 0, 3); Array.Clear(s_PrevMouse, 0, 3);
            s_Touches = new Touch[0]; s_Axes.Clear(); mousePosition = Vector3.zero; inputString = "";
        }
    }

    /// <summary>Values live in memory (visible at once) and are written to &lt;persistentDataPath&gt;/PlayerPrefs.json
    /// by Save() and at quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    var j = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(FilePath));
                    foreach (var p in j.Properties())
                        s_Values[p.Name] = p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Integer ? (object)(int)p.Value
                            : p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Float ? (object)(float)p.Value : (string)p.Value;
                }
                return s_Values;
            }
        }
        internal static void Reset() => s_Values = null;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();
        /// <summary>
        /// Saving writes nothing until some PlayerPrefs call has loaded the values into memory.
        /// Unity keeps PlayerPrefs in a platform store such as the registry or a plist rather than
        /// in a JSON file.
        /// </summary>
        public static void Save()
        {
            if (s_Values == null) return;
            var j = new Newtonsoft.Json.Linq.JObject();
            foreach (var kv in s_Values) j[kv.Key] = Newtonsoft.Json.Linq.JToken.FromObject(kv.Value);
            File.WriteAllText(FilePath, j.ToString());
        }
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    /// <summary>An on-screen keyboard that never shows: tests may set text/status on the instance Open returns.</summary>
    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }
        public static bool isSupported => false;
        public static bool visible { get; private set; }
        public static bool hideInput { get; set; }
        public string text { get; set; }
        public Status status { get; set; } = Status.Visible;
        public bool active { get; set; } = true;
        public bool done => status == Status.Done;
        public bool wasCanceled => status == Status.Canceled;
        public bool canSetSelection => true;
        public RangeInt selection { get; set; }
        /// <summary>
        /// Opening a keyboard doesn't set the static visible property here, so it stays false;
        /// Unity shows a keyboard on supported devices.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
            => new TouchScreenKeyboard { text = text };
    }

    /// <summary>An ICMP ping run in the background (no fixed addresses: the caller gives the host).</summary>
    public sealed class Ping
    {
        volatile bool m_Done; volatile int m_Time = -1;
        /// <summary>Only the own machine (a loopback address) is really pinged; nothing goes out on the network, so
        /// any other address, like one that doesn't answer, leaves isDone false.</summary>
        public Ping(string address)
        {
            if (!System.Net.IPAddress.TryParse(address, out var ip) || !System.Net.IPAddress.IsLoopback(ip)) return;
            System.Threading.Tasks.Task.Run(() =>
            {
                try { using (var p = new System.Net.NetworkInformation.Ping()) { var r = p.Send(address, 2000); if (r.Status == IPStatus.Success) { m_Time = (int)r.RoundtripTime; m_Done = true; } } }
                catch (Exception) { }
            });
        }
        public bool isDone => m_Done;
        public int time => m_Time;
        public void DestroyPing() { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    // Attributes: no restrictive AttributeUsage (SerializeField is also put on indexers and a class in the code).
    [AttributeUsage(AttributeTargets.All)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.All)] public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.All)] public class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.All)] public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.All)] public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.All)] public class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required types are only stored in this stub, while Unity adds the missing components
        /// to a GameObject when a component carrying this attribute is added.
        /// </summary>
        internal readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
    [AttributeUsage(AttributeTargets.All)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { oldName_ = oldName; } readonly string oldName_; public string oldName => oldName_; }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogAssertion(message ?? "Assertion failed"); }
        public static void IsFalse(bool condition, string message = null) => IsTrue(!condition, message);
        public static void IsNotNull(object value, string message = null) => IsTrue(value != null && !(value is Object o && !o), message);
        public static void IsNull(object value, string message = null) => IsTrue(value == null || (value is Object o && !o), message);
        public static void AreEqual<T>(T expected, T actual, string message = null) => IsTrue(Equals(expected, actual), message);
    }
}

namespace UnityEngine.SocialPlatforms { public interface ILocalUser { } }
namespace UnityEngine.SocialPlatforms.GameCenter { public static class GameCenterPlatform { public static void ShowDefaultAchievementCompletionBanner(bool value) { } } }
