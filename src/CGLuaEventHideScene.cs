/*
 * A cutscene step that hides or shows the scene, players and NPCs by passing three flags to Lua.
 */
using System;
using UnityEngine;
using LuaInterface;

/// <summary>
/// 镜头：隐藏场景
/// </summary>
public class CGLuaEventHideScene : CGLuaEvent {

    public bool hide = true;
    public bool hidePlayer = true;
    public bool hideNpc = true;

    /// <summary>
    /// The target table must be on top of the stack; each flag becomes a boolean field on it.
    /// </summary>
    protected override void PushDataToLua(IntPtr L) {
        LuaDLL.lua_pushboolean(L, hide);
        LuaDLL.lua_setfield(L, -2, "hide");

        LuaDLL.lua_pushboolean(L, hidePlayer);
        LuaDLL.lua_setfield(L, -2, "hidePlayer");

        LuaDLL.lua_pushboolean(L, hideNpc);
        LuaDLL.lua_setfield(L, -2, "hideNpc");
    }

    public override string GetEventType() {
        return "CGLuaEventHideScene";
    }

}
