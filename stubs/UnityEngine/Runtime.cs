// Stand-in for UnityEngine's runtime services: Time, Screen, Application (paths and platform set
// by the start, Quit, OpenURL logged), Debug (to stdout and Application.logMessageReceived),
// Input (keys and touches a caller sets), Resources.Load from a folder, the editor attributes,
// the AOT callback attribute and the Android bridge classes that do nothing. Not the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_time, s_deltaTime;
        internal static int s_frameCount;
        public static float time { get { return s_time; } }
        public static float deltaTime { get { return s_deltaTime; } }
        public static int frameCount { get { return s_frameCount; } }
        /// <summary>Wall-clock seconds since start; safe from any thread.</summary>
        public static float realtimeSinceStartup { get { return Player.RealTime; } }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Writable fields fixed at 1280×720, unlike Unity, where Screen.width and height are
        /// read-only properties giving the real window size.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortrait, autorotateToPortraitUpsideDown;
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        internal static bool s_quitting;
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// A writable field set to the working directory, unlike Unity's read-only dataPath, which
        /// points at the player's data folder.
        /// </summary>
        public static string dataPath = Directory.GetCurrentDirectory();
        public static string persistentDataPath = Directory.GetCurrentDirectory();
        public static string temporaryCachePath = Path.GetTempPath();
        public static string streamingAssetsPath = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Always true; in Unity it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isQuitting { get { return s_quitting; } }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Only logs and sets the isQuitting flag, and the process keeps running, unlike Unity,
        /// which shuts the player down.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            s_quitting = true;
        }

        /// <summary>
        /// Only logs the URL, unlike Unity, which hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        internal static void RaiseLog(string message, string stack, LogType type)
        {
            LogCallback cb = logMessageReceived;
            if (cb != null)
            {
                cb(message, stack, type);
            }
        }
    }

    public static class Debug
    {
        static readonly object s_lock = new object();

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e); }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (s_lock)
            {
                Console.Out.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
                Console.Out.Flush();
                // Listeners always get an empty stack trace, where Unity passes one for errors and
                // exceptions.
                Application.RaiseLog(text, string.Empty, type);
            }
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Home = 278, End = 279, Menu = 319, Mouse0 = 323
    }

    /// <summary>Keys, mouse and touches a caller sets; the frame loop clears the per-frame edges.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        static readonly bool[] s_mouse = new bool[3];
        public static Vector3 mousePosition;

        public static bool GetKeyDown(KeyCode k) { return s_down.Contains(k); }
        public static bool GetKeyUp(KeyCode k) { return s_up.Contains(k); }
        public static bool GetMouseButton(int b) { return s_mouse[b]; }
        public static int touchCount;

        /// <summary>Presses (true) or releases (false) a key before the next frame.</summary>
        public static void SetKey(KeyCode k, bool pressed)
        {
            if (pressed && s_held.Add(k))
            {
                s_down.Add(k);
            }
            else if (!pressed && s_held.Remove(k))
            {
                s_up.Add(k);
            }
        }
        public static void SetMouseButton(int b, bool pressed) { s_mouse[b] = pressed; }
        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
        }
    }

    /// <summary>
    /// Loads assets from the folder RootPath: "name.png"/"name.jpg" as Texture2D, "name.prefab" as a
    /// GameObject template. A prefab is plain text, one object a line: "path: Component Component",
    /// path "." for the root and '/' between child names; '#' starts a comment.
    /// </summary>
    public static class Resources
    {
        public static string RootPath = "Resources";
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        /// <summary>
        /// Only .png, .jpg and the text .prefab format are found; anything else gives null, where
        /// Unity loads any asset imported under a Resources folder.
        /// </summary>
        public static Object Load(string path)
        {
            Object o;
            if (s_cache.TryGetValue(path, out o) && o)
            {
                return o;
            }
            string file = Path.Combine(RootPath, path);
            if (File.Exists(file + ".png") || File.Exists(file + ".jpg"))
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(File.Exists(file + ".png") ? file + ".png" : file + ".jpg"));
                o = tex;
            }
            else if (File.Exists(file + ".prefab"))
            {
                o = LoadPrefab(file + ".prefab");
            }
            else
            {
                return null;
            }
            o.name = Path.GetFileName(path);
            s_cache[path] = o;
            return o;
        }

        static GameObject LoadPrefab(string file)
        {
            return ParsePrefab(Path.GetFileNameWithoutExtension(file), File.ReadAllLines(file));
        }

        internal static GameObject ParsePrefab(string name, string[] lines)
        {
            GameObject root = new GameObject(name, true);
            foreach (string raw in lines)
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                int colon = line.IndexOf(':');
                string path = (colon < 0 ? line : line.Substring(0, colon)).Trim();
                GameObject go = root;
                if (path != ".")
                {
                    foreach (string part in path.Split('/'))
                    {
                        Transform child = go.transform.Find(part);
                        if (child == null)
                        {
                            GameObject c = new GameObject(part, true);
                            c.transform.SetParentRaw(go.transform);
                            child = c.transform;
                        }
                        go = child.gameObject;
                    }
                }
                if (colon >= 0)
                {
                    foreach (string type in line.Substring(colon + 1).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        go.AddComponent(FindType(type));
                    }
                }
            }
            return root;
        }

        static Type FindType(string name)
        {
            Type t;
            if (!s_types.TryGetValue(name, out t))
            {
                foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (Type c in a.GetTypes())
                    {
                        if ((c.Name == name || c.FullName == name) && typeof(Component).IsAssignableFrom(c))
                        {
                            t = c;
                        }
                    }
                }
                if (t == null)
                {
                    throw new TypeLoadException("prefab component not found: " + name);
                }
                s_types[name] = t;
            }
            return t;
        }

        /// <summary>
        /// Does nothing and returns void, unlike Unity, which frees unreferenced assets and returns
        /// an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    /// <summary>The Android bridge does nothing off Android.</summary>
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName)
        {
            // Asking for an AndroidJavaObject gives a new inert one and other types give default,
            // where Unity reads the real Java static field.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(fieldName) : default(T);
        }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace AOT
{
    /// <summary>Marks a static method handed to native code as a callback (AOT builds keep it).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
