/*
 * Starts the game from command-line style arguments and checks its text output, then drives the
 * running game through the Game helper and its entry point. The first test checks that startup
 * markers appear in a fixed order and that every later tick is numbered and timed correctly. The
 * second checks that startup stops early when the packages fail to open. The rest cover timers,
 * log-file filtering, pause callbacks and the brush-list flag. Tests that change settings on
 * Game.Entry put them back in finally blocks.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using LuaInterface;
using UnityEngine;
using Xunit;

public class StartupTests
{
    /// <summary>
    /// Passed as LuaPath and expected back verbatim in the startup log and in the StartGame
    /// arguments.
    /// </summary>
    static readonly string LuaDir = Path.Combine(Game.Dir, "lua", "startup");

    [Fact]
    public void StartRunsEveryStepInOrderThenTicksOnceAFrame()
    {
        string o = Game.Start("-sepfile", "-noprogramupdate", "--frames", "200", "LuaPath=" + LuaDir,
                              "UserName=ann", "Password=pw1", "ServerPort=4321", "WriteLogLevel=Warning");
        string assets = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(GameStart.DefaultSettingsFile), "../data")) + "/./Assets";
        string[] steps = { "before exp_clear_luastate", "Lua bindings: ", "JavaInitFinish", "AssetsPath: " + assets,
                           "LuaPath:" + LuaDir, "log file: ", "native log ready", "program update: off", "After Update: ",
                           "success to open pck", "GameLuaInterface: ", "startup preload\t1", "startup preload\t2",
                           "startup preload\t3", "After preload: ", "startup SetUserName\tann\tpw1\tlocalhost\t4321",
                           "startup SetCreateConsole\tfalse", "startup GetGameDataSendFilter", "startup GetDontReleaseResPath",
                           "startup StartGame\ttrue\t" + assets + "\t" + LuaDir + "\tassets://res_base\t3\t2",
                           "startup TickGame\t1\t", "start: ran 200 frames\n" };
        // Each search starts just past the previous match, so a marker found only earlier in the
        // output fails the check. This tests order as well as presence.
        int at = 0;
        foreach (string s in steps)
        {
            // Ordinal comparison matches the raw log text without culture rules.
            int i = o.IndexOf(s, at, StringComparison.Ordinal);
            Assert.True(i >= 0, "missing in order: " + s + "\n" + o);
            at = i + s.Length;
        }
        // Group 1 is the tick counter and group 2 the frame delta printed after it.
        MatchCollection ticks = Regex.Matches(o, "startup TickGame\t(\\d+)\t(\\S+)");
        for (int i = 0; i < ticks.Count; ++i)
        {
            // Ticks must count 1, 2, 3 with no gap or repeat.
            Assert.Equal((i + 1).ToString(), ticks[i].Groups[1].Value);
            // Invariant culture keeps '.' as the decimal point whatever the machine locale. The
            // delta must equal 1/30 to 5 decimal places.
            Assert.Equal(1f / 30f, float.Parse(ticks[i].Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture), 5);
        }
        // The two logos take 2 s of game time each (120 frames at 30 a second) before the update.
        Assert.InRange(ticks.Count, 60, 80);

        // The checks below expect player and secret, not the ann and pw1 passed to Start above, so
        // they read the game state that Game.Ensure provides.
        Game.Ensure();
        // Key 200 must be present and key 201 must map to itself.
        Assert.True(ECGameSession.GameDataSendFilterList.ContainsKey(200) && ECGameSession.GameDataSendFilterList[201] == 201);
        Assert.Equal("player|secret|localhost|true", Game.Lua("return seen.user[1], seen.user[2], seen.user[3], seen.user[4] == " + Game.Entry.ServerPort));
        Transform bg = null;
        // Keeps the last child of the UI root that holds Group_Bottom/Img_Logo.
        foreach (Transform t in GUIRoot.GetUIRootObj().transform)
        {
            bg = t.Find("Group_Bottom/Img_Logo") != null ? t : bg;
        }
        Assert.True(bg.Find("InitTip").gameObject.activeSelf && bg.Find("Group_Bottom/Img_Logo").gameObject.activeSelf);
    }

    [Fact]
    public void StartWithoutPackagesStopsWithThePackageError()
    {
        // No -sepfile here, and the run is expected to fail at the package step.
        string o = Game.Start("-noprogramupdate", "--frames", "400", "LuaPath=" + LuaDir);
        Assert.Contains("Failed to open: package/3rd.png", o);
        Assert.Contains("Failed to initialize file packages", o);
        Assert.DoesNotContain("startup preload", o);
        // The run quits on its own after at most three digits' worth of frames, short of the 400
        // asked for.
        Assert.Matches("start: ran [0-9]{1,3} frames, quit", o);
    }

    /// <summary>
    /// st_on returns a Lua closure, and luaL_ref pops it into the registry. The returned reference
    /// is the callback handle that AddTimer takes. A non-zero dostring result means the chunk
    /// failed.
    /// </summary>
    static int Ref(string name)
    {
        Assert.Equal(0, LuaDLL.luaL_dostring(Game.L, "return st_on('" + name + "')"));
        return LuaDLL.luaL_ref(Game.L, LuaIndexes.LUA_REGISTRYINDEX);
    }

    [Fact]
    public void TimersFireAtTheirPeriodOnceLateAfterResetAndStopWhenRemoved()
    {
        EntryPoint ep = Game.Entry;
        // Each callback appends its name followed by the ticks elapsed since st_base, so "r3"
        // means r fired 3 ticks after setup.
        Game.Lua("st_fired = {} st_base = ticks function st_on(n) return function(id) st_fired[#st_fired + 1] = n .. (ticks - st_base) end end");
        // 0.11 s at 1/30 s a frame: due in frames 4, 7, 10; a timer's callback sees the ticks of
        // the frames before it in Update and of its own frame in LateUpdate.
        int rep = ep.AddTimer(0.11f, false, Ref("r"), false);
        // Going by the expected output, true in the second argument makes a timer fire once, and
        // true in the fourth makes it fire in LateUpdate.
        ep.AddTimer(0.11f, true, Ref("o"), false);
        ep.AddTimer(0.11f, true, Ref("l"), true);
        int reset = ep.AddTimer(0.11f, true, Ref("s"), false);
        Game.Frames(2);
        // Restarts s's period after frame 2, so it comes due 3 frames later, at 5, instead of at
        // 3.
        ep.ResetTimer(reset);
        Game.Frames(8);
        ep.RemoveTimer(rep);
        Game.Frames(10);
        // r repeats at 3, 6 and 9 and is removed after frame 10, so it never fires at 12. o fires
        // once, l's LateUpdate sees its own frame's tick (4), and s fires at 5.
        Assert.Equal("r3 o3 l4 s5 r6 r9", Game.Lua("return table.concat(st_fired, ' ')"));
    }

    [Fact]
    public void LogFilePauseAndBrushListFlag()
    {
        EntryPoint ep = Game.Entry;
        try
        {
            // At Warning, the Info-level Debug.Log must not reach the log file.
            ep.WriteLogLevel = ECLogLevel.Warning;
            Debug.Log("startup below level");
            Debug.LogWarning("startup at level");
            // With file writing off, even a Warning must stay out of the file.
            ep.WriteLogFile = false;
            Debug.LogWarning("startup file off");
        }
        finally
        {
            // Restores the defaults so later tests log as usual.
            ep.WriteLogFile = true;
            ep.WriteLogLevel = ECLogLevel.Info;
        }
        string log = File.ReadAllText(ECLogFile.LogPath);
        Assert.Contains("[Warning] startup at level\n", log);
        Assert.DoesNotContain("startup below level", log);
        Assert.DoesNotContain("startup file off", log);

        // Each pause change is expected to land in the Lua calls table as OnApplicationPause with
        // its flag, and the last two entries are read back.
        Player.Pause(true);
        Player.Pause(false);
        Assert.Equal("OnApplicationPause|true|OnApplicationPause|false", Game.Lua("local a, b = calls[#calls - 1], calls[#calls] return a[1], a[2], b[1], b[2]"));

        string dir = Path.Combine(Path.GetTempPath(), "startup-brush");
        Directory.CreateDirectory(Path.Combine(dir, "config"));
        // Saved and written back in finally, because the flag is cached on the entry point.
        int flag = ep.GetBrushListFlag();
        try
        {
            StreamingAssetHelper.SetDebugBaseDir(dir);
            File.WriteAllText(Path.Combine(dir, "config", "local_version.xml"), "<version value=\"1\"><brushListFlag value=\"2\"/></version>");
            // -1 makes GetBrushListFlag read local_version.xml again from the debug base dir
            // instead of using the cached value.
            ep.brushListFlag = -1;
            Assert.Equal(2, ep.GetBrushListFlag());
            File.WriteAllText(Path.Combine(dir, "config", "local_version.xml"), "<version value=\"1\"/>");
            ep.brushListFlag = -1;
            // With no brushListFlag element, the flag reads as 0.
            Assert.Equal(0, ep.GetBrushListFlag());
        }
        finally
        {
            StreamingAssetHelper.SetDebugBaseDir(ep.AssetsPath);
            ep.brushListFlag = flag;
            Directory.Delete(dir, true);
        }
    }
}
