/*
 * Forwards trigger enter and exit events on its object to a Lua function held in the Lua registry.
 * The function is called with the other collider and with 1 for enter or 0 for exit.
 */
using UnityEngine;
using System;
using LuaInterface;

public class ECMonoEventBehavor : MonoBehaviour
{
	//回调函数索引
	private LuaInterface.LUACALLBACKFUNC m_cbref;

    void OnTriggerEnter(Collider other)
    {
        CallLuaFunc(other, 1, "Collider");
    }

    void OnTriggerExit(Collider other)
    {
        CallLuaFunc(other, 0, "Collider");
    }

    private void CallLuaFunc(UnityEngine.Object obj, int state, string mt)
    {
        if (m_cbref != null && wLua.L != null)
        {
            LuaDLL.lua_rawgeti(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, m_cbref.funcRef);
            LuaStatic.addGameObject2Lua(wLua.L.L, obj, mt);
            LuaDLL.lua_pushinteger(wLua.L.L, state);
            wLua.L.Call(2);
        }
    }

	public void SetCallBack(LuaInterface.LUACALLBACKFUNC cbref = null)
	{
		// Replacing the callback first releases the old registry reference, so at most one is
		// held.
		if (null != m_cbref)
		{
			// 删除相应的引用
			LuaDLL.luaL_unref(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, m_cbref.funcRef);
			m_cbref = null;
		}

		m_cbref = cbref;
	}
}
