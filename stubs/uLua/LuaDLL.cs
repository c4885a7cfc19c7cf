// Stand-in for the uLua runtime (LuaDLL, LuaState, LuaIndexes, LuaCSFunction,
// MonoPInvokeCallbackAttribute): the Lua 5.1 C API P/Invoked from Debian's liblua5.1.so.0.
// A C# exception thrown in a function Lua called never crosses the native frames: the function
// that lua_pushstdcallcfunction pushes catches it, returns an error marker, and a Lua wrapper
// raises it as a Lua error. lua_error throws LuaException carrying the value on top of the stack.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int LuaCSFunction(IntPtr L);

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    public static class LuaIndexes
    {
        public const int LUA_REGISTRYINDEX = -10000;
        public const int LUA_GLOBALSINDEX = -10002;
        public const int LUA_REFNIL = -1;
    }

    public enum LuaTypes { LUA_TNONE = -1, LUA_TNIL = 0, LUA_TBOOLEAN = 1, LUA_TLIGHTUSERDATA = 2, LUA_TNUMBER = 3, LUA_TSTRING = 4, LUA_TTABLE = 5, LUA_TFUNCTION = 6, LUA_TUSERDATA = 7 }

    /// <summary>A Lua error seen from C#: the message and traceback Lua produced.</summary>
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message) { }
    }

    public static class LuaDLL
    {
        const string LIB = "liblua5.1.so.0";
        public const int LUA_MULTRET = -1;

        // Every delegate handed to Lua stays referenced here for the life of the process.
        static readonly List<LuaCSFunction> s_keep = new List<LuaCSFunction>();

        // Calls f and raises a Lua error when it returned the marker and a message.
        const string WrapChunk =
            "local marker, error = ...\n" +
            "local function check(...)\n" +
            "  local a, b = ...\n" +
            "  if a == marker then error(b, 0) end\n" +
            "  return ...\n" +
            "end\n" +
            "return function(f) return function(...) return check(f(...)) end end\n";

        [DllImport(LIB)] public static extern IntPtr luaL_newstate();
        [DllImport(LIB)] public static extern void luaL_openlibs(IntPtr L);
        [DllImport(LIB)] public static extern void lua_close(IntPtr L);
        [DllImport(LIB)] public static extern int lua_gettop(IntPtr L);
        [DllImport(LIB)] public static extern void lua_settop(IntPtr L, int idx);
        [DllImport(LIB)] public static extern void lua_pushvalue(IntPtr L, int idx);
        [DllImport(LIB)] public static extern void lua_remove(IntPtr L, int idx);
        [DllImport(LIB)] public static extern void lua_insert(IntPtr L, int idx);
        [DllImport(LIB)] public static extern void lua_replace(IntPtr L, int idx);
        [DllImport(LIB)] public static extern int lua_type(IntPtr L, int idx);
        [DllImport(LIB, EntryPoint = "lua_isnumber")] static extern int lua_isnumber_(IntPtr L, int idx);
        [DllImport(LIB, EntryPoint = "lua_isstring")] static extern int lua_isstring_(IntPtr L, int idx);
        [DllImport(LIB)] public static extern double lua_tonumber(IntPtr L, int idx);
        [DllImport(LIB, EntryPoint = "lua_tointeger")] static extern IntPtr lua_tointeger_(IntPtr L, int idx);
        [DllImport(LIB, EntryPoint = "lua_toboolean")] static extern int lua_toboolean_(IntPtr L, int idx);
        [DllImport(LIB, EntryPoint = "lua_tolstring")] static extern IntPtr lua_tolstring_(IntPtr L, int idx, out UIntPtr len);
        [DllImport(LIB, EntryPoint = "lua_objlen")] static extern UIntPtr lua_objlen_(IntPtr L, int idx);
        [DllImport(LIB)] public static extern IntPtr lua_touserdata(IntPtr L, int idx);
        [DllImport(LIB)] public static extern void lua_pushnil(IntPtr L);
        [DllImport(LIB)] public static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(LIB)] public static extern void lua_pushlightuserdata(IntPtr L, IntPtr p);
        [DllImport(LIB, EntryPoint = "lua_pushinteger")] static extern void lua_pushinteger_(IntPtr L, IntPtr n);
        [DllImport(LIB, EntryPoint = "lua_pushlstring")] static extern void lua_pushlstring_(IntPtr L, byte[] s, UIntPtr len);
        [DllImport(LIB, EntryPoint = "lua_pushboolean")] static extern void lua_pushboolean_(IntPtr L, int b);
        [DllImport(LIB)] static extern void lua_pushcclosure(IntPtr L, LuaCSFunction fn, int n);
        [DllImport(LIB)] public static extern void lua_gettable(IntPtr L, int idx);
        [DllImport(LIB)] public static extern void lua_getfield(IntPtr L, int idx, string k);
        [DllImport(LIB)] public static extern void lua_rawget(IntPtr L, int idx);
        [DllImport(LIB)] public static extern void lua_rawgeti(IntPtr L, int idx, int n);
        [DllImport(LIB)] public static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(LIB)] public static extern IntPtr lua_newuserdata(IntPtr L, UIntPtr size);
        [DllImport(LIB)] public static extern int lua_getmetatable(IntPtr L, int idx);
        [DllImport(LIB)] public static extern void lua_settable(IntPtr L, int idx);
        [DllImport(LIB)] public static extern void lua_setfield(IntPtr L, int idx, string k);
        [DllImport(LIB)] public static extern void lua_rawset(IntPtr L, int idx);
        [DllImport(LIB)] public static extern void lua_rawseti(IntPtr L, int idx, int n);
        [DllImport(LIB)] public static extern int lua_setmetatable(IntPtr L, int idx);
        [DllImport(LIB)] public static extern int lua_pcall(IntPtr L, int nargs, int nresults, int errfunc);
        [DllImport(LIB)] public static extern int lua_next(IntPtr L, int idx);
        [DllImport(LIB)] public static extern int luaL_ref(IntPtr L, int t);
        [DllImport(LIB)] public static extern void luaL_unref(IntPtr L, int t, int reference);
        [DllImport(LIB)] static extern int luaL_loadbuffer(IntPtr L, byte[] buff, UIntPtr sz, string name);

        public static bool lua_isnumber(IntPtr L, int idx) { return lua_isnumber_(L, idx) != 0; }
        public static bool lua_isstring(IntPtr L, int idx) { return lua_isstring_(L, idx) != 0; }
        public static bool lua_isnil(IntPtr L, int idx) { return lua_type(L, idx) == (int)LuaTypes.LUA_TNIL; }
        public static bool lua_istable(IntPtr L, int idx) { return lua_type(L, idx) == (int)LuaTypes.LUA_TTABLE; }
        public static bool lua_isfunction(IntPtr L, int idx) { return lua_type(L, idx) == (int)LuaTypes.LUA_TFUNCTION; }
        public static bool lua_isboolean(IntPtr L, int idx) { return lua_type(L, idx) == (int)LuaTypes.LUA_TBOOLEAN; }
        public static bool lua_isuserdata(IntPtr L, int idx)
        {
            int t = lua_type(L, idx);
            return t == (int)LuaTypes.LUA_TUSERDATA || t == (int)LuaTypes.LUA_TLIGHTUSERDATA;
        }
        public static int lua_tointeger(IntPtr L, int idx) { return (int)(long)lua_tointeger_(L, idx); }
        public static float lua_tofloat(IntPtr L, int idx) { return (float)lua_tonumber(L, idx); }
        public static bool lua_toboolean(IntPtr L, int idx) { return lua_toboolean_(L, idx) != 0; }
        public static int lua_objlen(IntPtr L, int idx) { return (int)(ulong)lua_objlen_(L, idx); }
        public static void lua_pop(IntPtr L, int n) { lua_settop(L, -n - 1); }
        public static void lua_newtable(IntPtr L) { lua_createtable(L, 0, 0); }
        public static void lua_getglobal(IntPtr L, string name) { lua_getfield(L, LuaIndexes.LUA_GLOBALSINDEX, name); }
        public static void lua_setglobal(IntPtr L, string name) { lua_setfield(L, LuaIndexes.LUA_GLOBALSINDEX, name); }
        public static void lua_pushinteger(IntPtr L, int n) { lua_pushinteger_(L, (IntPtr)n); }
        public static void lua_pushboolean(IntPtr L, bool b) { lua_pushboolean_(L, b ? 1 : 0); }
        public static void lua_pushlstring(IntPtr L, byte[] s, int len) { lua_pushlstring_(L, s, (UIntPtr)(uint)len); }

        /// <summary>Pushes the string as UTF-8; null pushes nil.</summary>
        public static void lua_pushstring(IntPtr L, string s)
        {
            if (s == null)
            {
                lua_pushnil(L);
                return;
            }
            byte[] b = Encoding.UTF8.GetBytes(s);
            lua_pushlstring(L, b, b.Length);
        }

        /// <summary>The bytes of a string or number value, or null for other types.</summary>
        public static byte[] lua_tolstring(IntPtr L, int idx)
        {
            UIntPtr len;
            IntPtr p = lua_tolstring_(L, idx, out len);
            if (p == IntPtr.Zero)
            {
                return null;
            }
            byte[] b = new byte[(int)(ulong)len];
            Marshal.Copy(p, b, 0, b.Length);
            return b;
        }

        public static string lua_tostring(IntPtr L, int idx)
        {
            byte[] b = lua_tolstring(L, idx);
            return b == null ? null : Encoding.UTF8.GetString(b);
        }

        public static int luaL_loadstring(IntPtr L, string chunk) { return luaL_loadstring(L, chunk, chunk); }
        public static int luaL_loadstring(IntPtr L, string chunk, string name)
        {
            byte[] b = Encoding.UTF8.GetBytes(chunk);
            return luaL_loadbuffer(L, b, (UIntPtr)(uint)b.Length, name);
        }

        /// <summary>Loads and runs the chunk; nonzero on failure with the message on top.</summary>
        public static int luaL_dostring(IntPtr L, string chunk)
        {
            int r = luaL_loadstring(L, chunk);
            return r != 0 ? r : lua_pcall(L, 0, LUA_MULTRET, 0);
        }

        /// <summary>Raises the value on top as an error: throws LuaException with it (popped).</summary>
        public static int lua_error(IntPtr L)
        {
            // Lua's own lua_error passes the error value on unchanged, whatever its type. Here
            // only a string or number survives, as the LuaException message. Any other error
            // object, such as a table, is replaced by a message naming its numeric type code, and
            // the object itself is lost.
            string msg = lua_tostring(L, -1) ?? ("(error object is a " + lua_type(L, -1) + " value)");
            lua_pop(L, 1);
            throw new LuaException(msg);
        }

        /// <summary>
        /// Pushes the function as a Lua function. Exceptions it throws become Lua errors raised by a
        /// Lua wrapper, so no C# exception unwinds through Lua's C frames.
        /// </summary>
        public static void lua_pushstdcallcfunction(IntPtr L, LuaCSFunction func)
        {
            LuaCSFunction guarded = delegate(IntPtr l)
            {
                string error;
                try
                {
                    return func(l);
                }
                catch (LuaException e)
                {
                    error = e.Message;
                }
                catch (Exception e)
                {
                    error = Traceback(l, e.GetType().Name + ": " + e.Message);
                }
                lua_getfield(l, LuaIndexes.LUA_REGISTRYINDEX, "luadll.errormarker");
                lua_pushstring(l, error);
                return 2;
            };
            s_keep.Add(guarded);
            lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "luadll.wrap");
            if (lua_isnil(L, -1))
            {
                lua_pop(L, 1);
                lua_newtable(L);
                lua_pushvalue(L, -1);
                lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, "luadll.errormarker");
                luaL_loadstring(L, WrapChunk, "=luadll.wrap");
                lua_insert(L, -2);
                lua_getglobal(L, "error");
                lua_pcall(L, 2, 1, 0);
                lua_pushvalue(L, -1);
                lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, "luadll.wrap");
            }
            // uLua pushes the delegate itself as a C function. Here the closure is instead passed
            // to the cached wrapper, and the value left on the stack is the Lua function that the
            // wrapper returns. Lua code therefore sees a Lua function, not a C function, for
            // example in what debug.getinfo reports.
            lua_pushcclosure(L, guarded, 0);
            lua_pcall(L, 1, 1, 0);
        }

        static string Traceback(IntPtr L, string msg)
        {
            lua_getglobal(L, "debug");
            lua_getfield(L, -1, "traceback");
            lua_remove(L, -2);
            lua_pushstring(L, msg);
            lua_pushinteger(L, 2);
            lua_pcall(L, 2, 1, 0);
            string r = lua_tostring(L, -1) ?? msg;
            lua_pop(L, 1);
            return r;
        }
    }
}
