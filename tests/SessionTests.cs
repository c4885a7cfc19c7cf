/*
 * Sends move packets through ECGameSession and matches the lines the server logs for them. It then
 * checks how received packets were decoded into the Lua handler records, the time sync, the
 * keep-alive ping, and a set of Lua-exposed time and state functions. Tests that read handler
 * records call Received first. Received waits on Lua tables that persist across tests, so each of
 * them reads the same recorded calls. WaitServerLog polls the shared server log from a mark, and
 * Reader fetches BinaryReader objects that Lua keeps in prtcreaders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LANRAREL;
using LANRAREL.Common;
using LuaInterface;
using UnityEngine;
using Xunit;

// The game session against the fixture's game-server stand-in: what tests/data/packets.txt sends
// reaches the handlers of tests/lua/session.lua (prtc[name]: one string per call, in order).
public class SessionTests
{
    // Connects the session (once per process) and runs frames until every packet has reached Lua
    // (the unknown id 999 comes last).
    static void Received()
    {
        Game.Ensure();
        ECGameSession.Instance();
        Stopwatch sw = Stopwatch.StartNew();
        // Gives up silently after 10 seconds. The asserts that follow then show which handlers got
        // nothing.
        while (Game.Lua("return #(prtc.ProcessGameDataSend or {})") != "2" && sw.ElapsedMilliseconds < 10000)
        {
            Game.Frames(1);
            Thread.Sleep(10);
        }
    }

    static string Got(string name)
    {
        // A missing handler table yields an empty string. Calls are joined with ' ; '.
        return Game.Lua("return table.concat(prtc." + name + " or {}, ' ; ')");
    }

    static string WaitServerLog(string prefix, int from)
    {
        Stopwatch sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < 10000)
        {
            lock (Game.ServerLog)
            {
                // Skip(from) ignores lines logged before the caller's mark. The method returns
                // null after 10 seconds without a match.
                string line = Game.ServerLog.Skip(from).FirstOrDefault(s => s.StartsWith(prefix));
                if (line != null)
                {
                    return line;
                }
            }
            Thread.Sleep(10);
        }
        return null;
    }

    [Fact]
    public void SendGameData_MovesArriveAtServerWithTheirFields()
    {
        Game.Ensure();
        int from;
        // Marks the log length before sending, so only lines from this test can match.
        lock (Game.ServerLog) from = Game.ServerLog.Count;
        player_move move = new player_move();
        move.pos = new Vector3(1.5f, -2f, 3.25f);
        move.timestamp = 123456;
        move.flags = (ushort)(GP_MOVE_FLAG.GP_MOVE_WALK | GP_MOVE_FLAG.GP_MOVE_HAS_FACE_DIR);
        // 0x0102 is expected in the log as 258. WALK|HAS_FACE_DIR is expected as flags 0x0011.
        move.move_dir = 0x0102;
        move.use_time = 200;
        move.speed = 500;
        move.move_stamp = 7;
        move.face_dir = 90;
        ECGameSession.Instance().SendGameData(move);
        player_skill_move skill = new player_skill_move();
        skill.pos = new Vector3(4f, 5f, 6f);
        // The expected log keeps this timestamp signed. It also shows face_dir as '-' when
        // HAS_FACE_DIR is not set, and unset fields as 0.
        skill.timestamp = -1;
        skill.flags = (ushort)GP_MOVE_FLAG.GP_MOVE_STOP;
        skill.speed = 1;
        skill.face_dir = 33;
        ECGameSession.Instance().SendGameData(skill);

        Assert.Equal("cmd player_move type=1 pos=(1.50,-2.00,3.25) timestamp=123456 flags=0x0011[WALK|HAS_FACE_DIR]"
            + " move_dir=258 face_dir=90 use_time=200 speed=500 move_stamp=7", WaitServerLog("cmd player_move", from));
        Assert.Equal("cmd player_skill_move type=116 pos=(4.00,5.00,6.00) timestamp=-1 flags=0x0008[STOP]"
            + " move_dir=0 face_dir=- use_time=0 speed=1 move_stamp=0", WaitServerLog("cmd player_skill_move", from));
    }

    [Fact]
    public void GameDataSend_ReachesEachLuaHandlerDecoded()
    {
        Received();
        Assert.Equal("0,1001,1.5,-2.25,100,90,2,350", Got("OnObjectMove"));
        Assert.Equal("0,1002,3,4,5.5,7", Got("OnPlayerTeamFollowMove"));
        Assert.Equal("0,1003", Got("OnPlayerEnterTeamFollow"));
        Assert.Equal("0,1004", Got("OnPlayerLeaveTeamFollow"));
        Assert.Equal("0,1005,180,12", Got("OnObjectTurn"));
        Assert.Equal("0,1006,{1=3 2=-5 3=4 4=100}", Got("OnObjectNotifyPropDelta"));
        Assert.Equal("0,5001,100,200,300", Got("OnObjectStopSession"));

        // The filtered id 200 and the unknown 999 go to ProcessGameDataSend with the reader just
        // past the id.
        Assert.Equal("200,userdata,0 ; 999,userdata,0", Got("ProcessGameDataSend"));
        BinaryReader filtered = Reader(1);
        // Position 2 means the id filled the first two bytes and the packet body is still unread.
        Assert.Equal(2, filtered.BaseStream.Position);
        Assert.Equal(0x11223344, filtered.ReadInt32());
        Assert.Equal(42, Reader(2).ReadUInt16());
    }

    static BinaryReader Reader(int i)
    {
        IntPtr L = Game.L;
        // Pushes the prtcreaders table, then its i-th entry. The pop of 2 removes both and leaves
        // the Lua stack as found.
        LuaDLL.lua_getglobal(L, "prtcreaders");
        LuaDLL.lua_rawgeti(L, -1, i);
        object obj;
        LuaStatic.GetObj(LuaDLL.lua_touserdata(L, -1), out obj);
        LuaDLL.lua_pop(L, 2);
        return (BinaryReader)obj;
    }

    [Fact]
    public void PerformSkill86_OptionalBlocksFollowExtraFlag()
    {
        Received();
        Assert.Equal("0,{extra_flag=79 has_firstperformpos=true perform_pos={x=7 y=8 z=9} perform_target_id=3003"
            + " persist_move=true self_pos={x=1 y=2 z=3} selfdir_change=true selfpos_change=true skill=305"
            + " skillmove_dir=45 stage=1 target_count=2 target_ids={1=3001 2=3002} who=2001}"
            + " ; 0,{extra_flag=0 has_firstperformpos=false perform_pos={x=0 y=0 z=0} perform_target_id=0"
            + " persist_move=false self_pos={x=0 y=0 z=0} selfdir_change=false selfpos_change=false skill=306"
            + " skillmove_dir=0 stage=2 target_count=0 target_ids={} who=2002}", Got("OnObjectPerformSkill"));
    }

    [Fact]
    public void BeAttacked117_OptionalBlocksFollowFlags()
    {
        Received();
        string[] calls = Got("OnObjectBeAttacked").Split(" ; ");
        // Three packets of this type must have reached the handler.
        Assert.Equal(3, calls.Length);
        // Moved, controlled, pofang, crit, parry and broken parry.
        Assert.Equal("0,{attack_stage=1 attacker_id=4001 be_broken_parry=true be_controled=true be_crit=true"
            + " be_moved=true be_parry=true be_pofang=true be_turned=false ctrl_time=1500 ctrl_type=6 damage=123.5"
            + " dir=270 flags=4305920 has_dir=true has_pos=true move_stamp=9 pos={x=10 y=20 z=30} pre_ctrl_type=5"
            + " skill_id=77 skill_level=3 target_id=4002 tick=500}", calls[0]);
        Assert.Equal("0,{attack_stage=2 attacker_id=4003 be_broken_parry=false be_controled=false be_crit=false"
            + " be_moved=false be_parry=false be_pofang=false be_turned=false ctrl_time=0 ctrl_type=0 damage=0.5"
            + " flags=0 has_dir=false has_pos=false move_stamp=0 pre_ctrl_type=0 skill_id=78 skill_level=4"
            + " target_id=4004 tick=501}", calls[1]);
        // Position by 0x40000 and direction by turned, without moved.
        Assert.Equal("0,{attack_stage=3 attacker_id=4005 be_broken_parry=false be_controled=false be_crit=false"
            + " be_moved=false be_parry=false be_pofang=false be_turned=true ctrl_time=0 ctrl_type=0 damage=2"
            + " dir=15 flags=786432 has_dir=true has_pos=true move_stamp=0 pos={x=-1 y=-2 z=-3} pre_ctrl_type=0"
            + " skill_id=79 skill_level=5 target_id=4006 tick=502}", calls[2]);
    }

    [Fact]
    public void TimeSync31_SetsServerTime()
    {
        // Before any sync, a new ECTimeManager must report local UTC seconds within one second.
        Assert.InRange(new ECTimeManager().GetServerGMTTime() - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -1, 1);
        Received();
        long gmt = long.Parse(Game.Lua("return GetServerGMTTime()"));
        // The asserts expect the delta less 123456789 to be the milliseconds elapsed since the
        // sync. That must lie between 0 and the time since the preload log line.
        int since = ECGame.Instance.TimeMgr.GetSeverTimeStampDelta() - 123456789;
        string preload;
        lock (Game.Log) preload = Game.Log.Find(l => l.StartsWith("After preload: "));
        // Substring(15) skips the 15 characters of "After preload: " and parses the logged time in
        // seconds.
        Assert.InRange(since, 0, (Time.realtimeSinceStartup - float.Parse(preload.Substring(15))) * 1000);
        // Server GMT seconds less 1700000000 must match since in whole seconds, with one second of
        // slack for rounding.
        Assert.InRange(gmt - 1700000000, since / 1000 - 1, since / 1000);
    }

    [Fact]
    public void PingTime_FollowsKeepAlives()
    {
        Received();
        Stopwatch sw = Stopwatch.StartNew();
        // Waits for a keep-alive round trip to complete: no send pending and a receive time
        // recorded.
        while ((KeepAlive.IsSending || KeepAlive.LastReceive == 0) && sw.ElapsedMilliseconds < 10000)
        {
            Thread.Sleep(10);
        }
        Assert.NotNull(WaitServerLog("keepalive", 0));
        float ping = float.Parse(Game.Lua("return GetPingTime()"));
        // The ping is half of the last round trip, matched to four decimal places.
        Assert.Equal((KeepAlive.LastReceive - KeepAlive.Lastsend) / 2, ping, 4);
        Assert.InRange(ping, 0.00001f, 0.2f);
    }

    [Fact]
    public void SessionLuaFunctions_TimeStampsAndState()
    {
        Game.Ensure();
        double before = ECTimeManager.GetMillisecondsFromEpoch();
        long start = (long)(Time.realtimeSinceStartup * 1000.0);
        // The results come back joined by '|' and are split here. a and b are the two values
        // GetServerSendTime(250) returns.
        string[] r = Game.Lua("local a, b = GetServerSendTime(250) return GetMillisecondsFromEpoch(), "
            + "GetServerDeltaTime(GetMillisecondsFromEpoch() + 5000), GetTickCount(), b, a").Split('|');
        long end = (long)(Time.realtimeSinceStartup * 1000.0);
        int tick = Environment.TickCount;
        Assert.InRange(double.Parse(r[0]), before - 1, ECTimeManager.GetMillisecondsFromEpoch() + 1);
        // The delta for a time 5000 ms ahead falls just under 5000, less the milliseconds spent
        // between the two calls.
        Assert.InRange(double.Parse(r[1]), 4950, 5000.1);
        Assert.Equal(ECTimeManager.ServerDeltaTime, double.Parse(r[1]), 0.01);
        Assert.InRange(tick - long.Parse(r[2]), 0, 1000);
        // Only the low 16 bits of each difference are compared, so the checks still hold if b or a
        // wrap at 65536.
        Assert.InRange((int.Parse(r[3]) - start) & 0xFFFF, 0, end - start);
        Assert.InRange((long.Parse(r[4]) - (long)(before + 250)) & 0xFFFF, 0, (long)(ECTimeManager.GetMillisecondsFromEpoch() - before) + 1);

        byte stamp = ECTimeManager.MoveStampSn;
        // The field is a byte, so 300 is stored as 300 − 256 = 44.
        Game.Lua("SetMoveStampSn(300)");
        Assert.Equal(44, ECTimeManager.MoveStampSn);
        // Restores the stamp so later moves are not affected.
        ECTimeManager.MoveStampSn = stamp;
        ECHostComponentInfo.m_fSyncPushMoveTimer = 3f;
        Game.Lua("RestHostComponentInfo()");
        Assert.Equal(0f, ECHostComponentInfo.m_fSyncPushMoveTimer);

        // An empty stream is enough, since only object identity is checked.
        CommonData data = new CommonData(new OctetsStream(new byte[0]), 0f);
        Game.SetGlobal("sessiondata", data, "CommonData");
        Game.Lua("sessionstream = GetProtoStream(sessiondata)");
        LuaDLL.lua_getglobal(Game.L, "sessionstream");
        object obj;
        LuaStatic.GetObj(LuaDLL.lua_touserdata(Game.L, -1), out obj);
        LuaDLL.lua_pop(Game.L, 1);
        Assert.Same(data.GetData(), obj);
        // Arguments that are not userdata must raise LuaException.
        Assert.Throws<LuaException>(() => Game.Lua("GetProtoStream({})"));
        Assert.Throws<LuaException>(() => Game.Lua("OnPrtc_GameDataSend({})"));
        // Clears both globals so later Lua code does not hold this data.
        Game.Lua("sessiondata, sessionstream = nil, nil");
    }
}
