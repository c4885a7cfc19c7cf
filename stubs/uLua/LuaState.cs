// Stand-in for the uLua runtime's LuaState: one Lua 5.1 state with the standard libraries,
// print sent to the Unity log, calls that throw LuaException on a Lua error (Call) or leave
// the error on top (PCall), Preload pointing the module loader at LuaStatic.BaseDir, and
// RegisterCSFuncs running every binding's Register, then every SetMtLink.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace LuaInterface
{
    public class LuaState : IDisposable
    {
        public IntPtr L;

        public LuaState()
        {
            L = LuaDLL.luaL_newstate();
            LuaDLL.luaL_openlibs(L);
            LuaDLL.lua_pushstdcallcfunction(L, Print);
            LuaDLL.lua_setglobal(L, "print");
        }

        static int Print(IntPtr L)
        {
            int n = LuaDLL.lua_gettop(L);
            StringBuilder sb = new StringBuilder();
            LuaDLL.lua_getglobal(L, "tostring");
            for (int i = 1; i <= n; ++i)
            {
                LuaDLL.lua_pushvalue(L, -1);
                LuaDLL.lua_pushvalue(L, i);
                LuaDLL.lua_pcall(L, 1, 1, 0);
                sb.Append(i > 1 ? "\t" : string.Empty).Append(LuaDLL.lua_tostring(L, -1));
                LuaDLL.lua_pop(L, 1);
            }
            LuaDLL.lua_pop(L, 1);
            UnityEngine.Debug.Log(sb.ToString());
            return 0;
        }

        /// <summary>Calls the function below nArgs arguments, dropping results; a Lua error throws LuaException.</summary>
        public void Call(int nArgs)
        {
            if (!PCall(nArgs, 0))
            {
                string msg = LuaDLL.lua_tostring(L, -1);
                LuaDLL.lua_pop(L, 1);
                throw new LuaException(msg);
            }
        }

        /// <summary>Protected call with a traceback handler; false leaves the error message on top.</summary>
        public bool PCall(int nArgs, int nResults)
        {
            int func = LuaDLL.lua_gettop(L) - nArgs;
            LuaDLL.lua_getglobal(L, "debug");
            LuaDLL.lua_getfield(L, -1, "traceback");
            LuaDLL.lua_remove(L, -2);
            LuaDLL.lua_insert(L, func);
            int status = LuaDLL.lua_pcall(L, nArgs, nResults, func);
            LuaDLL.lua_remove(L, func);
            return status == 0;
        }

        /// <summary>Lets require find modules under LuaStatic.BaseDir.</summary>
        public bool Preload()
        {
            string dir = string.IsNullOrEmpty(LuaStatic.BaseDir) ? "." : LuaStatic.BaseDir.TrimEnd('/');
            LuaDLL.lua_getglobal(L, "package");
            LuaDLL.lua_pushstring(L, dir + "/?.lua;" + dir + "/?/init.lua");
            LuaDLL.lua_setfield(L, -2, "path");
            LuaDLL.lua_pop(L, 1);
            return true;
        }

        /// <summary>Publishes the C# bindings: LuaStatic first, then every Register, then every SetMtLink.</summary>
        public void RegisterCSFuncs()
        {
            LuaStatic.Register(L);
            List<Type> bindings = new List<Type>();
            foreach (Type t in typeof(LuaState).Assembly.GetTypes())
            {
                if (t.Namespace == "LuaInterface" && t.GetMethod("SetMtLink", BindingFlags.Public | BindingFlags.Static) != null)
                {
                    bindings.Add(t);
                }
            }
            bindings.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            foreach (Type t in bindings)
            {
                t.GetMethod("Register", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { L });
            }
            foreach (Type t in bindings)
            {
                t.GetMethod("SetMtLink", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { L });
            }
            UnityEngine.Debug.Log("Lua bindings: " + bindings.Count + " classes");
        }

        public void Dispose()
        {
            if (L != IntPtr.Zero)
            {
                LuaDLL.lua_close(L);
                L = IntPtr.Zero;
            }
        }
    }
}
