using System;
using System.IO;
using UnityEngine;

/// <summary>Log levels for the log file; a message is written when its level is at least WriteLogLevel.</summary>
public enum ECLogLevel
{
    Verbose = 0,
    Debug = 1,
    Info = 2,
    Warning = 3,
    Error = 4,
    Off = 5,
}

/// <summary>The game's log file, game.log under the persistent data path, started empty each run.</summary>
public static class ECLogFile
{
    private static readonly object s_lock = new object();
    private static string s_path = null;

    public static string LogPath
    {
        get { return s_path; }
    }

    public static void Touch()
    {
        s_path = Path.Combine(Application.persistentDataPath, "game.log");
        Directory.CreateDirectory(Path.GetDirectoryName(s_path));
        File.WriteAllText(s_path, string.Empty);
        Debug.Log("log file: " + s_path);
    }

    public static void Write(ECLogLevel level, string message)
    {
        if (s_path == null)
        {
            return;
        }
        lock (s_lock)
        {
            File.AppendAllText(s_path, string.Format("{0:HH:mm:ss.fff} [{1}] {2}\n", DateTime.Now, level, message));
        }
    }
}

/// <summary>Sends the Unity log to the log file when EntryPoint's WriteLogFile and WriteLogLevel allow it.</summary>
public static class ECDebug
{
    public static void init()
    {
        Application.logMessageReceived -= OnLog;
        Application.logMessageReceived += OnLog;
    }

    private static void OnLog(string condition, string stackTrace, LogType type)
    {
        EntryPoint ep = EntryPoint.Instance;
        if (ep == null || !ep.WriteLogFile)
        {
            return;
        }
        ECLogLevel level = type == LogType.Log ? ECLogLevel.Info : (type == LogType.Warning ? ECLogLevel.Warning : ECLogLevel.Error);
        if (level >= ep.WriteLogLevel)
        {
            ECLogFile.Write(level, string.IsNullOrEmpty(stackTrace) ? condition : condition + "\n" + stackTrace);
        }
    }
}
