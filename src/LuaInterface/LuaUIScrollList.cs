/*
 * Gives Lua access to a UIScrollList: its CellSize, segment, itemCount and trim values, methods
 * for sizing, indexing and scrolling the list, item lookup that hands back a wrapped Transform,
 * and a liveness check. Each instance callback resolves argument 1 through Funcs.GetObj and raises
 * a traced Lua error if it is not a UIScrollList, then converts later arguments with the lua_to*
 * readers. Register builds the method table and its __index proxy as globals. SetMtLink must
 * follow it, once mtpMonoBehaviour exists, to chain the table onto the MonoBehaviour methods and
 * publish the global UIScrollList.
 */
using System;
using System.Collections.Generic;
using LuaInterface;

namespace LuaInterface
{
    public class LuaUIScrollList
    {
        /// <summary>
        /// Shares the one LuaStatic.objs dictionary, keyed by Lua userdata address, that get_isnil
        /// consults.
        /// </summary>
        public static readonly Dictionary <long,object> objs = LuaStatic.objs;

        /// <summary>
        /// Pushes CellSize as a Lua integer and reports one result. The null branch runs only when
        /// argument 1 is not a UIScrollList, and lua_error does not return normally from there.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_CellSize(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushinteger(L, self.CellSize);
            return 1;
        }

        /// <summary>
        /// lua_tointeger yields 0 for a value that is neither a number nor a numeric string, so
        /// set_CellSize(nil) stores 0. Like the other setters, this reports zero results.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_CellSize(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            self.CellSize = LuaDLL.lua_tointeger(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_segment(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushinteger(L, self.segment);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_segment(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            self.segment = LuaDLL.lua_tointeger(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_itemCount(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushinteger(L, self.itemCount);
            return 1;
        }

        /// <summary>
        /// Assigns the itemCount member directly, whereas setCount below calls the list's own
        /// setCount method with the same integer argument.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_itemCount(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            self.itemCount = LuaDLL.lua_tointeger(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_trim(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushboolean(L, self.trim);
            return 1;
        }

        /// <summary>
        /// lua_toboolean treats only nil and false as false, so passing 0 or an empty string sets
        /// trim to true.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_trim(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            self.trim = LuaDLL.lua_toboolean(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int setCount(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            System.Int32 arg0 = 0;
            arg0 = LuaDLL.lua_tointeger(L, 2);
            self.setCount(arg0);
            return 0;
        }

        /// <summary>
        /// Looks up the item at the integer index in argument 2 and hands it back to Lua through
        /// addGameObject2Lua.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int getItem(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            System.Int32 arg0 = 0;
            arg0 = LuaDLL.lua_tointeger(L, 2);
            UnityEngine.Transform returnValue = self.getItem(arg0);
            // The type name defaults to the runtime class of the returned Transform, for example
            // RectTransform when the item is one, but an optional string in argument 3 replaces
            // it. lua_isstring also accepts numbers, so passing 5 there gives the name "5".
            string typename = returnValue != null ? returnValue.GetType().Name : string.Empty;
            if (LuaDLL.lua_isstring(L, 3))
            {
                typename = LuaDLL.lua_tostring(L, 3);
            }
            // A missing item still goes to addGameObject2Lua, with null and an empty name, so the
            // callback reports one result instead of raising.
            if (returnValue != null)
            {
                LuaStatic.addGameObject2Lua(L, returnValue, typename);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, null, string.Empty);
            }
            return 1;
        }

        /// <summary>
        /// forceUpdate, scrollToBegin and scrollToEnd take no Lua arguments beyond the list itself
        /// and push nothing.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int forceUpdate(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            self.forceUpdate();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int getFirstIndex(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            System.Int32 returnValue = self.getFirstIndex();
            LuaDLL.lua_pushinteger(L, returnValue);
            return 1;
        }

        /// <summary>
        /// Argument 2 is converted with lua_tointeger, so a missing argument passes 0 to
        /// setFirstIndex.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int setFirstIndex(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            System.Int32 arg0 = 0;
            arg0 = LuaDLL.lua_tointeger(L, 2);
            self.setFirstIndex(arg0);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int scrollToBegin(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            self.scrollToBegin();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int scrollToEnd(IntPtr L)
        {
            UIScrollList self = Funcs.GetObj(L, 1) as UIScrollList;
            if (self == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            self.scrollToEnd();
            return 0;
        }

        /// <summary>
        /// Unlike the other callbacks, it bypasses Funcs.GetObj and never reports the nullobj
        /// error. It pushes true when the userdata address of argument 1 is absent from objs (a
        /// non-userdata argument yields a zero address), and otherwise pushes whether the stored
        /// entry compares equal to null. An entry of another type makes the cast throw.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr p = LuaDLL.lua_touserdata(L, 1);
            UIScrollList self = null;
            object obj = null;
            if (objs.TryGetValue(p.ToInt64(), out obj))
            {
                self = (UIScrollList)obj;
                LuaDLL.lua_pushboolean(L, self == null);
            }
            else
            {
                LuaDLL.lua_pushboolean(L, true);
            }
            return 1;
        }

        /// <summary>
        /// Builds one table holding every callback above plus unbind, which maps to the shared
        /// LuaStatic.removeGameObjectFrameCache. Stack use is balanced, so nothing is left behind
        /// when it returns.
        /// </summary>
        public static void Register(IntPtr L)
        {
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstdcallcfunction(L, get_CellSize);
            LuaDLL.lua_setfield(L, -2, "get_CellSize");
            LuaDLL.lua_pushstdcallcfunction(L, set_CellSize);
            LuaDLL.lua_setfield(L, -2, "set_CellSize");
            LuaDLL.lua_pushstdcallcfunction(L, get_segment);
            LuaDLL.lua_setfield(L, -2, "get_segment");
            LuaDLL.lua_pushstdcallcfunction(L, set_segment);
            LuaDLL.lua_setfield(L, -2, "set_segment");
            LuaDLL.lua_pushstdcallcfunction(L, get_itemCount);
            LuaDLL.lua_setfield(L, -2, "get_itemCount");
            LuaDLL.lua_pushstdcallcfunction(L, set_itemCount);
            LuaDLL.lua_setfield(L, -2, "set_itemCount");
            LuaDLL.lua_pushstdcallcfunction(L, get_trim);
            LuaDLL.lua_setfield(L, -2, "get_trim");
            LuaDLL.lua_pushstdcallcfunction(L, set_trim);
            LuaDLL.lua_setfield(L, -2, "set_trim");
            LuaDLL.lua_pushstdcallcfunction(L, setCount);
            LuaDLL.lua_setfield(L, -2, "setCount");
            LuaDLL.lua_pushstdcallcfunction(L, getItem);
            LuaDLL.lua_setfield(L, -2, "getItem");
            LuaDLL.lua_pushstdcallcfunction(L, forceUpdate);
            LuaDLL.lua_setfield(L, -2, "forceUpdate");
            LuaDLL.lua_pushstdcallcfunction(L, getFirstIndex);
            LuaDLL.lua_setfield(L, -2, "getFirstIndex");
            LuaDLL.lua_pushstdcallcfunction(L, setFirstIndex);
            LuaDLL.lua_setfield(L, -2, "setFirstIndex");
            LuaDLL.lua_pushstdcallcfunction(L, scrollToBegin);
            LuaDLL.lua_setfield(L, -2, "scrollToBegin");
            LuaDLL.lua_pushstdcallcfunction(L, scrollToEnd);
            LuaDLL.lua_setfield(L, -2, "scrollToEnd");
            LuaDLL.lua_pushstdcallcfunction(L, get_isnil);
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.removeGameObjectFrameCache);
            LuaDLL.lua_setfield(L, -2, "unbind");
            // setglobal consumes the copy, leaving the method table at -1 for the proxy. The new
            // table gets __index pointing at it and is stored as mtpUIScrollList, then the pop
            // removes the method table.
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtUIScrollList");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpUIScrollList");
            LuaDLL.lua_pop(L, 1);
        }

        /// <summary>
        /// Requires mtUIScrollList from Register and a global mtpMonoBehaviour. Making the latter
        /// the metatable of the method table lets lookups that miss here fall through to the
        /// MonoBehaviour methods.
        /// </summary>
        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtUIScrollList");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstring(L, "UIScrollList");
            LuaDLL.lua_setfield(L, -2, "name");
            LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.GameObjectGC);
            LuaDLL.lua_setfield(L, -2, "__gc");
            // With the method table, the class table (name and __gc) and this empty table on the
            // stack, each pushvalue(-4) copies the next of those three. createcstable is therefore
            // called with the method table, class table and empty table, and no results are kept.
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pcall(L, 3, 0, 0);
            // The empty table becomes the class table's metatable. The class table is published as
            // global UIScrollList, and the pop clears the method table, leaving the stack as it
            // was.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "UIScrollList");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
