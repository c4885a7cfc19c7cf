using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using LuaInterface;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game per test process, started the way the start program starts it (in-process, frames
/// unpaced, LuaPath at tests/lua, no program update, loose files), talking to a game-server
/// stand-in that sends tests/data/packets.txt and whose printed lines collect in ServerLog.
/// </summary>
public static class Game
{
    public static readonly string Dir = AppContext.BaseDirectory;
    public static readonly List<string> Log = new List<string>();
    public static readonly List<string> ServerLog = new List<string>();
    static EntryPoint s_entry;
    static Process s_server;

    public static EntryPoint Entry
    {
        get
        {
            if (s_entry == null)
            {
                Application.logMessageReceived += (m, st, t) => { lock (Log) Log.Add(m); };
                int port;
                s_server = Server(out port, "game", "--port", "0", "--packets", Path.Combine(Dir, "data", "packets.txt"));
                new System.Threading.Thread(() =>
                {
                    string line;
                    while ((line = s_server.StandardOutput.ReadLine()) != null)
                    {
                        lock (ServerLog) ServerLog.Add(line);
                    }
                }) { IsBackground = true }.Start();
                AppDomain.CurrentDomain.ProcessExit += (o, e) => s_server.Kill();
                s_entry = GameStart.Boot(GameStart.LoadSettings(GameStart.DefaultSettingsFile, new[] {
                    "ServerIP=localhost", "ServerPort=" + port,
                    "LuaPath=" + Path.Combine(Dir, "lua"), "Paced=false", "SepFile=true", "NoProgramUpdate=true",
                    "PersistentDataPath=" + Path.Combine(Path.GetTempPath(), "gameclient-tests") }));
                Frames(300);
                Assert.True(Log.Contains("test game started"), string.Join("\n", Log));
            }
            return s_entry;
        }
    }

    public static IntPtr L { get { Ensure(); return wLua.L.L; } }

    public static void Ensure() { EntryPoint e = Entry; }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; ++i)
        {
            Player.Step();
        }
    }

    /// <summary>Runs a Lua chunk and returns its results joined by '|' (tostring of each).</summary>
    public static string Lua(string chunk)
    {
        IntPtr l = L;
        int top = LuaDLL.lua_gettop(l);
        if (LuaDLL.luaL_dostring(l, "local r = {(function() " + chunk + " end)()} for i = 1, table.maxn(r) do r[i] = tostring(r[i]) end return table.concat(r, '|')") != 0)
        {
            string err = LuaDLL.lua_tostring(l, -1);
            LuaDLL.lua_settop(l, top);
            throw new LuaException(err);
        }
        string s = LuaDLL.lua_tostring(l, -1);
        LuaDLL.lua_settop(l, top);
        return s;
    }

    /// <summary>Hands obj to Lua as the global name, the way the bindings push it.</summary>
    public static void SetGlobal(string name, object obj, string typeName)
    {
        LuaStatic.addGameObject2Lua(L, obj, typeName);
        LuaDLL.lua_setglobal(L, name);
    }

    /// <summary>Runs the start program in its own process and returns what it printed.</summary>
    public static string Start(params string[] args)
    {
        ProcessStartInfo psi = new ProcessStartInfo("dotnet");
        psi.ArgumentList.Add(Path.Combine(Dir, "start.dll"));
        psi.ArgumentList.Add("Paced=false");
        foreach (string a in args)
        {
            psi.ArgumentList.Add(a);
        }
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        using (Process p = Process.Start(psi))
        {
            string err = string.Empty;
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) err += e.Data + "\n"; };
            p.BeginErrorReadLine();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output + err;
        }
    }

    /// <summary>Starts a server stand-in (give it "--port", "0"); returns it once it listens, and its port.</summary>
    public static Process Server(out int port, params string[] args)
    {
        ProcessStartInfo psi = new ProcessStartInfo("dotnet");
        psi.ArgumentList.Add(Path.Combine(Dir, "servers.dll"));
        foreach (string a in args)
        {
            psi.ArgumentList.Add(a);
        }
        psi.RedirectStandardOutput = true;
        Process p = Process.Start(psi);
        string line = p.StandardOutput.ReadLine();
        Assert.Contains("listening", line);
        port = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
        return p;
    }
}
