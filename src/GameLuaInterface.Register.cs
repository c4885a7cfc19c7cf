using System;
using System.Collections.Generic;
using System.Reflection;
using LuaInterface;
using UnityEngine;

public partial class GameLuaInterface
{
    public delegate void OnEntryDisappear(Vector3 pos);

    private static System.Security.Cryptography.MD5 m_md5 = null;
    private static Func<UnityEngine.Object, bool> m_isTexture = null;

    // Per-protocol call counts and handling milliseconds, gathered while enabled.
    private static bool m_bProtoStaticEnable = false;
    private static Dictionary<ushort, int> protocols = new Dictionary<ushort, int>();
    private static Dictionary<ushort, double> proto_times = new Dictionary<ushort, double>();

    /// <summary>Publishes every Lua callback of this class as a Lua global under its own name.</summary>
    public static void Register(IntPtr L)
    {
        int count = 0;
        foreach (MethodInfo m in typeof(GameLuaInterface).GetMethods(BindingFlags.Public | BindingFlags.Static))
        {
            if (m.IsDefined(typeof(MonoPInvokeCallbackAttribute), false))
            {
                LuaDLL.lua_pushstdcallcfunction(L, (LuaCSFunction)Delegate.CreateDelegate(typeof(LuaCSFunction), m));
                LuaDLL.lua_setglobal(L, m.Name);
                ++count;
            }
        }
        Debug.Log("GameLuaInterface: " + count + " Lua functions");
    }
}

/// <summary>Lua helpers for chat items: the table LuaChatItemUtility.</summary>
public static class LuaChatItemUtility
{
    public static void Register(IntPtr L)
    {
        LuaDLL.lua_newtable(L);
        LuaDLL.lua_pushstdcallcfunction(L, escape);
        LuaDLL.lua_setfield(L, -2, "escape");
        LuaDLL.lua_setglobal(L, "LuaChatItemUtility");
    }

    /// <summary>escape(text): the text with &amp;, &lt;, &gt; and quotes escaped, safe to put in chat HTML.</summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int escape(IntPtr L)
    {
        string text = LuaDLL.lua_tostring(L, 1) ?? string.Empty;
        LuaDLL.lua_pushstring(L, System.Security.SecurityElement.Escape(text));
        return 1;
    }
}
