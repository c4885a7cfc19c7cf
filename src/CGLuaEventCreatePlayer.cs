/*
 * A cutscene step that spawns a player, copying its inspector-set fields into a Lua table and
 * drawing an editor gizmo toward the spawn point.
 */
using System;
using UnityEngine;
using LuaInterface;

/// <summary>
/// 镜头：创建玩家
/// </summary>
public class CGLuaEventCreatePlayer : CGLuaEvent {

    public string id;
    public int resourceID;
    public Transform initPos;
    public bool hide;
    public float scale = 1f;

    public bool isFXCG = true;

    /// <summary>
    /// Expects the target table on top of the Lua stack; after each push it sits at -2, and
    /// lua_setfield pops the value into table[key].
    /// </summary>
    protected override void PushDataToLua(IntPtr L) {
        LuaDLL.lua_pushstring(L, id);
        LuaDLL.lua_setfield(L, -2, "id");

        LuaDLL.lua_pushinteger(L, resourceID);
        LuaDLL.lua_setfield(L, -2, "resourceID");

        LuaDLL.lua_pushnumber(L, scale);
        LuaDLL.lua_setfield(L, -2, "scale");

        LuaDLL.lua_pushboolean(L, hide);
        LuaDLL.lua_setfield(L, -2, "hide");

        LuaDLL.lua_pushboolean(L, isFXCG);
        LuaDLL.lua_setfield(L, -2, "isFXCG");

        // Without initPos the key is never set, so Lua reads it as nil.
        if (initPos != null) {
            LuaStatic.addGameObject2Lua(L, initPos, "Transform");
            LuaDLL.lua_setfield(L, -2, "initPos");
        }

    }

    public override string GetEventType() {
        return "CGLuaEventCreatePlayer";
    }


    /// <summary>
    /// Draws a green Scene-view line from this object to initPos, restoring the previous gizmo
    /// colour afterwards.
    /// </summary>
    private void OnDrawGizmos() {
        if (initPos != null) {
            Color oldColor = Gizmos.color;
            Gizmos.color = Color.green;
            Gizmos.DrawLine(this.transform.position, initPos.position);
            Gizmos.color = oldColor;
        }
    }


}
