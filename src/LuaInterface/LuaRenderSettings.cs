/*
 * Maps the static fog, flare, halo, ambient light and skybox properties of
 * UnityEngine.RenderSettings onto Lua getter and setter callbacks. Because the properties are
 * static, setters read their value from stack index 1 rather than 2, and no callback looks up an
 * instance. Register puts the callbacks in the method table mtRenderSettings and builds the
 * instance metatable mtpRenderSettings. SetMtLink, which must follow Register, parents that table
 * to mtpObject instead of mtpMonoBehaviour and publishes the global RenderSettings class table.
 */
using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace LuaInterface
{
    public class LuaRenderSettings
    {
        /// <summary>
        /// Alias of LuaStatic.objs; get_isnil is the only member here that reads it.
        /// </summary>
        public static readonly Dictionary<long, object> objs = LuaStatic.objs;
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_ambientLight(IntPtr L)
        {
            // Color is pushed through addGameObject2Lua tagged "Color", unlike the numeric
            // getters, which push plain numbers.
            LuaStatic.addGameObject2Lua(L, RenderSettings.ambientLight, "Color");
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_ambientLight(IntPtr L)
        {
            // Lua nil resets ambientLight to the default Color, with all four channels at 0. Any
            // other argument is unboxed to Color, so a value that is not a boxed Color throws.
            if (!LuaDLL.lua_isnil(L, 1))
            {
                RenderSettings.ambientLight = (Color)Funcs.GetObj(L, 1);

            }
            else
            {
                RenderSettings.ambientLight = new Color();
            }
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_flareFadeSpeed(IntPtr L)
        {
            LuaDLL.lua_pushnumber(L, RenderSettings.flareFadeSpeed);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_flareFadeSpeed(IntPtr L)
        {
            // lua_tonumber yields 0 for an argument that is neither a number nor a numeric string,
            // so a bad value sets the speed to 0 rather than failing. The double is narrowed to
            // float.
            RenderSettings.flareFadeSpeed = (float)LuaDLL.lua_tonumber(L, 1);
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_flareStrength(IntPtr L)
        {
            LuaDLL.lua_pushnumber(L, RenderSettings.flareStrength);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_flareStrength(IntPtr L)
        {
            RenderSettings.flareStrength = (float)LuaDLL.lua_tonumber(L, 1);
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_fog(IntPtr L)
        {
            // Pushed as a Lua boolean, so Lua sees true or false rather than 1 or 0.
            LuaDLL.lua_pushboolean(L, RenderSettings.fog);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_fog(IntPtr L)
        {
            // lua_toboolean follows Lua truth: only nil and false turn fog off, so passing 0 turns
            // it on.
            RenderSettings.fog = LuaDLL.lua_toboolean(L, 1);
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_fogColor(IntPtr L)
        {
            LuaStatic.addGameObject2Lua(L, RenderSettings.fogColor, "Color");
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_fogColor(IntPtr L)
        {
            // Same nil handling as set_ambientLight: nil gives a fully transparent black fog
            // color.
            if (!LuaDLL.lua_isnil(L, 1))
            {
                RenderSettings.fogColor = (Color)Funcs.GetObj(L, 1);

            }
            else
            {
                RenderSettings.fogColor = new Color();
            }
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_fogDensity(IntPtr L)
        {
            LuaDLL.lua_pushnumber(L, RenderSettings.fogDensity);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_fogDensity(IntPtr L)
        {
            // No range check is made; the value is stored as given after narrowing to float.
            RenderSettings.fogDensity = (float)LuaDLL.lua_tonumber(L, 1);
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_fogEndDistance(IntPtr L)
        {
            LuaDLL.lua_pushnumber(L, RenderSettings.fogEndDistance);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_fogEndDistance(IntPtr L)
        {
            RenderSettings.fogEndDistance = (float)LuaDLL.lua_tonumber(L, 1);
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_fogMode(IntPtr L)
        {
            // The enum goes to Lua as its integer value, for example FogMode.Exponential as 2.
            LuaDLL.lua_pushinteger(L, (int)RenderSettings.fogMode);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_fogMode(IntPtr L)
        {
            // The integer is cast to FogMode without validation, so 3 selects ExponentialSquared
            // and an unlisted number is cast unchanged.
            RenderSettings.fogMode = (FogMode)LuaDLL.lua_tointeger(L, 1);
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_fogStartDistance(IntPtr L)
        {
            LuaDLL.lua_pushnumber(L, RenderSettings.fogStartDistance);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_fogStartDistance(IntPtr L)
        {
            // Start and end distances are set independently; nothing here keeps start below end.
            RenderSettings.fogStartDistance = (float)LuaDLL.lua_tonumber(L, 1);
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_haloStrength(IntPtr L)
        {
            LuaDLL.lua_pushnumber(L, RenderSettings.haloStrength);
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_haloStrength(IntPtr L)
        {
            RenderSettings.haloStrength = (float)LuaDLL.lua_tonumber(L, 1);
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_skybox(IntPtr L)
        {
            // A null skybox is passed with an empty type name instead of "Material", as get_pic
            // does in LuaRTT.
            Material ret = RenderSettings.skybox;
            if (ret == null)
            {
                LuaStatic.addGameObject2Lua(L, null, string.Empty);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, ret, "Material");

            }
            return 1;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int set_skybox(IntPtr L)
        {
            // Lua nil clears the skybox. Anything else is cast to Material, which throws
            // InvalidCastException for a non-null object of another type.
            if (!LuaDLL.lua_isnil(L, 1))
            {
                RenderSettings.skybox = (Material)Funcs.GetObj(L, 1);
            }
            else
            {
                RenderSettings.skybox = null;
            }
            return 0;
        }
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static public int get_isnil(IntPtr L)
        {
            IntPtr id = LuaDLL.lua_touserdata(L, 1);
            RenderSettings obj = null;
            object ot = null;
            // RenderSettings derives from UnityEngine.Object, whose overloaded == also reports a
            // destroyed object as null, so a stale entry reads as nil too.
            if (LuaRenderSettings.objs.TryGetValue((long)id, out ot))
            {
                obj = (RenderSettings)ot;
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
            // Each setfield pops the pushed callback and stores it under its name, leaving the
            // table at index -1 for the next pair.
            LuaDLL.lua_newtable(L);
            //成员变量
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_ambientLight));
            LuaDLL.lua_setfield(L, -2, "get_ambientLight");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_ambientLight));
            LuaDLL.lua_setfield(L, -2, "set_ambientLight");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_flareFadeSpeed));
            LuaDLL.lua_setfield(L, -2, "get_flareFadeSpeed");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_flareFadeSpeed));
            LuaDLL.lua_setfield(L, -2, "set_flareFadeSpeed");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_flareStrength));
            LuaDLL.lua_setfield(L, -2, "get_flareStrength");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_flareStrength));
            LuaDLL.lua_setfield(L, -2, "set_flareStrength");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_fog));
            LuaDLL.lua_setfield(L, -2, "get_fog");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_fog));
            LuaDLL.lua_setfield(L, -2, "set_fog");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_fogColor));
            LuaDLL.lua_setfield(L, -2, "get_fogColor");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_fogColor));
            LuaDLL.lua_setfield(L, -2, "set_fogColor");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_fogDensity));
            LuaDLL.lua_setfield(L, -2, "get_fogDensity");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_fogDensity));
            LuaDLL.lua_setfield(L, -2, "set_fogDensity");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_fogEndDistance));
            LuaDLL.lua_setfield(L, -2, "get_fogEndDistance");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_fogEndDistance));
            LuaDLL.lua_setfield(L, -2, "set_fogEndDistance");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_fogMode));
            LuaDLL.lua_setfield(L, -2, "get_fogMode");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_fogMode));
            LuaDLL.lua_setfield(L, -2, "set_fogMode");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_fogStartDistance));
            LuaDLL.lua_setfield(L, -2, "get_fogStartDistance");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_fogStartDistance));
            LuaDLL.lua_setfield(L, -2, "set_fogStartDistance");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_haloStrength));
            LuaDLL.lua_setfield(L, -2, "get_haloStrength");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_haloStrength));
            LuaDLL.lua_setfield(L, -2, "set_haloStrength");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_skybox));
            LuaDLL.lua_setfield(L, -2, "get_skybox");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_skybox));
            LuaDLL.lua_setfield(L, -2, "set_skybox");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            // The stack goes from [methods] to [methods, methods], and setglobal takes the copy as
            // mtRenderSettings. A new table then receives __index = methods and is published as
            // mtpRenderSettings before the last pop empties the stack.
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtRenderSettings");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpRenderSettings");
            LuaDLL.lua_pop(L, 1);
        }
        static public void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtRenderSettings");
            // Parents mtRenderSettings to mtpObject, not mtpMonoBehaviour as the other three
            // bindings do, so unresolved keys go through mtpObject's __index. mtpObject must
            // already be a global.
            LuaDLL.lua_getglobal(L, "mtpObject");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);

            // name and __gc live on the class table, not on mtRenderSettings.
            LuaDLL.lua_pushstring(L, "RenderSettings");
            LuaDLL.lua_setfield(L, -2, "name");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.GameObjectGC));
            LuaDLL.lua_setfield(L, -2, "__gc");

            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            // Trace: the stack is [mt, class, meta, createcstable]. The first pushvalue(-4) copies
            // mt; with five slots, -4 is class; with six, -4 is meta. This gives createcstable(mt,
            // class, meta).
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            // The call pops the function and its three arguments and keeps no result, so meta is
            // back at -1 and can be set as the class table's metatable. The class table then
            // becomes the global RenderSettings, and mt is popped.
            LuaDLL.lua_pcall(L, 3, 0, 0);
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "RenderSettings");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
