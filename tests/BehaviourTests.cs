/*
 * Drives the movement behaviours of an ECObjectComponent through the shared Game fixture and
 * checks positions, frame counts, the reuse of finished instances by Create, and the move lines
 * the game server prints. The constructor boots the game, saves MaxFlyHei, builds flat Terrain
 * ground at the origin and calls Sent(0), so each test's Sent calls see only lines printed after
 * it began. Run hands a behaviour over and steps frames until the Done callback bumps m_done.
 * Dispose restores MaxFlyHei and destroys every object Make built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using LuaInterface;
using UnityEngine;
using Xunit;

public class BehaviourTests : IDisposable
{
    /// <summary>
    /// Every GameObject built by Make, destroyed in Dispose; index 0 is the ground, which
    /// HostMove_HeightFlyAndFreeFallBranches moves to change the ground height.
    /// </summary>
    readonly List<GameObject> m_made = new List<GameObject>();
    /// <summary>
    /// Saved at construction so a test that lowers the fly ceiling (one sets it to 10) leaves later
    /// tests unaffected.
    /// </summary>
    readonly float m_maxFlyHei;
    /// <summary>
    /// ServerLog index where the next Sent starts reading; each Sent moves it to the log's end.
    /// </summary>
    int m_from;
    /// <summary>
    /// Count of Done callbacks; Run clears it and stops at the first one.
    /// </summary>
    int m_done;

    public BehaviourTests()
    {
        Game.Ensure();
        m_maxFlyHei = ECGameInst.MaxFlyHei;
        // The only ground the behaviours find: the tests expect landings at y 0, and a lift to y 3
        // or 15 once this object is moved up.
        Make("ground", Vector3.zero).AddComponent<Terrain>();
        ECHostComponentInfo.RestHostComponentInfo();
        // With a count of 0 every poll qualifies, so this returns after two polls (about 0.2 s)
        // and only advances m_from past older lines.
        Sent(0);
    }

    public void Dispose()
    {
        ECGameInst.MaxFlyHei = m_maxFlyHei;
        m_made.ForEach(UnityEngine.Object.DestroyImmediate);
    }

    GameObject Make(string name, Vector3 pos)
    {
        GameObject go = new GameObject(name);
        go.transform.position = pos;
        m_made.Add(go);
        return go;
    }

    /// <summary>
    /// With a chunk, behff and behobj are reset before it runs, so recorded calls start empty;
    /// behobj is then pushed and luaL_ref pops it into the registry, leaving the stack as it was,
    /// and the reference goes to InitObjRef with true.
    /// </summary>
    ECObjectComponent Obj(Vector3 pos, string lua = null)
    {
        ECObjectComponent c = Make("beh", pos).AddComponent<ECObjectComponent>();
        if (lua != null)
        {
            Game.Lua("behff = {} behobj = {} " + lua);
            LuaDLL.lua_getglobal(Game.L, "behobj");
            c.InitObjRef(LuaDLL.luaL_ref(Game.L, LuaIndexes.LUA_REGISTRYINDEX), true);
        }
        return c;
    }

    // Runs c's behaviour (b when given) until its callback; returns the frames taken.
    int Run(ECObjectComponent c, ECBehavior b, Action<Vector3> eachFrame = null)
    {
        // With b null the behaviour already running is awaited, as the turn chained from the move
        // callback is.
        m_done = 0;
        if (b != null) c.SetBehavior(b);
        int f = 0;
        // The 300-frame cap ends a behaviour that never calls back; Run then returns 300 and the
        // frame assertion fails.
        while (m_done == 0 && f < 300)
        {
            Game.Frames(1);
            f++;
            if (eachFrame != null) eachFrame(c.transform.position);
        }
        return f;
    }

    // The moves the game-server stand-in printed since the test began: "name flags dir use_time speed (pos)".
    string[] Sent(int count)
    {
        // Captures command name, pos, hex flags, move_dir, use_time and speed; they are rejoined
        // as "name flags dir use_time speed pos", e.g. "player_move 0001 64 534 1280
        // (2.67,0.00,50.00)".
        Regex re = new Regex(@"cmd (\w+) .*pos=(\S+) .*flags=0x(\w+).* move_dir=(\d+) .* use_time=(\d+) speed=(\d+)");
        string[] got = new string[0];
        // Polls every 100 ms, at most 60 times; n counts polls that already had count lines and
        // the loop ends after two of them, so a line arriving just behind the others still shows
        // up; with too few lines it returns what it has after about 6 s.
        for (int i = 0, n = 0; i < 60 && n < 2; ++i, n += got.Length >= count ? 1 : 0)
        {
            Thread.Sleep(100);
            lock (Game.ServerLog) got = Game.ServerLog.Skip(m_from).Select(l => re.Match(l)).Where(m => m.Success)
                .Select(m => string.Join(" ", m.Groups[1], m.Groups[3], m.Groups[4], m.Groups[5], m.Groups[6], m.Groups[2])).ToArray();
        }
        m_from = Game.ServerLog.Count;
        return got;
    }

    void Done() { m_done++; }

    [Fact]
    public void SimpleMoves_ReachTheirResult_CallBack_ChainAndPool()
    {
        ECObjectComponent c = Obj(Vector3.zero);
        ECMoveBehavior m = ECMoveBehavior.Create();
        ECTurnBehavior t = ECTurnBehavior.Create();
        m.ECObj = c;
        // The assertions below expect halfway, (5, 1.5, 0), after 30 frames and the target after
        // 60; the move's callback then starts a turn toward +x that takes 15 frames.
        m.SetData(BehaviorSubType.Move, new Vector3(10, 3, 0), 5, () => { t.ECObj = c; t.SetData(Vector3.right, 180, Done); c.SetBehavior(t); });
        c.SetBehavior(m);
        Game.Frames(30);
        Assert.Equal(new Vector3(5, 1.5f, 0), c.transform.position);
        Game.Frames(30);
        Assert.Equal(new Vector3(10, 3, 0), c.transform.position);
        Assert.Equal(15, Run(c, null));
        Assert.True(Vector3.Distance(Vector3.right, c.transform.forward) < 1e-5f);
        // Once finished, Create hands back the very instance used before.
        Assert.Same(m, ECMoveBehavior.Create());
        Assert.Same(t, ECTurnBehavior.Create());

        ECJumpBehavior j = ECJumpBehavior.Create();
        j.ECObj = c;
        // Only the first SetData counts: the two later calls, aiming at the origin without a
        // callback, leave the jump landing at (14, 0, 0) and calling Done.
        j.SetData(new Vector3(14, 0, 0), 2, 1, 0.5f, Done);
        j.SetData(new Vector3(0, 0, 0), 1, 1, 1.0f, null);
        j.SetData(new Vector3(0, 0, 0), 1, 1, 0.0f, null);
        float peak = 0;
        Assert.Equal(30, Run(c, j, p => peak = Math.Max(peak, p.y)));
        // Highest y seen over the 30 frames is 5, to four decimal places.
        Assert.Equal(5f, peak, 4);
        Assert.Equal(new Vector3(14, 0, 0), c.transform.position);
        Assert.Same(j, ECJumpBehavior.Create());

        // The charge lands on a roof: a mesh collider on the Building layer.
        GameObject roof = Make("roof", new Vector3(20, 2, 0));
        roof.layer = LayerMask.NameToLayer("Building");
        Mesh mesh = new Mesh();
        // One triangle spanning x 19 to 21 at height 2, containing the point above (20, 0).
        mesh.vertices = new[] { new Vector3(-1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, 0) };
        mesh.triangles = new[] { 0, 1, 2 };
        roof.AddComponent<MeshCollider>().sharedMesh = mesh;
        ECChargeBehavior ch = ECChargeBehavior.Create();
        ch.ECObj = c;
        // The second SetData is ignored here too; the charge aims at x 20 but ends on the roof at
        // y 2.
        ch.SetData(new Vector3(20, 0, 0), 0.5f, Done);
        ch.SetData(new Vector3(0, 0, 0), 0, null);
        c.SetBehavior(ch);
        Game.Frames(5);
        // From (14, 0, 0) to the roof top (20, 2, 0), 5 frames cover a third of the way: x 14 +
        // 6/3 = 16, y 2/3, so the whole charge is 15 frames, which is 0.5 s at 1/30 s a frame.
        Assert.True(Vector3.Distance(new Vector3(16, 2f / 3, 0), c.transform.position) < 1e-3f);
        // Setting the running instance again does not restart it: the remaining 15 − 5 = 10
        // frames, with one frame of slack.
        Assert.InRange(Run(c, ch), 10, 11);
        Assert.Equal(new Vector3(20, 2, 0), c.transform.position);
        Assert.Same(ch, ECChargeBehavior.Create());
    }

    [Fact]
    public void HostMove_SendsItsMovesAndOneStop_PoolsAndIsReplaced()
    {
        ECObjectComponent c = Obj(new Vector3(0, 0, 50));
        ECHPMoveBehavior b = ECHPMoveBehavior.Create();
        b.ECObj = c;
        b.SetData(BehaviorSubType.None, 0, FlyUpDown.None, new Vector3(10, 0, 50), 5, Done);
        // 10 units at 5 per second is 2 s, 60 frames.
        Assert.Equal(60, Run(c, b));
        // Flag 0001 on each move line and 0008 on the single stop; successive positions are 2.67
        // apart, about 0.53 s of travel at 5 per second.
        Assert.Equal(new[] {
            "player_move 0001 64 0 1280 (0.00,0.00,50.00)",
            "player_move 0001 64 534 1280 (2.67,0.00,50.00)",
            "player_move 0001 64 533 1280 (5.33,0.00,50.00)",
            "player_move 0001 64 533 1280 (8.00,0.00,50.00)",
            "player_move 0008 64 400 1280 (9.83,0.00,50.00)" }, Sent(5));

        Assert.Same(b, ECHPMoveBehavior.Create());
        b.ECObj = c;
        // The extra true makes the same instance send player_skill_move; replacing it with a turn
        // after 10 frames returns it to the pool, and the test expects that one line and no stop.
        b.SetData(BehaviorSubType.None, 0, FlyUpDown.None, new Vector3(0, 0, 50), 5, Done, true);
        c.SetBehavior(b);
        Game.Frames(10);
        c.SetBehavior(ECTurnBehavior.Create());
        Assert.Same(b, ECHPMoveBehavior.Create());
        Assert.Equal(new[] { "player_skill_move 0001 192 0 1280 (9.83,0.00,50.00)" }, Sent(1));
    }

    [Fact]
    public void ArcMove_KeepsItsRadius_AndReportsItsMovingDirection()
    {
        ECObjectComponent c = Obj(new Vector3(0, 0, 4));
        ECHPArcMoveBehavior b = ECHPArcMoveBehavior.Create();
        b.ECObj = c;
        b.SetData(BehaviorSubType.None, new Vector3(4, 0, 0), Vector3.zero, 2, Done);
        float worst = 0;
        // A quarter circle of radius 4 is 2π ≈ 6.28 long; at 2 per second that is 3.14 s, about
        // 94.2 frames, so the callback comes on frame 95; worst tracks how far any frame strays
        // from radius 4.
        Assert.Equal(95, Run(c, b, p => worst = Math.Max(worst, Math.Abs(p.magnitude - 4))));
        Assert.True(worst < 1e-3f, worst.ToString());
        Assert.True(Vector3.Distance(new Vector3(4, 0, 0), c.transform.position) < 0.02f);
        // The reported move_dir climbs step by step over the quarter circle.
        Assert.Equal("64 75 85 96 107 118 127", string.Join(" ", Sent(7).Select(s => s.Split(' ')[2])));

        // Flying 5 above the centre: the same quarter circle, measured in the horizontal plane.
        c.transform.position = new Vector3(0, 5, 4);
        b = ECHPArcMoveBehavior.Create();
        b.ECObj = c;
        // Height 5 is kept throughout, so arrival takes the same 95 frames as on the ground.
        b.SetData(BehaviorSubType.Flying, new Vector3(4, 5, 0), Vector3.zero, 2, Done);
        Assert.Equal(95, Run(c, b));
        Assert.True(Vector3.Distance(new Vector3(4, 5, 0), c.transform.position) < 0.02f, c.transform.position.ToString());
    }

    [Fact]
    public void JoystickMove_GoesAlongTheStick_SeenFromATiltedCamera()
    {
        // Camera pitched 60° down; the stick reading (1, 1) still maps to a move along (1, 0, 1)
        // in the ground plane at full speed.
        Make("Main Camera", Vector3.zero).AddComponent<Camera>().transform.rotation = Quaternion.Euler(60, 0, 0);
        Make("panel_joystick", Vector3.zero).AddComponent<UIJoystick>().JoyStickValue = new Vector3(1, 1, 0);
        ECObjectComponent c = Obj(Vector3.zero);
        ECHPJoystickMoveBehavior b = ECHPJoystickMoveBehavior.Create();
        b.ECObj = c;
        b.SetData(BehaviorSubType.None, 0, FlyUpDown.None, 5, null);
        c.SetBehavior(b);
        Game.Frames(20);
        // 20 frames at 5 per second is 20 × 5 / 30 ≈ 3.33 units along the diagonal, 3.33 / √2 ≈
        // 2.36 on each axis.
        float d = 20 * 5 / 30f / Mathf.Sqrt(2);
        Assert.True(Vector3.Distance(new Vector3(d, 0, d), c.transform.position) < 1e-3f, c.transform.position.ToString());
        Assert.True(Vector3.Distance(new Vector3(1, 0, 1).normalized, c.transform.forward) < 1e-4f);
        // Clearing the behaviour returns the instance to the pool; the test expects two move lines
        // and no stop.
        c.SetBehavior(null);
        Assert.Same(b, ECHPJoystickMoveBehavior.Create());
        Assert.Equal(new[] { "player_move 0001 0 0 1280 (0.00,0.00,0.00)", "player_move 0001 32 534 1280 (1.89,0.00,1.89)" }, Sent(2));

        // The cached instance falls as long as it is told: 0.5 s, then this frame's 1/30 s.
        c.transform.position = new Vector3(0, 10, 0);
        b.ECObj = c;
        b.SetData(BehaviorSubType.FreeFall, 0.5f, FlyUpDown.None, 5, null);
        c.SetBehavior(b);
        Game.Frames(1);
        // The fall already counts 0.5 s, so one frame adds 4.9 × ((0.5 + 1/30)² − 0.5²) = 4.9 / 30
        // × (1 + 1/30) of drop.
        Assert.Equal(10 - 4.9f / 30 * (1 + 1 / 30f), c.transform.position.y, 4);
    }

    [Fact]
    public void AutoMove_SendsOneStop_WhenItArrivesOrLandsFromAFall()
    {
        ECObjectComponent c = Obj(new Vector3(0, 0, -30), "function behobj:OnStartFreefall() behff[#behff+1] = 'start' end");
        ECHPAutoMoveBehavior b = ECHPAutoMoveBehavior.Create();
        b.ECObj = c;
        // 3 units at 3 per second, about 30 frames.
        b.SetData(BehaviorSubType.None, 0, FlyUpDown.None, new Vector3(0, 0, -27), 3, Done);
        Run(c, b);
        Assert.Equal(new Vector3(0, 0, -27), c.transform.position, new V3(1e-3f));
        // Two moves (0001) and one stop (0008), each with move_dir 0.
        Assert.Equal(new[] { "0001 0", "0001 0", "0008 0" }, Sent(3).Select(s => s.Split(' ')[1] + " " + s.Split(' ')[2]));

        // Straight down from 5 over flat ground at 0: lands when 4.9 t² reaches 5; the
        // component's removal sends the stop, and the missing OnStopFreefall is skipped.
        c.transform.position = new Vector3(0, 5, -30);
        // Stack height before the fall, compared after it to show the Lua callbacks leave nothing
        // behind.
        int top = LuaDLL.lua_gettop(Game.L);
        b = ECHPAutoMoveBehavior.Create();
        b.ECObj = c;
        b.SetData(BehaviorSubType.FreeFall, 0, FlyUpDown.None, new Vector3(0, 0, -30), 5, Done);
        // 4.9 t² = 5 at t ≈ 1.01 s, about 30.3 frames, so the landing frame is 31.
        Assert.Equal(31, Run(c, b));
        Assert.Equal(new Vector3(0, 0, -30), c.transform.position);
        // 0005 while falling; after 16 frames y = 5 − 4.9 × (16/30)² ≈ 3.61; 0008 at the ground.
        Assert.Equal(new[] { "0005 (0.00,5.00,-30.00)", "0005 (0.00,3.61,-30.00)", "0008 (0.00,0.00,-30.00)" },
            Sent(3).Select(s => s.Split(' ')[1] + " " + s.Split(' ')[5]));
        Assert.Equal(top, LuaDLL.lua_gettop(Game.L));
        // behff stays empty: a fall given as FreeFall from the start does not call
        // OnStartFreefall.
        Assert.Equal("", Game.Lua("return table.concat(behff, ',')"));
    }

    [Fact]
    public void HostMove_HeightFlyAndFreeFallBranches()
    {
        // Walking off a 5-high ledge starts a free fall and landing stops it, told to the Lua object.
        ECObjectComponent c = Obj(new Vector3(0, 5, 0),
            "function behobj:OnStartFreefall(h, s) behff[#behff+1] = 'start ' .. h .. ' ' .. tostring(s) end function behobj:OnStopFreefall(e) behff[#behff+1] = 'stop ' .. tostring(e) end");
        ECHPMoveBehavior b = ECHPMoveBehavior.Create();
        b.ECObj = c;
        b.SetData(BehaviorSubType.None, 0, FlyUpDown.None, new Vector3(5, 5, 0), 5, Done);
        Assert.Equal(31, Run(c, b));
        // One start when the ledge is left and one stop on landing, with the arguments the Lua
        // methods record.
        Assert.Equal("start 0 false,stop true", Game.Lua("return table.concat(behff, ',')"));
        // Walking 0001, falling 0005 after leaving the ledge, then the stop 0008 where the landing
        // ends the move.
        Assert.Equal(new[] { "0001 (0.00,5.00,0.00)", "0005 (2.47,3.61,0.00)", "0008 (4.91,0.00,0.00)" },
            Sent(3).Select(s => s.Split(' ')[1] + " " + s.Split(' ')[5]));

        // A take-off from the ground is flying at once; the climb stops at MaxFlyHei.
        ECGameInst.MaxFlyHei = 10;
        c.transform.position = Vector3.zero;
        b = ECHPMoveBehavior.Create();
        b.ECObj = c;
        b.SetData(BehaviorSubType.StartFly, 0, FlyUpDown.None, new Vector3(20, 30, 0), 10, Done);
        // SetData turns StartFly into Flying at once when starting on the ground.
        Assert.Equal(BehaviorSubType.Flying, b.SubType);
        float top = 0;
        Run(c, b, p => top = Math.Max(top, p.y));
        // The climb toward y 30 never passes the ceiling of 10.
        Assert.Equal(10f, top);
        Assert.Equal(new Vector3(20, 10, 0), c.transform.position, new V3(0.05f));
        // Seven flying moves (0003) and one final 000A.
        Assert.Equal("0003 0003 0003 0003 0003 0003 0003 000A", string.Join(" ", Sent(8).Select(s => s.Split(' ')[1])));

        // Below the ground a take-off stays StartFly and is lifted to it; ground above MaxFlyHei wins.
        m_made[0].transform.position = new Vector3(0, 3, 0);
        c.transform.position = Vector3.zero;
        b = ECHPMoveBehavior.Create();
        b.ECObj = c;
        b.SetData(BehaviorSubType.StartFly, 0, FlyUpDown.None, new Vector3(5, 0, 0), 10, Done);
        Assert.Equal(BehaviorSubType.StartFly, b.SubType);
        c.SetBehavior(b);
        Game.Frames(1);
        // One frame lifts the object onto the ground at 3.
        Assert.Equal(3f, c.transform.position.y);
        Run(c, b);
        // Ground at 15 is above the ceiling of 10; the flight toward y 20 ends on the ground at
        // 15, so the ground height wins over MaxFlyHei.
        m_made[0].transform.position = new Vector3(0, 15, 0);
        c.transform.position = new Vector3(0, 15, 0);
        b = ECHPMoveBehavior.Create();
        b.ECObj = c;
        b.SetData(BehaviorSubType.Flying, 0, FlyUpDown.None, new Vector3(10, 20, 0), 10, Done);
        Run(c, b);
        Assert.Equal(new Vector3(10, 15, 0), c.transform.position, new V3(0.35f));
        Assert.Equal(15f, c.transform.position.y);
    }

    /// <summary>
    /// Treats vectors closer than the tolerance as equal; every hash is 0, so Assert.Equal decides
    /// only through Equals.
    /// </summary>
    class V3 : IEqualityComparer<Vector3>
    {
        readonly float m_tol;
        public V3(float tol) { m_tol = tol; }
        public bool Equals(Vector3 a, Vector3 b) { return Vector3.Distance(a, b) < m_tol; }
        public int GetHashCode(Vector3 v) { return 0; }
    }
}
