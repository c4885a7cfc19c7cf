/*
 * Maps C# objects to Lua userdata and back, and moves vectors between Lua tables and Unity
 * structs. addGameObject2Lua makes a pointer-sized userdata whose address keys objs, attaches a
 * metatable with a __gc hook, and records the userdata in a per-frame cache held both in
 * m_frameCache and in a registry table. GameObjectGC and removeGameObjectFrameCache undo those two
 * records, and Funcs.GetObj leads back from a stack slot to the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LuaInterface
{
    /// <summary>
    /// The object bridge: C# objects reach Lua as userdata whose address keys objs, with the
    /// metatable mtp&lt;typeName&gt; of their binding. Within one frame an object pushed again gives
    /// back the same userdata, until unbind drops it from that cache.
    /// </summary>
    public static class LuaStatic
    {
        /// <summary>
        /// Keyed by userdata address; an entry lives until Lua collects its userdata and
        /// GameObjectGC removes it.
        /// </summary>
        public static readonly Dictionary<long, object> objs = new Dictionary<long, object>();
        public static string BaseDir;

        /// <summary>
        /// Reference equality keeps objects that override Equals from sharing one userdata.
        /// </summary>
        static readonly Dictionary<object, long> m_frameCache = new Dictionary<object, long>(ReferenceEqualityComparer.Instance);
        static int m_cacheFrame = -1;
        static IntPtr m_cacheState;
        const string FrameCacheKey = "luastatic.framecache";

        // X.name reads mtX.get_name(), X.name = v calls mtX.set_name(v): the static accessors take
        // the value alone, in slot 1.
        const string CreateCsTable =
            "function createcstable(mt, meta, t)\n" +
            "  t.__index = function(_, k)\n" +
            "    local get = mt['get_' .. k]\n" +
            "    if get then return get() end\n" +
            "    return mt[k]\n" +
            "  end\n" +
            "  t.__newindex = function(tbl, k, v)\n" +
            "    local set = mt['set_' .. k]\n" +
            "    if set then set(v) else rawset(tbl, k, v) end\n" +
            "  end\n" +
            "end\n";

        public static void Register(IntPtr L)
        {
            // On failure the error message is on the stack top, and lua_error raises it in Lua.
            if (LuaDLL.luaL_dostring(L, CreateCsTable) != 0)
            {
                LuaDLL.lua_error(L);
            }
        }

        public static void addGameObject2Lua(IntPtr L, object obj, string typeName)
        {
            if (obj == null)
            {
                LuaDLL.lua_pushnil(L);
                return;
            }
            PushFrameCache(L);
            long cached;
            if (m_frameCache.TryGetValue(obj, out cached))
            {
                LuaDLL.lua_pushnumber(L, cached);
                LuaDLL.lua_rawget(L, -2);
                LuaDLL.lua_remove(L, -2);
                return;
            }
            // Only the block's address is used, as the objs key; its contents are never written.
            IntPtr ud = LuaDLL.lua_newuserdata(L, (UIntPtr)IntPtr.Size);
            objs[(long)ud] = obj;
            LuaDLL.lua_getglobal(L, "mtp" + typeName);
            if (!LuaDLL.lua_istable(L, -1))
            {
                LuaDLL.lua_pop(L, 1);
                // Types without an mtp table share one plain metatable, made once and kept in the
                // registry.
                LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "luastatic.mtpdefault");
                if (!LuaDLL.lua_istable(L, -1))
                {
                    LuaDLL.lua_pop(L, 1);
                    LuaDLL.lua_newtable(L);
                    LuaDLL.lua_pushvalue(L, -1);
                    LuaDLL.lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, "luastatic.mtpdefault");
                }
            }
            // Every wrapper's metatable drops its entry when Lua collects it.
            LuaDLL.lua_getfield(L, -1, "__gc");
            bool hasGc = !LuaDLL.lua_isnil(L, -1);
            LuaDLL.lua_pop(L, 1);
            if (!hasGc)
            {
                LuaDLL.lua_pushstdcallcfunction(L, GameObjectGC);
                LuaDLL.lua_setfield(L, -2, "__gc");
            }
            // Pops the metatable onto ud; the stack is now [cache, ud].
            LuaDLL.lua_setmetatable(L, -2);
            m_frameCache[obj] = (long)ud;
            LuaDLL.lua_pushnumber(L, (long)ud);
            LuaDLL.lua_pushvalue(L, -2);
            // Stores cache[address] = ud, leaving [cache, ud]; the cache table keeps ud reachable,
            // so Lua cannot collect it until the table is replaced in a later frame.
            LuaDLL.lua_rawset(L, -4);
            LuaDLL.lua_remove(L, -2);
        }

        // Pushes this frame's cache table (userdata address -> userdata), starting a new one each frame.
        static void PushFrameCache(IntPtr L)
        {
            // A new frame, or a different Lua state, starts empty on both sides; the old registry
            // table becomes garbage.
            if (m_cacheFrame != Time.frameCount || m_cacheState != L)
            {
                m_cacheFrame = Time.frameCount;
                m_cacheState = L;
                m_frameCache.Clear();
                LuaDLL.lua_newtable(L);
                LuaDLL.lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, FrameCacheKey);
            }
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, FrameCacheKey);
        }

        public static bool GetObj(IntPtr ud, out object obj)
        {
            obj = null;
            return ud != IntPtr.Zero && objs.TryGetValue((long)ud, out obj) && obj != null;
        }

        public static void RemoveGameObject(IntPtr ud)
        {
            objs.Remove((long)ud);
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GameObjectGC(IntPtr L)
        {
            RemoveGameObject(LuaDLL.lua_touserdata(L, 1));
            return 0;
        }

        /// <summary>unbind: the next push of this object makes a new userdata.</summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int removeGameObjectFrameCache(IntPtr L)
        {
            IntPtr ud = LuaDLL.lua_touserdata(L, 1);
            object obj;
            // Acts only if the object is live and cached this frame; the objs entry stays, so the
            // old userdata still works.
            if (GetObj(ud, out obj) && m_frameCache.Remove(obj))
            {
                PushFrameCache(L);
                LuaDLL.lua_pushnumber(L, (long)ud);
                LuaDLL.lua_pushnil(L);
                LuaDLL.lua_rawset(L, -3);
                LuaDLL.lua_pop(L, 1);
            }
            return 0;
        }

        /// <summary>Pushes msg followed by the Lua call stack.</summary>
        public static void traceback(IntPtr L, string msg)
        {
            LuaDLL.lua_getglobal(L, "debug");
            LuaDLL.lua_getfield(L, -1, "traceback");
            LuaDLL.lua_remove(L, -2);
            LuaDLL.lua_pushstring(L, msg);
            // debug.traceback(msg) returns one string, so the stack grows by exactly one.
            LuaDLL.lua_pcall(L, 1, 1, 0);
        }

        public static string GetTraceBack(IntPtr L, string msg)
        {
            traceback(L, msg);
            string s = LuaDLL.lua_tostring(L, -1);
            LuaDLL.lua_pop(L, 1);
            return s;
        }

        static float Field(IntPtr L, int idx, string k)
        {
            LuaDLL.lua_getfield(L, idx, k);
            // A missing or non-numeric field reads as 0.
            float f = (float)LuaDLL.lua_tonumber(L, -1);
            LuaDLL.lua_pop(L, 1);
            return f;
        }

        static int Absolute(IntPtr L, int idx)
        {
            // Field pushes values, which would shift relative indices; for example, with 3 slots,
            // -1 becomes 3. Pseudo-indices such as the registry are kept.
            return idx < 0 && idx > LuaIndexes.LUA_REGISTRYINDEX ? LuaDLL.lua_gettop(L) + idx + 1 : idx;
        }

        public static Vector3 ReadVector3FromLua(IntPtr L, int idx)
        {
            idx = Absolute(L, idx);
            return new Vector3(Field(L, idx, "x"), Field(L, idx, "y"), Field(L, idx, "z"));
        }

        public static Vector4 ReadVector4FromLua(IntPtr L, int idx)
        {
            idx = Absolute(L, idx);
            return new Vector4(Field(L, idx, "x"), Field(L, idx, "y"), Field(L, idx, "z"), Field(L, idx, "w"));
        }

        static void SetField(IntPtr L, string k, float v)
        {
            LuaDLL.lua_pushnumber(L, v);
            // The new value is at -1 and the table at -2; setfield pops the value.
            LuaDLL.lua_setfield(L, -2, k);
        }

        public static void WriteVector3ToLua(IntPtr L, Vector3 v)
        {
            LuaDLL.lua_newtable(L);
            SetField(L, "x", v.x);
            SetField(L, "y", v.y);
            SetField(L, "z", v.z);
        }

        public static void WriteVector4ToLua(IntPtr L, Vector4 v)
        {
            WriteVector3ToLua(L, new Vector3(v.x, v.y, v.z));
            SetField(L, "w", v.w);
        }
    }

    public static class Funcs
    {
        /// <summary>The live object behind the userdata at idx, or null.</summary>
        public static object GetObj(IntPtr L, int idx)
        {
            object obj;
            if (!LuaDLL.lua_isuserdata(L, idx) || !LuaStatic.GetObj(LuaDLL.lua_touserdata(L, idx), out obj))
            {
                return null;
            }
            UnityEngine.Object uo = obj as UnityEngine.Object;
            // A destroyed Unity object still exists as a C# reference but converts to false, so it
            // reads as null; other objects pass through.
            return (!ReferenceEquals(uo, null) && !uo) ? null : obj;
        }
    }

    /// <summary>A Lua function kept in the registry.</summary>
    public class LUACALLBACKFUNC
    {
        /// <summary>
        /// A reference into the Lua registry that keeps the function alive.
        /// </summary>
        public int funcRef;
        public LUACALLBACKFUNC(int funcRef)
        {
            this.funcRef = funcRef;
        }
    }
}

public static class wLua
{
    public static LuaInterface.LuaState L;
}
