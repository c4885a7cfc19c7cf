/*
 * Binds the RTT type's pic field to Lua. Register builds a table of C# callbacks, publishes it as
 * global mtRTT, and publishes mtpRTT, whose __index is that table, for use as an instance
 * metatable. SetMtLink needs Register to have run first; it chains mtRTT under mtpMonoBehaviour
 * and builds the global RTT class table. Objects are looked up in the dictionary shared with
 * LuaStatic, keyed by userdata address.
 */
using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace LuaInterface
{
    public class LuaRTT
    {
        /// <summary>
        /// Same dictionary instance as LuaStatic.objs, keyed by the userdata address cast to long.
        /// </summary>
        public static readonly Dictionary<long, object> objs = LuaStatic.objs;
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_pic(IntPtr L)
        {
            // Argument 1 is self. If the as cast gives null, either because nothing was found or
            // because the object is not an RTT, a Lua error is raised with a traceback.
            RTT obj = Funcs.GetObj(L, 1) as RTT;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
            }
            else if (obj.pic == null)
            {
                LuaStatic.addGameObject2Lua(L, null, string.Empty);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, obj.pic, "RenderTexture");

            }
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_pic(IntPtr L)
        {
            RTT obj = Funcs.GetObj(L, 1) as RTT;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            else if (!LuaDLL.lua_isnil(L, 2))
            {
                // Argument 2 is the new value. A non-null object of another type makes this
                // explicit cast throw InvalidCastException.
                obj.pic = (RenderTexture)Funcs.GetObj(L, 2);
            }
            else
            {
                obj.pic = null;
            }
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_isnil(IntPtr L)
        {
            IntPtr id = LuaDLL.lua_touserdata(L, 1);
            RTT obj = null;
            object ot = null;
            // A key that is not in the dictionary reports true, and so does a stored null.
            if (LuaRTT.objs.TryGetValue((long)id, out ot))
            {
                obj = (RTT)ot;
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
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_pic));
            LuaDLL.lua_setfield(L, -2, "get_pic");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_pic));
            LuaDLL.lua_setfield(L, -2, "set_pic");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtRTT");
            LuaDLL.lua_newtable(L);
            // Sets mtpRTT.__index to the method table, so a userdata that uses mtpRTT as its
            // metatable finds these callbacks. The final pop leaves the stack as it was before
            // Register.
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpRTT");
            LuaDLL.lua_pop(L, 1);
        }
        static public void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtRTT");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);

            LuaDLL.lua_pushstring(L, "RTT");
            LuaDLL.lua_setfield(L, -2, "name");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.GameObjectGC));
            LuaDLL.lua_setfield(L, -2, "__gc");

            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            // With [mtRTT, class, meta, createcstable] on the stack, each pushvalue(-4) reaches
            // one slot higher because the previous push grew the stack. The three copies are
            // mtRTT, class and meta, in that order, as the call's arguments.
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pcall(L, 3, 0, 0);
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "RTT");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
