// Stand-in for UnityEngine (Unity engine): engine services - Time (advanced only by EngineLoop.Tick),
// PlayerPrefs (kept per device), Debug (to the console), Application, Screen, Input (nothing pressed),
// SystemInfo, QualitySettings, Resources (blank placeholders) and small platform statics.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Here this grows only by the frame lengths given to Advance, unlike Unity, where it
        /// follows the wall clock.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get { return scale; } set { scale = value; } }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * scale;
            time += deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
        }

        internal static void Clear()
        {
            scale = 1f;
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
        }
    }

    /// <summary>
    /// Kept in memory, read from prefs.json in Application.persistentDataPath (the device's folder)
    /// at first use and written there by Save and when the application quits, as a phone keeps them
    /// between launches.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static bool loaded;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

        /// <summary>Reads the device's file once (whole numbers as ints, the others as floats); call under the lock.</summary>
        static void Load()
        {
            if (loaded) return;
            loaded = true;
            if (!File.Exists(FilePath)) return;
            foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)))
                values[pair.Key] = pair.Value is long ? (int)(long)pair.Value : pair.Value is double ? (float)(double)pair.Value : pair.Value;
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (values)
            {
                Load();
                object v;
                return values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
            }
        }

        static void Set(string key, object value) { lock (values) { Load(); values[key] = value; } }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static bool HasKey(string key) { lock (values) { Load(); return values.ContainsKey(key); } }
        public static void DeleteKey(string key) { lock (values) { Load(); values.Remove(key); } }
        public static void DeleteAll() { lock (values) { loaded = true; values.Clear(); } }
        public static void Save() { lock (values) { Load(); File.WriteAllText(FilePath, JsonConvert.SerializeObject(values)); } }

        /// <summary>Forgets what is in memory, as the end of the process does; the next use reads the device's file.</summary>
        internal static void Unload() { lock (values) { loaded = false; values.Clear(); } }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>One console line per message: plain for Log, "Warning: "/"Error: "/"Exception: " before the others.</summary>
    public static class Debug
    {
        static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Error ? "Error: " : type == LogType.Exception ? "Exception: " : "";
            Console.WriteLine(prefix + message);
            Application.Report(message, stackTrace, type);
        }

        public static void Log(object message) { Write(LogType.Log, Convert.ToString(message), ""); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, Convert.ToString(message), ""); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, Convert.ToString(message), ""); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { LogException(exception, null); }
        public static void LogException(Exception exception, Object context)
        {
            string where = "";
            if (exception.StackTrace != null)
            {
                string first = exception.StackTrace.Split('\n')[0].Trim();
                where = " (" + first + ")";
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + where, exception.ToString());
        }
        /// <summary>
        /// Draws nothing, whereas Unity draws the line in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>Console messages as Unity reports them (condition, stack trace, type); the host and tests may listen.</summary>
        public static event Action<string, string, LogType> logMessageReceived;

        internal static void Report(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>
        /// Fixed false, whereas Unity gives true when running inside its editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static string identifier { get; set; } = "com.dalvodor.siege";
        public static int targetFrameRate { get; set; }

        /// <summary>A folder under the system temp folder, one per device (SystemInfo.deviceUniqueIdentifier).</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Path.GetTempPath(), "siege-data", SystemInfo.deviceUniqueIdentifier);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only logs the link, whereas Unity opens it in the browser or the app that handles it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        /// <summary>Sets EngineLoop.QuitRequested, sends OnApplicationQuit and saves the PlayerPrefs.</summary>
        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
            EngineLoop.SendApplicationQuit();
            PlayerPrefs.Save();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are settable here, and SetResolution ignores its fullscreen flag; in
        /// Unity both properties are read-only, and SetResolution changes the actual window.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class TouchScreenKeyboard
    {
        public static bool visible { get { return false; } }
    }

    public enum KeyCode
    {
        None = 0, Space = 32, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51,
        A = 97, D = 100, E = 101, Q = 113, R = 114, S = 115, U = 117, W = 119,
        Escape = 27, Mouse0 = 323
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Nothing is pressed; the host or a test may set the mouse position and touches.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static bool mousePresent { get { return false; } }
        public static bool multiTouchEnabled { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
        public static float GetAxisRaw(string axisName) { return 0f; }
        public static string[] GetJoystickNames() { return new string[0]; }

        internal static void Clear()
        {
            mousePosition = Vector3.zero;
            touches = new Touch[0];
        }
    }

    public static class SystemInfo
    {
        static string deviceId;

        /// <summary>Stable for the run; settable so two game instances in one test can differ.</summary>
        public static string deviceUniqueIdentifier
        {
            // Unless set, this is a fresh random id for each process, unlike Unity's read-only id,
            // which stays the same for the device across launches. persistentDataPath, and with it
            // the PlayerPrefs file, is built from this id, so a relaunch finds its saved prefs
            // only if the same id is set again.
            get { return deviceId ?? (deviceId = Guid.NewGuid().ToString("N")); }
            set { deviceId = value; }
        }
        public static string deviceModel { get { return "Stand-in device"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class QualitySettings
    {
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
    }

    public static class Resources
    {
        /// <summary>The game's resources are missing: a blank placeholder of the type, named after the path.</summary>
        public static T Load<T>(string path) where T : Object { return (T)Cloning.Placeholder(typeof(T), path); }
        /// <summary>
        /// Reports done at once, whereas Unity's operation completes over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
    }

    public static class AndroidJNI
    {
        /// <summary>
        /// Every call returns zero, whereas Unity calls into the Java VM on Android.
        /// </summary>
        public static IntPtr FindClass(string name) { return IntPtr.Zero; }
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) { return 0; }
    }
}
