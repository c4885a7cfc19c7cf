using System;
using LuaInterface;
using UnityEngine;

/// <summary>
/// A cut-scene event. The cut-scene fires it by activating its object: the event builds a Lua
/// table, names it with type = GetEventType(), lets the subclass fill it and hands it to the Lua
/// global OnCGLuaEvent.
/// </summary>
public abstract class CGLuaEvent : MonoBehaviour
{
    protected abstract void PushDataToLua(IntPtr L);

    public abstract string GetEventType();

    void OnEnable()
    {
        if (wLua.L == null)
        {
            return;
        }
        IntPtr L = wLua.L.L;
        LuaDLL.lua_getglobal(L, "OnCGLuaEvent");
        if (!LuaDLL.lua_isfunction(L, -1))
        {
            LuaDLL.lua_pop(L, 1);
            return;
        }
        LuaDLL.lua_newtable(L);
        LuaDLL.lua_pushstring(L, GetEventType());
        LuaDLL.lua_setfield(L, -2, "type");
        PushDataToLua(L);
        wLua.L.Call(1);
    }
}
