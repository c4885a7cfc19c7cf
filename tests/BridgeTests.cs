/*
 * Checks the Lua bindings of game and NGUI components: objects are handed to Lua with
 * Game.SetGlobal, driven through get_/set_ methods and static fields in Lua chunks, and the
 * '|'-joined results are compared with the C# side. Further tests cover the reuse of one userdata
 * per object within a frame, the errors raised for destroyed, nil and wrong-typed objects, and
 * trigger and cut-scene events arriving at Lua functions. Each test destroys what it built and
 * steps a frame.
 */
using System;
using System.Linq;
using LuaInterface;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class BridgeTests
{
    /// <summary>
    /// withChild adds a "cell" child holding NGUIHTML; in the danmu test the messages appear as
    /// children 1 and 2 after it.
    /// </summary>
    static T Make<T>(string name, bool withChild = false) where T : Component
    {
        GameObject go = new GameObject(name);
        if (withChild)
        {
            GameObject child = new GameObject("cell");
            child.AddComponent<NGUIHTML>();
            child.transform.parent = go.transform;
        }
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Reads a global as the bindings convert it, then pops it so the stack is as before.
    /// </summary>
    static object LuaGlobal(string name)
    {
        LuaDLL.lua_getglobal(Game.L, name);
        object o = Funcs.GetObj(Game.L, -1);
        LuaDLL.lua_pop(Game.L, 1);
        return o;
    }

    /// <summary>
    /// Counts LuaStatic.objs entries holding this very object, one for each userdata Lua got for
    /// it.
    /// </summary>
    static int Entries(object o)
    {
        return LuaStatic.objs.Values.Count(v => ReferenceEquals(v, o));
    }

    [Fact]
    public void GameComponentsAnswerFromLua()
    {
        UIDanMu dm = Make<UIDanMu>("danmu", true);
        UIScrollList sl = Make<UIScrollList>("list", true);
        Game.SetGlobal("dm", dm, "UIDanMu");
        Game.SetGlobal("sl", sl, "UIScrollList");
        // Setters run before sendMsg; the getters read back 200 and 10, and two messages are
        // queued.
        Assert.Equal("200|10|2", Game.Lua("dm:set_center(false) dm:set_gapY(10) dm:set_speed(200) dm:sendMsg('hello') dm:sendMsg('world') return dm:get_speed(), dm:get_gapY(), dm:msgCount()"));
        // The messages are placed as children only after these frames.
        Game.Frames(2);
        Transform a = dm.transform.GetChild(1), b = dm.transform.GetChild(2);
        Game.Frames(30);
        // lane 0 at y 360, the next free lane 30 (font 20 + gapY 10) below, 200 units a second
        Assert.Equal(new[] { 640 - 200 * 31 / 30f, 360, 640 - 200, 330 }, new[] { a.localPosition.x, a.localPosition.y, b.localPosition.x, b.localPosition.y }, (x, y) => Math.Abs(x - y) < 1e-3f);
        // Both queued messages have been taken.
        Assert.Equal("0", Game.Lua("return dm:msgCount()"));

        // With 50-unit cells in rows of 2, asking for first index 3 reads back 2; five items end
        // with first index 4 after scrollToEnd.
        Assert.Equal("2|5|4", Game.Lua("sl:set_CellSize(50) sl:set_segment(2) sl:setCount(5) item = sl:getItem(3) sl:setFirstIndex(3) local f = sl:getFirstIndex() sl:scrollToEnd() return f, sl:get_itemCount(), sl:getFirstIndex()"));
        Assert.Same(sl.getItem(3), LuaGlobal("item"));
        // Index 3 is column 3 % 2 = 1 and row 3 / 2 = 1: x 50, y −50.
        Assert.Equal(new Vector3(50, -50, 0), sl.getItem(3).localPosition);
        // First index 4 is row 2, so the list moves up 2 × 50 = 100.
        Assert.Equal(new Vector3(0, 100, 0), sl.transform.localPosition);
        // under a horizontal scroll view rows run right; trim drops the cells past the count
        sl.gameObject.AddComponent<UIScrollView>();
        // After trimming to a count of 3, item 3 no longer exists and the first index is 2.
        Assert.Equal("true|2", Game.Lua("sl:set_trim(true) sl:setCount(3) return sl:getItem(3) == nil, sl:getFirstIndex()"));
        Game.Frames(1);
        // Horizontally, index 2 lands in column 1, row 0.
        Assert.Equal(new Vector3(50, 0, 0), sl.getItem(2).localPosition);
        // First index 2 shifts the list one 50-unit column to the left.
        Assert.Equal(new Vector3(-50, 0, 0), sl.transform.localPosition);
        Assert.Equal(4, sl.transform.childCount);
        Object.Destroy(dm.gameObject);
        Object.Destroy(sl.gameObject);
        Game.Frames(1);
    }

    [Fact]
    public void NguiWidgetsAnswerFromLua()
    {
        TypewriterEffect te = Make<TypewriterEffect>("typer");
        te.GetComponent<UILabel>().text = "Hi.";
        int finished = 0;
        // Counts how often the effect's finish delegates run.
        te.onFinished.Add(new EventDelegate(() => ++finished));
        UI2DSprite sp = Make<UI2DSprite>("sprite");
        sp.material = new Material(Shader.Find("Unlit/Premultiplied Colored"));
        UIDrawCall dc = sp.gameObject.AddComponent<UIDrawCall>();
        dc.dynamicMaterial = sp.material;
        UIScrollBar sb = sp.gameObject.AddComponent<UIScrollBar>();
        UIFollowTarget ft = sp.gameObject.AddComponent<UIFollowTarget>();
        UIDragCamera dcam = sp.gameObject.AddComponent<UIDragCamera>();
        UIDraggableCamera drag = sp.gameObject.AddComponent<UIDraggableCamera>();
        UIDragDropContainer ddc = sp.gameObject.AddComponent<UIDragDropContainer>();
        UI2DSpriteAnimation anim = sp.gameObject.AddComponent<UI2DSpriteAnimation>();
        Game.Frames(1);
        Game.SetGlobal("te", te, "TypewriterEffect");
        Game.SetGlobal("sp", sp, "UI2DSprite");
        Game.SetGlobal("dc", dc, "UIDrawCall");
        Game.SetGlobal("sb", sb, "UIScrollBar");
        Game.SetGlobal("ft", ft, "UIFollowTarget");
        Game.SetGlobal("dcam", dcam, "UIDragCamera");
        Game.SetGlobal("drag", drag, "UIDraggableCamera");
        Game.SetGlobal("ddc", ddc, "UIDragDropContainer");
        Game.SetGlobal("anim", anim, "UI2DSpriteAnimation");
        Game.SetGlobal("tr", sp.transform, "Transform");

        // Setting the list to the same delegate twice gives two entries, and Finish runs both;
        // isActive is true before Finish and false after.
        Assert.Equal("2|true|false|5", Game.Lua("local l = te:get_onFinished() te:set_onFinished({ l[1], l[1] }) te:set_charsPerSecond(5) local n = #te:get_onFinished() local a = te:get_isActive() te:Finish() return n, a, te:get_isActive(), te:get_charsPerSecond()"));
        Assert.Equal(2, finished);
        // Finish leaves the label's full text in place.
        Assert.Equal("Hi.", te.GetComponent<UILabel>().text);

        // The border reads back w 4; the premultiplied shader makes get_premultipliedAlpha true; a
        // bar size of 2 reads back as 1.
        Assert.Equal("-50|50|4|true|true|0.25|1",
            Game.Lua("sp:set_border({ x = 1, y = 2, z = 3, w = 4 }) local d = sp:get_drawingDimensions() " +
                "sb:set_scrollValue(0.25) sb:set_barSize(2) sb:ForceUpdate() " +
                "return d.x, d.w, sp:get_border().w, sp:get_premultipliedAlpha(), dc:get_dynamicMaterial() == sp:get_material(), sb:get_scrollValue(), sb:get_barSize()"));
        // The Lua table reached the C# border field.
        Assert.Equal(new Vector4(1, 2, 3, 4), sp.border);

        Assert.Equal("true|false|true|true|false",
            Game.Lua("ft:set_target(tr) ft:set_disableIfInvisible(false) dcam:set_draggableCamera(drag) ddc:set_reparentTarget(tr) " +
                "return ft:get_target() == tr, ft:get_disableIfInvisible(), dcam:get_draggableCamera() == drag, ddc:get_reparentTarget() == tr, anim:get_isnil()"));
        Assert.Same(sp.transform, ft.target);
        Assert.Same(drag, dcam.draggableCamera);
        Assert.Same(sp.transform, ddc.reparentTarget);

        // Static properties are read and set as plain fields of the Lua class table.
        Game.Lua("TypewriterEffect.current = te");
        Assert.Same(te, TypewriterEffect.current);
        Assert.Equal("true|true", Game.Lua("local same = TypewriterEffect.current == te TypewriterEffect.current = nil return same, TypewriterEffect.current == nil"));
        Assert.Null(TypewriterEffect.current);
        Object.Destroy(te.gameObject);
        Object.Destroy(sp.gameObject);
        Game.Frames(1);
    }

    [Fact]
    public void StaticsAndRenderersAnswerFromLua()
    {
        RTT rtt = Make<RTT>("rtt");
        RadialBlur blur = rtt.gameObject.AddComponent<RadialBlur>();
        rtt.pic = new RenderTexture(64, 32, 0);
        Game.SetGlobal("rtt", rtt, "RTT");
        Game.SetGlobal("blur", blur, "RadialBlur");
        Game.SetGlobal("pic", rtt.pic, "RenderTexture");
        // Setting nil clears the texture, and setting it back restores it.
        Assert.Equal("true|false|true", Game.Lua("local same = rtt:get_pic() == pic rtt:set_pic(nil) local cleared = rtt:get_pic() == nil rtt:set_pic(pic) return same, blur:get_isnil(), cleared"));
        Assert.Equal(64, rtt.pic.width);

        float before = Time.realtimeSinceStartup;
        string[] t = Game.Lua("return RealTime.time, RealTime.deltaTime").Split('|');
        // RealTime.time lies between the real-time clock readings before and after the chunk.
        Assert.InRange(float.Parse(t[0]), before, Time.realtimeSinceStartup);
        Assert.True(float.Parse(t[1]) >= 0f);

        // Global render settings, saved here and restored in finally so later tests see them
        // unchanged.
        Color fogColor = RenderSettings.fogColor, ambient = RenderSettings.ambientLight;
        FogMode mode = RenderSettings.fogMode;
        bool fog = RenderSettings.fog;
        float density = RenderSettings.fogDensity;
        RenderSettings.fogColor = new Color(0.5f, 0.25f, 1f, 1f);
        try
        {
            // The enum fog mode is set and read back as the number 1; ambientLight gets the fog
            // colour set in C#.
            Assert.Equal("true|0.25|1", Game.Lua("RenderSettings.fog = true RenderSettings.fogDensity = 0.25 RenderSettings.ambientLight = RenderSettings.fogColor RenderSettings.fogMode = 1 return RenderSettings.fog, RenderSettings.fogDensity, RenderSettings.fogMode"));
            Assert.True(RenderSettings.fog);
            Assert.Equal(0.25f, RenderSettings.fogDensity);
            Assert.Equal(RenderSettings.fogColor, RenderSettings.ambientLight);
        }
        finally
        {
            RenderSettings.fog = fog;
            RenderSettings.fogDensity = density;
            RenderSettings.fogMode = mode;
            RenderSettings.fogColor = fogColor;
            RenderSettings.ambientLight = ambient;
        }
        Object.Destroy(rtt.gameObject);
        Game.Frames(1);
    }

    [Fact]
    public void SamePushIsOneUserdataUntilUnbindOrNextFrame()
    {
        RadialBlur o = Make<RadialBlur>("cached");
        Game.SetGlobal("a", o, "RadialBlur");
        Game.Lua("a1 = a");
        Game.SetGlobal("a", o, "RadialBlur");
        // A second push of the same object in the same frame compares equal to the first.
        Assert.Equal("true", Game.Lua("return a == a1"));
        Game.Lua("a:unbind()");
        Game.SetGlobal("a", o, "RadialBlur");
        // After unbind, a push gives a userdata different from a1.
        Assert.Equal("false", Game.Lua("a2 = a return a == a1"));
        Game.Frames(1);
        Game.SetGlobal("a", o, "RadialBlur");
        // A new frame gives yet another userdata, so three entries exist for the object.
        Assert.Equal("false", Game.Lua("return a == a2"));
        Assert.Equal(3, Entries(o));
        // __gc drops the entry of every userdata Lua no longer holds
        Game.Lua("a:unbind() a, a1, a2 = nil collectgarbage('collect')");
        Assert.Equal(0, Entries(o));
        Object.Destroy(o.gameObject);
    }

    [Fact]
    public void DestroyedNilAndWrongTypeRaiseCatchableErrors()
    {
        UIScrollBar sb = Make<UIScrollBar>("doomed");
        RTT rtt = Make<RTT>("rtt2");
        Game.SetGlobal("sb", sb, "UIScrollBar");
        Game.SetGlobal("rtt", rtt, "RTT");
        // doomed keeps the userdata after the global sb is no longer needed.
        Assert.Equal("false", Game.Lua("doomed = sb return doomed:get_isnil()"));
        Object.Destroy(sb.gameObject);
        Game.Frames(1);
        // Each failing call is run under pcall, keeping the message up to its first colon or
        // newline and whether it carries a stack traceback.
        string r = Game.Lua(
            "local out = { doomed:get_isnil() } " +
            "for _, f in ipairs({ function() return doomed:get_barSize() end, function() return mtUIScrollBar.get_barSize(nil) end, " +
            "function() return mtUIScrollBar.set_barSize(rtt, 1) end, function() rtt:set_pic(rtt) end }) do " +
            "local ok, err = pcall(f) out[#out + 1] = tostring(ok) .. ':' .. err:match('^[^\\n:]*') .. ':' .. tostring(err:find('stack traceback', 1, true) ~= nil) end " +
            "return unpack(out)");
        // get_isnil still answers on the destroyed object; a destroyed or nil self gives "nullobj
        // call", a wrong-typed self too, and a wrong-typed argument an InvalidCastException.
        Assert.Equal("true|false:nullobj call:true|false:nullobj call:true|false:nullobj call:true|false:InvalidCastException:true", r);
        Game.Frames(1);
        // Lua keeps working after the raised errors.
        Assert.Equal("3", Game.Lua("return 1 + 2"));
        Object.Destroy(rtt.gameObject);
    }

    [Fact]
    public void TriggersAndCutSceneEventsReachLua()
    {
        GameObject go = new GameObject("trigger");
        ECMonoEventBehavor ev = go.AddComponent<ECMonoEventBehavor>();
        BoxCollider col = new GameObject("other").AddComponent<BoxCollider>();
        Game.Lua("function ontrig(c, s) record('trig', c, s) end");
        LuaDLL.lua_getglobal(Game.L, "ontrig");
        // The Lua function is kept in the registry and its reference handed to the component.
        ev.SetCallBack(new LUACALLBACKFUNC(LuaDLL.luaL_ref(Game.L, LuaIndexes.LUA_REGISTRYINDEX)));
        go.SendMessage("OnTriggerEnter", col);
        Game.Lua("enter = calls[#calls]");
        go.SendMessage("OnTriggerExit", col);
        Game.SetGlobal("col", col, "Collider");
        // Enter and exit each reach ontrig with the collider; the third value recorded is 1 for
        // enter and 0 for exit.
        Assert.Equal("trig|true|1|trig|true|0", Game.Lua("local exit = calls[#calls] return enter[1], enter[2] == col, enter[3], exit[1], exit[2] == col, exit[3]"));

        GameObject cg = new GameObject("cg");
        // Kept inactive while the event fields are set; activating it is what the assertions
        // expect to send both events.
        cg.SetActive(false);
        CGLuaEventCreatePlayer cp = cg.AddComponent<CGLuaEventCreatePlayer>();
        cp.id = "p1";
        cp.resourceID = 7;
        cp.scale = 2f;
        cp.initPos = go.transform;
        CGLuaEventHideScene hs = cg.AddComponent<CGLuaEventHideScene>();
        hs.hidePlayer = false;
        cg.SetActive(true);
        Game.SetGlobal("pos", go.transform, "Transform");
        // Each event arrives as a table of its fields, in the order the components were added.
        Assert.Equal("CGLuaEventCreatePlayer|p1|7|2|false|true|true|CGLuaEventHideScene|true|false|true",
            Game.Lua("local c, h = calls[#calls - 1][2], calls[#calls][2] return c.type, c.id, c.resourceID, c.scale, c.hide, c.isFXCG, c.initPos == pos, h.type, h.hide, h.hidePlayer, h.hideNpc"));
        // Detaches the Lua function before the objects are destroyed.
        ev.SetCallBack(null);
        Object.Destroy(go);
        Object.Destroy(col.gameObject);
        Object.Destroy(cg);
    }
}
