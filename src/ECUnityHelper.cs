using System;
using UnityEngine;

public static class ECUnityHelper
{
    /// <summary>The descendant at a '/'-separated path of child names, or null.</summary>
    public static GameObject FindChild(GameObject parent, string path)
    {
        if (parent == null)
        {
            return null;
        }
        Transform t = parent.transform.Find(path);
        return t == null ? null : t.gameObject;
    }
}

/// <summary>The root of the NGUI interface, made on first use.</summary>
public static class GUIRoot
{
    private static GameObject s_root = null;

    public static GameObject GetUIRootObj()
    {
        if (s_root == null)
        {
            s_root = new GameObject("UI Root");
            s_root.AddComponent<UIRoot>();
            s_root.AddComponent<UIPanel>();
            UnityEngine.Object.DontDestroyOnLoad(s_root);
        }
        return s_root;
    }
}

public static class ECGameUtility
{
    public static string GenerateDeviceInfo()
    {
        return string.Format("platform={0};os={1};screen={2}x{3}", Application.platform, Environment.OSVersion, Screen.width, Screen.height);
    }
}

/// <summary>
/// Lua's sleep-timeout controllers decide Screen.sleepTimeout together. Each has a mode: 1 keeps
/// the screen awake, 0 asks for its value in seconds, anything else leaves it to the system. Any
/// mode 1 wins; otherwise the longest mode-0 value; otherwise the system setting.
/// </summary>
public class SleepTimeoutManager
{
    public static readonly SleepTimeoutManager Instance = new SleepTimeoutManager();

    private readonly System.Collections.Generic.Dictionary<int, int[]> m_controllers = new System.Collections.Generic.Dictionary<int, int[]>();
    private int m_nextId = 1;

    public int addController()
    {
        int id = m_nextId++;
        m_controllers[id] = new int[] { SleepTimeout.SystemSetting, 0 };
        Apply();
        return id;
    }

    public void setController(int id, int value, int sleepMode)
    {
        if (m_controllers.ContainsKey(id))
        {
            m_controllers[id] = new int[] { value, sleepMode };
            Apply();
        }
    }

    public void removeController(int id)
    {
        if (m_controllers.Remove(id))
        {
            Apply();
        }
    }

    private void Apply()
    {
        int timeout = SleepTimeout.SystemSetting;
        foreach (int[] c in m_controllers.Values)
        {
            if (c[1] == 1)
            {
                timeout = SleepTimeout.NeverSleep;
                break;
            }
            if (c[1] == 0 && c[0] > timeout)
            {
                timeout = c[0];
            }
        }
        Screen.sleepTimeout = timeout;
    }
}

/// <summary>Bytes handed to Lua as userdata.</summary>
public class ByteArray
{
    public byte[] bytes;

    public ByteArray(byte[] bytes)
    {
        this.bytes = bytes;
    }
}
