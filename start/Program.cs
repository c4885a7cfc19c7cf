// The start: one short program that does Unity's part and no more. It sets the player up from
// start.ini (paths, platform, screen, frame rate), makes the EntryPoint GameObject inactive, adds
// EntryPoint, sets the fields a scene would set, activates it (Awake runs then) and runs the frame
// loop until Application.Quit or --frames N. Unity's own flags (-sepfile, -noprogramupdate, ...)
// reach EntryPoint through Environment.GetCommandLineArgs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

public static class GameStart
{
    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int setenv(string name, string value, int overwrite);

    public static string DefaultSettingsFile
    {
        get
        {
            foreach (AssemblyMetadataAttribute a in typeof(GameStart).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
            {
                if (a.Key == "SettingsFile")
                {
                    return a.Value;
                }
            }
            return "start.ini";
        }
    }

    /// <summary>Reads "Key = Value" lines; overrides ("Key=Value") win.</summary>
    public static Dictionary<string, string> LoadSettings(string file, IEnumerable<string> overrides)
    {
        Dictionary<string, string> s = new Dictionary<string, string>();
        foreach (string line in File.ReadAllLines(file))
        {
            int eq = line.IndexOf('=');
            if (eq > 0 && !line.TrimStart().StartsWith("#"))
            {
                s[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }
        foreach (string o in overrides)
        {
            int eq = o.IndexOf('=');
            s[o.Substring(0, eq).Trim()] = o.Substring(eq + 1).Trim();
        }
        s["SettingsDir"] = Path.GetDirectoryName(Path.GetFullPath(file));
        return s;
    }

    /// <summary>Sets the player up and activates EntryPoint; Awake has run when this returns.</summary>
    public static EntryPoint Boot(Dictionary<string, string> s)
    {
        string dataPath = Path.GetFullPath(Path.Combine(s["SettingsDir"], s["DataPath"]));
        Application.dataPath = dataPath;
        Application.streamingAssetsPath = Path.Combine(dataPath, "StreamingAssets");
        Application.persistentDataPath = string.IsNullOrEmpty(s["PersistentDataPath"]) ? Path.Combine(Path.GetTempPath(), "gameclient") : Path.GetFullPath(Path.Combine(s["SettingsDir"], s["PersistentDataPath"]));
        Application.temporaryCachePath = Path.Combine(Application.persistentDataPath, "cache");
        Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), s["Platform"]);
        Resources.RootPath = Path.Combine(dataPath, "Resources");
        Screen.width = int.Parse(s["ScreenWidth"]);
        Screen.height = int.Parse(s["ScreenHeight"]);
        Player.FrameTime = 1.0f / float.Parse(s["FrameRate"]);
        Player.Paced = bool.Parse(s["Paced"]);
        // What the Android player's asset manager does: assets:// is the StreamingAssets folder.
        setenv("UNITY_STREAMING_ASSETS", Application.streamingAssetsPath, 1);

        GameObject go = new GameObject("EntryPoint");
        go.SetActive(false);
        EntryPoint ep = go.AddComponent<EntryPoint>();
        ep.AssetsPath = s["AssetsPath"];
        ep.LuaPath = s["LuaPath"];
        ep.UserName = s["UserName"];
        ep.Password = s["Password"];
        ep.ServerIP = s["ServerIP"];
        ep.ServerPort = int.Parse(s["ServerPort"]);
        ep.WriteLogFile = bool.Parse(s["WriteLogFile"]);
        ep.WriteLogLevel = (ECLogLevel)Enum.Parse(typeof(ECLogLevel), s["WriteLogLevel"]);
        ep.DebugFlag = bool.Parse(s["DebugFlag"]);
        ep.SepFile = bool.Parse(s["SepFile"]);
        ep.NoProgramUpdate = bool.Parse(s["NoProgramUpdate"]);
        go.SetActive(true);
        return ep;
    }

    public static int Main(string[] args)
    {
        string settings = DefaultSettingsFile;
        int frames = 0;
        List<string> overrides = new List<string>();
        for (int i = 0; i < args.Length; ++i)
        {
            if (args[i] == "--settings" && i + 1 < args.Length)
            {
                settings = args[++i];
            }
            else if (args[i] == "--frames" && i + 1 < args.Length)
            {
                frames = int.Parse(args[++i]);
            }
            else if (args[i].IndexOf('=') > 0 && !args[i].StartsWith("-"))
            {
                overrides.Add(args[i]);
            }
        }
        Boot(LoadSettings(settings, overrides));
        int ran = Player.Run(frames);
        Console.WriteLine("start: ran " + ran + " frames" + (Application.isQuitting ? ", quit" : string.Empty));
        return 0;
    }
}
