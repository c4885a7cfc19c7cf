/*
 * Lets Lua read and write four UIFollowTarget members: the Transform target, the gameCamera and
 * uiCamera Cameras, and the disableIfInvisible flag. It also lets Lua ask whether the bound
 * component is gone. Every accessor takes the component from stack slot 1 and raises a Lua error
 * when it is missing or destroyed. Setters read the value from slot 2 and return 0 results, and
 * getters return 1. Register builds the function table, the mtUIFollowTarget global and the
 * mtpUIFollowTarget global, and SetMtLink must follow it to chain to mtpMonoBehaviour and create
 * the UIFollowTarget class global.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;

namespace LuaInterface
{
    public class LuaUIFollowTarget
    {
        public LuaUIFollowTarget() { }

        /// <summary>
        /// This shares the registry dictionary with LuaStatic.objs, and get_isnil looks up the slot
        /// 1 userdata address in it.
        /// </summary>
        static public readonly Dictionary<long, object> objs = LuaStatic.objs;

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_target(IntPtr L)
        {
            UIFollowTarget obj = Funcs.GetObj(L, 1) as UIFollowTarget;
            // Unity's overloaded == treats a destroyed component as null, so calling through a
            // stale Lua handle reaches this error path.
            if (((UnityEngine.Object)(obj)) == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // A target that is unset or destroyed goes through the empty-value branch instead of
            // wrapping a dead Transform.
            if (((UnityEngine.Object)(obj.target)) == null)
            {
                /// 返回空table，使得Lua能通过 == nil 的判断
                LuaStatic.addGameObject2Lua(L, null, string.Empty);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, obj.target, "Transform");
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_target(IntPtr L)
        {
            UIFollowTarget obj = Funcs.GetObj(L, 1) as UIFollowTarget;
            if (((UnityEngine.Object)(obj)) == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // A nil in slot 2 clears the field. Any other value is fetched from the registry and
            // cast to Transform, and the explicit cast throws InvalidCastException for a
            // non-Transform object.
            if (!LuaDLL.lua_isnil(L, 2))
                obj.target = (UnityEngine.Transform)Funcs.GetObj(L, 2);
            else
                obj.target = null;
            // A setter pushes nothing, so Lua receives no return values.
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_gameCamera(IntPtr L)
        {
            UIFollowTarget obj = Funcs.GetObj(L, 1) as UIFollowTarget;
            if (((UnityEngine.Object)(obj)) == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // The same null-or-destroyed test as get_target is applied to the Camera, and a live
            // one is wrapped with the type name "Camera".
            if (((UnityEngine.Object)(obj.gameCamera)) == null)
            {
                /// 返回空table，使得Lua能通过 == nil 的判断
                LuaStatic.addGameObject2Lua(L, null, string.Empty);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, obj.gameCamera, "Camera");
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_gameCamera(IntPtr L)
        {
            UIFollowTarget obj = Funcs.GetObj(L, 1) as UIFollowTarget;
            if (((UnityEngine.Object)(obj)) == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // As in set_target, nil clears gameCamera, and anything else must resolve to a Camera
            // for the cast to succeed.
            if (!LuaDLL.lua_isnil(L, 2))
                obj.gameCamera = (UnityEngine.Camera)Funcs.GetObj(L, 2);
            else
                obj.gameCamera = null;
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_uiCamera(IntPtr L)
        {
            UIFollowTarget obj = Funcs.GetObj(L, 1) as UIFollowTarget;
            if (((UnityEngine.Object)(obj)) == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // uiCamera follows the same pattern as gameCamera and is also wrapped with type name
            // "Camera".
            if (((UnityEngine.Object)(obj.uiCamera)) == null)
            {
                /// 返回空table，使得Lua能通过 == nil 的判断
                LuaStatic.addGameObject2Lua(L, null, string.Empty);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, obj.uiCamera, "Camera");
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_uiCamera(IntPtr L)
        {
            UIFollowTarget obj = Funcs.GetObj(L, 1) as UIFollowTarget;
            if (((UnityEngine.Object)(obj)) == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Only a nil argument clears uiCamera.
            if (!LuaDLL.lua_isnil(L, 2))
                obj.uiCamera = (UnityEngine.Camera)Funcs.GetObj(L, 2);
            else
                obj.uiCamera = null;
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_disableIfInvisible(IntPtr L)
        {
            UIFollowTarget obj = Funcs.GetObj(L, 1) as UIFollowTarget;
            if (((UnityEngine.Object)(obj)) == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // The bool goes straight onto the stack as a Lua boolean, with no wrapping.
            LuaDLL.lua_pushboolean(L,obj.disableIfInvisible);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_disableIfInvisible(IntPtr L)
        {
            UIFollowTarget obj = Funcs.GetObj(L, 1) as UIFollowTarget;
            if (((UnityEngine.Object)(obj)) == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // lua_toboolean follows Lua truthiness: nil and false give false, and any other value,
            // including 0 or an empty string, gives true.
            obj.disableIfInvisible = LuaDLL.lua_toboolean(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr userdata = LuaDLL.lua_touserdata(L, 1);
            UIFollowTarget obj = null;
            object o = null;
            // When the userdata has no registry entry, for example after unbind, the answer is
            // true.
            if (objs.TryGetValue(userdata.ToInt64(), out o))
            {
                obj = (UIFollowTarget)o;
                // A registered but destroyed component also reports true.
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
            // The stack holds only this function table while the pairs below fill it, because each
            // setfield pops the function just pushed.
            LuaDLL.lua_newtable(L); //创建一个表格，放置函数 // puts a table on top of stack
            //1.  挨着放的是增加的类成员函数
            LuaDLL.lua_pushstdcallcfunction(L, get_target); //1.1：get_target（新） 压入信息
            LuaDLL.lua_setfield(L, -2, "get_target"); //1.1：get_target（新） 设置信息，弹出本次函数的所有新元素信息
            // Every getter and setter is stored under its own name, so Lua looks up names such as
            // get_target and set_target here.
            LuaDLL.lua_pushstdcallcfunction(L, set_target);
            LuaDLL.lua_setfield(L, -2, "set_target");
            LuaDLL.lua_pushstdcallcfunction(L, get_gameCamera);
            LuaDLL.lua_setfield(L, -2, "get_gameCamera");
            LuaDLL.lua_pushstdcallcfunction(L, set_gameCamera);
            LuaDLL.lua_setfield(L, -2, "set_gameCamera");
            LuaDLL.lua_pushstdcallcfunction(L, get_uiCamera);
            LuaDLL.lua_setfield(L, -2, "get_uiCamera");
            LuaDLL.lua_pushstdcallcfunction(L, set_uiCamera);
            LuaDLL.lua_setfield(L, -2, "set_uiCamera");
            LuaDLL.lua_pushstdcallcfunction(L, get_disableIfInvisible);
            LuaDLL.lua_setfield(L, -2, "get_disableIfInvisible");
            LuaDLL.lua_pushstdcallcfunction(L, set_disableIfInvisible);
            LuaDLL.lua_setfield(L, -2, "set_disableIfInvisible");
            //1.2：get_isnil（新） 开始...
            LuaDLL.lua_pushstdcallcfunction(L, get_isnil);
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            //1.3：unbind 开始...
            LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.removeGameObjectFrameCache);
            LuaDLL.lua_setfield(L, -2, "unbind");
            //2.  然后设置了一个mtUIFollowTarget的全局变量，指向了这个函数集合表
            LuaDLL.lua_pushvalue(L, -1);
            // The duplicate pushed just before is consumed here, and the original function table
            // stays on the stack for step 3.
            LuaDLL.lua_setglobal(L, "mtUIFollowTarget");
            //3.  新建一个table，把函数集合表设为它的"__index"，再作为全局变量mtpUIFollowTarget
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            // The __index table now sits above the function table, and -2 addresses the function
            // table copy being assigned as __index.
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpUIFollowTarget");
            // The pop removes the function table left after setglobal, so Register leaves the
            // stack balanced.
            LuaDLL.lua_pop(L, 1);
        }
        //函数顺序最好和上面的Regetser函数一样：
        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtUIFollowTarget");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            // This pops mtpMonoBehaviour and makes it the metatable of mtUIFollowTarget, so
            // lookups that miss here fall through to it.
            LuaDLL.lua_setmetatable(L, -2);
            // set classtable {}
            LuaDLL.lua_newtable(L);
            // set type name
            LuaDLL.lua_pushstring(L, "UIFollowTarget");
            // The class table carries the type name "UIFollowTarget" in its name field.
            LuaDLL.lua_setfield(L, -2, "name");
            // set gc function
            LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.GameObjectGC);
            // LuaStatic.GameObjectGC is stored under __gc in the class table.
            LuaDLL.lua_setfield(L, -2, "__gc");
            // set classtable metatable for __call 设置表的元表
            LuaDLL.lua_newtable(L);
            // The stack is [functions, class, newtable, createcstable]. Each pushvalue(-4) copies
            // the next of the first three entries, so createcstable receives the function table,
            // the class table and the new table.
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4); // metatable
            LuaDLL.lua_pushvalue(L, -4); // table
            LuaDLL.lua_pushvalue(L, -4); // typename
            // pcall runs createcstable with three arguments and keeps no results.
            LuaDLL.lua_pcall(L, 3, 0, 0);
            // The new table becomes the metatable of the class table, setglobal publishes the
            // class table as UIFollowTarget, and the pop drops mtUIFollowTarget.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "UIFollowTarget");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
