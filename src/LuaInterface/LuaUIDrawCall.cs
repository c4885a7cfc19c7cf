/*
 * Exposes the UIDrawCall dynamicMaterial property and a destroyed-object check to Lua, and builds
 * the tables that route Lua calls to them. Register fills a function table, publishes it as global
 * mtUIDrawCall, and publishes a second table whose __index points to it as mtpUIDrawCall.
 * SetMtLink reads those globals, so it has to run after Register and after mtpMonoBehaviour has
 * been set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;

namespace LuaInterface
{
    public class LuaUIDrawCall
    {
        public LuaUIDrawCall() { }

        /// <summary>
        /// This is the same dictionary instance as LuaStatic.objs, keyed by a userdata address
        /// converted to long.
        /// </summary>
        static public readonly Dictionary<long, object> objs = LuaStatic.objs;

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_dynamicMaterial(IntPtr L)
        {
            UIDrawCall obj = Funcs.GetObj(L, 1) as UIDrawCall;
            // Casting to UnityEngine.Object makes == use Unity's overloaded comparison, so a
            // destroyed component counts as null as well as a missing one.
            if (((UnityEngine.Object)(obj)) == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            if (((UnityEngine.Object)(obj.dynamicMaterial)) == null)
            {
                /// 返回空table，使得Lua能通过 == nil 的判断
                LuaStatic.addGameObject2Lua(L, null, string.Empty);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, obj.dynamicMaterial, "Material");
            }
            // One value is left on the Lua stack in either branch, so the result count is 1.
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr userdata = LuaDLL.lua_touserdata(L, 1);
            UIDrawCall obj = null;
            object o = null;
            // A userdata with no entry in objs reports true without touching any object.
            if (objs.TryGetValue(userdata.ToInt64(), out o))
            {
                obj = (UIDrawCall)o;
                // An entry whose component has been destroyed also reports true through Unity's
                // null comparison.
                LuaDLL.lua_pushboolean(L, (UnityEngine.Object)(obj) == null);
            }
            else
            {
                LuaDLL.lua_pushboolean(L, true);
            }
            return 1;
        }

        public static void Register(IntPtr L)
        {
            // Each pushstdcallcfunction and setfield pair below pops the function into the table,
            // leaving only the table on the stack.
            LuaDLL.lua_newtable(L); //创建一个表格，放置函数 // puts a table on top of stack
            //1.  挨着放的是增加的类成员函数
            LuaDLL.lua_pushstdcallcfunction(L, get_dynamicMaterial); //1.1：get_dynamicMaterial（新） 压入信息
            LuaDLL.lua_setfield(L, -2, "get_dynamicMaterial"); //1.1：get_dynamicMaterial（新） 设置信息，弹出本次函数的所有新元素信息
            //1.2：get_isnil（新） 开始...
            LuaDLL.lua_pushstdcallcfunction(L, get_isnil);
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            //1.3：unbind 开始...
            LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.removeGameObjectFrameCache);
            LuaDLL.lua_setfield(L, -2, "unbind");
            //2.  然后设置了一个mtUIDrawCall的全局变量，指向了这个函数集合表
            LuaDLL.lua_pushvalue(L, -1);
            // pushvalue duplicates the table so that setglobal consumes the copy and the original
            // stays on the stack for step 3.
            LuaDLL.lua_setglobal(L, "mtUIDrawCall");
            //3.  新建一个table，把函数集合表设为它的"__index"，再作为全局变量mtpUIDrawCall
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            // setglobal pops the __index table and the final pop removes the function table, so
            // the stack ends as it began.
            LuaDLL.lua_setglobal(L, "mtpUIDrawCall");
            LuaDLL.lua_pop(L, 1);
        }
        //函数顺序最好和上面的Regetser函数一样：
        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtUIDrawCall");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            // This pops mtpMonoBehaviour and makes it the metatable of mtUIDrawCall, so names
            // missing from mtUIDrawCall are looked up through it.
            LuaDLL.lua_setmetatable(L, -2);
            // set classtable {}
            LuaDLL.lua_newtable(L);
            // set type name
            LuaDLL.lua_pushstring(L, "UIDrawCall");
            LuaDLL.lua_setfield(L, -2, "name");
            // set gc function
            LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.GameObjectGC);
            LuaDLL.lua_setfield(L, -2, "__gc");
            // set classtable metatable for __call 设置表的元表
            LuaDLL.lua_newtable(L); 
            // The stack here is [functions, class, newtable, createcstable], so each -4 copy
            // reaches the next entry and the call receives the function table, the class table and
            // the new table, in that order.
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4); // metatable
            LuaDLL.lua_pushvalue(L, -4); // table
            LuaDLL.lua_pushvalue(L, -4); // typename
            LuaDLL.lua_pcall(L, 3, 0, 0);
            // This sets the new table as the metatable of the class table, setglobal stores the
            // class table as UIDrawCall, and the pop removes mtUIDrawCall.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "UIDrawCall");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
