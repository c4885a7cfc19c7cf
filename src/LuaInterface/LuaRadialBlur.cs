/*
 * Registers a Lua binding for RadialBlur that exposes only the nil check and unbind. Register must
 * run before SetMtLink, which reads the global mtRadialBlur it creates and parents it to
 * mtpMonoBehaviour.
 */
using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace LuaInterface
{
    public class LuaRadialBlur
    {
        public static readonly Dictionary<long, object> objs = LuaStatic.objs;
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_isnil(IntPtr L)
        {
            IntPtr id = LuaDLL.lua_touserdata(L, 1);
            RadialBlur obj = null;
            object ot = null;
            // The userdata address is the key into the dictionary shared with LuaStatic. An
            // unknown address pushes true, and a stored entry that is not a RadialBlur makes the
            // cast below throw.
            if (LuaRadialBlur.objs.TryGetValue((long)id, out ot))
            {
                obj = (RadialBlur)ot;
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
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            // The copy is consumed by setglobal, leaving the original method table on the stack to
            // become the __index of mtpRadialBlur.
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtRadialBlur");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpRadialBlur");
            LuaDLL.lua_pop(L, 1);
        }
        static public void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtRadialBlur");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);

            LuaDLL.lua_pushstring(L, "RadialBlur");
            LuaDLL.lua_setfield(L, -2, "name");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.GameObjectGC));
            LuaDLL.lua_setfield(L, -2, "__gc");

            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            // createcstable receives mtRadialBlur, the class table holding name and __gc, and an
            // empty table that then becomes the class table's metatable.
            LuaDLL.lua_pcall(L, 3, 0, 0);
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "RadialBlur");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
