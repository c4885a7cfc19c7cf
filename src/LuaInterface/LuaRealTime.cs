/*
 * Exposes the static time and deltaTime values of RealTime to Lua as getter callbacks, plus the
 * shared nil check and unbind. Register builds the method table mtRealTime and the instance
 * metatable mtpRealTime. SetMtLink then parents mtRealTime to mtpMonoBehaviour and publishes the
 * class table as global RealTime, so Register must come first.
 */
using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace LuaInterface
{
    public class LuaRealTime
    {
        public static readonly Dictionary<long, object> objs = LuaStatic.objs;
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_time(IntPtr L)
        {
            // Reads no stack slot, so it returns the same value whether Lua calls it with or
            // without self.
            LuaDLL.lua_pushnumber(L, RealTime.time);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_deltaTime(IntPtr L)
        {
            // Pushed as a Lua number; one value is returned.
            LuaDLL.lua_pushnumber(L, RealTime.deltaTime);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_isnil(IntPtr L)
        {
            IntPtr id = LuaDLL.lua_touserdata(L, 1);
            RealTime obj = null;
            object ot = null;
            // A missing key and a stored null both give true. The key is the address of the
            // userdata in argument 1.
            if (LuaRealTime.objs.TryGetValue((long)id, out ot))
            {
                obj = (RealTime)ot;
                LuaDLL.lua_pushboolean(L, obj == null);
            }
            else
            {
                LuaDLL.lua_pushboolean(L, true);
            }
            return 1;
        }
        static public void Register(IntPtr L)
        {
            LuaDLL.lua_newtable(L);
            //成员变量
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_time));
            LuaDLL.lua_setfield(L, -2, "get_time");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_deltaTime));
            LuaDLL.lua_setfield(L, -2, "get_deltaTime");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtRealTime");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpRealTime");
            LuaDLL.lua_pop(L, 1);
        }
        static public void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtRealTime");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            // Pops mtpMonoBehaviour and makes it the metatable of mtRealTime, so keys not found in
            // mtRealTime fall through to its __index.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);

            LuaDLL.lua_pushstring(L, "RealTime");
            LuaDLL.lua_setfield(L, -2, "name");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.GameObjectGC));
            LuaDLL.lua_setfield(L, -2, "__gc");

            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            // The call takes three arguments and returns no results. Afterwards the stack again
            // holds mtRealTime, the class table and the empty table, which then becomes the class
            // table's metatable.
            LuaDLL.lua_pcall(L, 3, 0, 0);
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "RealTime");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
