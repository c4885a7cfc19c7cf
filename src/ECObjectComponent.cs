using System;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Ties a GameObject to its Lua object (a registry reference released on destroy), runs the
/// object's current behaviour every frame and shows its HUD text.
/// </summary>
public class ECObjectComponent : MonoBehaviour
{
    private int m_objRef = LuaIndexes.LUA_REFNIL;
    private bool m_bPlayer;
    private ECBehavior m_behavior;
    private HUDText m_hud;

    public void InitObjRef(int refIndex, bool bPlayer)
    {
        ReleaseObjRef();
        m_objRef = refIndex;
        m_bPlayer = bPlayer;
    }

    /// <summary>
    /// Makes beh the running behaviour (set its ECObj and data first); the one it replaces gets
    /// OnRemoved(true) and goes back to the cache.
    /// </summary>
    public void SetBehavior(ECBehavior beh)
    {
        ECBehavior old = m_behavior;
        m_behavior = beh;
        if (old != null && old != beh)
        {
            old.OnRemoved(true);
            ECBehaviorCache.Instance.CacheBehavior(old);
        }
    }

    void Update()
    {
        ECBehavior beh = m_behavior;
        if (beh == null || !beh.Tick(Time.deltaTime) || m_behavior != beh)
        {
            return;
        }
        m_behavior = null;
        beh.OnRemoved(false);
        if (beh.OnFinish != null)
        {
            beh.OnFinish();
        }
        ECBehaviorCache.Instance.CacheBehavior(beh);
    }

    /// <summary>A behaviour found a drop: the Lua object's OnStartFreefall(groundHeight, stopMove).</summary>
    public void SetObjStartFreefall(float fGroundHei, bool bStopMove = false)
    {
        if (PushLuaMethod("OnStartFreefall"))
        {
            LuaDLL.lua_pushnumber(wLua.L.L, fGroundHei);
            LuaDLL.lua_pushboolean(wLua.L.L, bStopMove);
            wLua.L.Call(3);
        }
    }

    /// <summary>A fall reached the ground: the Lua object's OnStopFreefall(moveEnd).</summary>
    public void SetObjStopFreefall(bool bMoveEnd)
    {
        if (PushLuaMethod("OnStopFreefall"))
        {
            LuaDLL.lua_pushboolean(wLua.L.L, bMoveEnd);
            wLua.L.Call(2);
        }
    }

    // Pushes obj.method and obj when the Lua object has that method.
    private bool PushLuaMethod(string method)
    {
        if (wLua.L == null || m_objRef == LuaIndexes.LUA_REFNIL)
        {
            return false;
        }
        IntPtr L = wLua.L.L;
        LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_objRef);
        if (LuaDLL.lua_istable(L, -1))
        {
            LuaDLL.lua_getfield(L, -1, method);
            if (LuaDLL.lua_isfunction(L, -1))
            {
                LuaDLL.lua_insert(L, -2);
                return true;
            }
            LuaDLL.lua_pop(L, 1);
        }
        LuaDLL.lua_pop(L, 1);
        return false;
    }

    /// <summary>Shows title and text over the object, at offset pos, for time seconds.</summary>
    public void SetHudTextString(string text, string title, int color, float time, Vector3 pos, bool isEnemy, bool modeMyName)
    {
        if (m_hud == null)
        {
            GameObject go = new GameObject("HUDText");
            go.transform.parent = transform;
            m_hud = go.AddComponent<HUDText>();
        }
        m_hud.transform.localPosition = pos;
        m_hud.trueTypeFont = modeMyName ? HUDText2.SerifFont : HUDText2.Font;
        // color is 0xRRGGBB.
        Color c = new Color(((color >> 16) & 0xFF) / 255f, ((color >> 8) & 0xFF) / 255f, (color & 0xFF) / 255f);
        m_hud.Add(string.IsNullOrEmpty(title) ? text : title + "\n" + text, c, time);
    }

    void OnDestroy()
    {
        ReleaseObjRef();
    }

    private void ReleaseObjRef()
    {
        if (wLua.L != null && m_objRef != LuaIndexes.LUA_REFNIL)
        {
            LuaDLL.luaL_unref(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, m_objRef);
        }
        m_objRef = LuaIndexes.LUA_REFNIL;
    }
}

/// <summary>The fonts the HUD text uses, made once from the font names Lua preloads.</summary>
public static class HUDText2
{
    public static Font Font;
    public static Font SerifFont;

    public static void CreateNGUIFont(string fontName, string serifName)
    {
        Font = new Font();
        Font.name = fontName;
        SerifFont = new Font();
        SerifFont.name = serifName;
    }
}
