/*
 * Exposes a UIScrollBar's scrollValue and barSize, its ForceUpdate call and a liveness check to
 * Lua as static callbacks. Each callback resolves argument 1 through Funcs.GetObj and raises a
 * traced Lua error when that argument is not a UIScrollBar. Register publishes the callbacks as
 * the method table mtUIScrollBar, plus an __index proxy named mtpUIScrollBar. SetMtLink must run
 * afterwards, once mtpUISlider exists, to chain onto the slider's methods and publish the global
 * UIScrollBar.
 */
using System;
using System.Collections.Generic;
using LuaInterface;

namespace LuaInterface
{
    public class LuaUIScrollBar
    {
        /// <summary>
        /// Aliases the shared LuaStatic.objs dictionary rather than owning one; its keys are Lua
        /// userdata addresses.
        /// </summary>
        public static readonly Dictionary <long,object> objs = LuaStatic.objs;

        /// <summary>
        /// Reports one result, scrollValue as a Lua number. On the null branch, lua_error raises
        /// the traced message and does not return normally.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_scrollValue(IntPtr L)
        {
            UIScrollBar self = Funcs.GetObj(L, 1) as UIScrollBar;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushnumber(L, self.scrollValue);
            return 1;
        }

        /// <summary>
        /// lua_tonumber yields 0 for a non-numeric argument 2, and the double is then narrowed to
        /// float. Setters report zero results.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_scrollValue(IntPtr L)
        {
            UIScrollBar self = Funcs.GetObj(L, 1) as UIScrollBar;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            self.scrollValue = (System.Single)LuaDLL.lua_tonumber(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_barSize(IntPtr L)
        {
            UIScrollBar self = Funcs.GetObj(L, 1) as UIScrollBar;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushnumber(L, self.barSize);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_barSize(IntPtr L)
        {
            UIScrollBar self = Funcs.GetObj(L, 1) as UIScrollBar;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            self.barSize = (System.Single)LuaDLL.lua_tonumber(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int ForceUpdate(IntPtr L)
        {
            UIScrollBar self = Funcs.GetObj(L, 1) as UIScrollBar;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            self.ForceUpdate();
            return 0;
        }

        /// <summary>
        /// Bypasses Funcs.GetObj. It pushes true when the userdata address of argument 1 is not in
        /// objs, and otherwise pushes whether the stored entry compares equal to null.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr p = LuaDLL.lua_touserdata(L, 1);
            UIScrollBar self = null;
            object obj = null;
            if (objs.TryGetValue(p.ToInt64(), out obj))
            {
                self = (UIScrollBar)obj;
                LuaDLL.lua_pushboolean(L, self == null);
            }
            else
            {
                LuaDLL.lua_pushboolean(L, true);
            }
            return 1;
        }

        /// <summary>
        /// Stack use is balanced. The method table is stored as mtUIScrollBar, a table whose
        /// __index points at it is stored as mtpUIScrollBar, and the final pop drops the method
        /// table.
        /// </summary>
        public static void Register(IntPtr L)
        {
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstdcallcfunction(L, get_scrollValue);
            LuaDLL.lua_setfield(L, -2, "get_scrollValue");
            LuaDLL.lua_pushstdcallcfunction(L, set_scrollValue);
            LuaDLL.lua_setfield(L, -2, "set_scrollValue");
            LuaDLL.lua_pushstdcallcfunction(L, get_barSize);
            LuaDLL.lua_setfield(L, -2, "get_barSize");
            LuaDLL.lua_pushstdcallcfunction(L, set_barSize);
            LuaDLL.lua_setfield(L, -2, "set_barSize");
            LuaDLL.lua_pushstdcallcfunction(L, ForceUpdate);
            LuaDLL.lua_setfield(L, -2, "ForceUpdate");
            LuaDLL.lua_pushstdcallcfunction(L, get_isnil);
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.removeGameObjectFrameCache);
            LuaDLL.lua_setfield(L, -2, "unbind");
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtUIScrollBar");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpUIScrollBar");
            LuaDLL.lua_pop(L, 1);
        }

        /// <summary>
        /// Making mtpUISlider the metatable of mtUIScrollBar sends missed lookups to the UISlider
        /// methods. Each pushvalue(-4) then copies one of the method table, the class table holding
        /// name and __gc, and an empty table, so createcstable receives all three. The empty table
        /// then becomes the class table's metatable, and the class table becomes the global
        /// UIScrollBar.
        /// </summary>
        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtUIScrollBar");
            LuaDLL.lua_getglobal(L, "mtpUISlider");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstring(L, "UIScrollBar");
            LuaDLL.lua_setfield(L, -2, "name");
            LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.GameObjectGC);
            LuaDLL.lua_setfield(L, -2, "__gc");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pcall(L, 3, 0, 0);
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "UIScrollBar");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
