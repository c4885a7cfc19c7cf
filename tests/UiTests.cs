/*
 * Runs UI components and the main camera inside a live game, one frame at a time, and checks
 * positions, visibility, fills and Lua callbacks. The constructor makes sure a game is running.
 * Every object built through Go or Add is recorded so that Dispose can destroy it, clear the
 * static camera fields and run one frame so the destruction takes effect before the next test.
 * Mark and CallsSince read the Lua calls table, so a test can see only the callbacks its own steps
 * caused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class UiTests : IDisposable
{
    /// <summary>
    /// Roots and children created by this test instance, destroyed in Dispose.
    /// </summary>
    readonly List<GameObject> m_made = new List<GameObject>();

    public UiTests() { Game.Ensure(); }

    public void Dispose()
    {
        // Rig sets these statics, and they are cleared so the next test does not follow a
        // destroyed camera or host.
        MainCamera.s_controledCamera = null;
        MainCamera.host = null;
        m_made.ForEach(Object.Destroy);
        // Unity's Object.Destroy takes effect at the end of the frame, so one frame is run to
        // finish it.
        Game.Frames(1);
    }

    GameObject Go(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        m_made.Add(go);
        return go;
    }

    T Add<T>(Transform parent = null) where T : Component
    {
        // The new object takes the component type's name, e.g. "UIDanMu".
        return Go(typeof(T).Name, parent).AddComponent<T>();
    }

    /// <summary>
    /// The current length of the Lua calls table, used as the starting point for CallsSince.
    /// </summary>
    static int Mark() { return int.Parse(Game.Lua("return #calls")); }

    static string CallsSince(int mark)
    {
        // Formats each entry after mark as its name and its arguments joined by ':', e.g.
        // "OnReturnFunction:true", and joins the entries with spaces. tostring makes booleans
        // print as true and false.
        return Game.Lua("local t = {} for i = " + (mark + 1) + ", #calls do local s = calls[i][1] for j = 2, #calls[i] do s = s .. ':' .. tostring(calls[i][j]) end t[#t + 1] = s end return table.concat(t, ' ')");
    }

    [Fact]
    public void DanMuLanesAndCount()
    {
        UIDanMu dm = Add<UIDanMu>();
        Add<NGUIHTML>(dm.transform);
        // Equal ratios leave the lane layout given in the comment below: 13 lanes, 40 apart.
        dm.topYRatio = dm.bottomYRatio = 0.1f;
        // With a limit of 3, the fourth of the four messages waits, which is why msgCount reports
        // 1.
        dm.maxLimit = 3;
        dm.fixedSpeed = false;
        dm.duration = 1f;
        Func<string> ys = () => string.Join(" ", dm.GetComponentsInChildren<NGUIHTML>().Select(h => h.transform.localPosition.y).OrderBy(y => y));
        Game.SetGlobal("dm", dm, "UIDanMu");
        Game.Lua("for i = 1, 4 do dm:sendMsg('hello') end");
        Game.Frames(4);
        // 13 lanes 40 apart from y 288 down: the middle one (48) first, then above and below
        Assert.Equal("8 48 88|1", ys() + "|" + Game.Lua("return dm:msgCount()"));
        Game.Lua("dm:clearScreen()");
        Game.Frames(1);
        // After the clear, the waiting message takes the middle lane and the queue empties.
        Assert.Equal("48|0", ys() + "|" + Game.Lua("return dm:msgCount()"));
        // With a duration of 1 s, 31 frames at 1/30 s carry the last message off.
        Game.Frames(31);
        Assert.Equal("", ys());
        Game.Lua("for i = 1, 3 do dm:sendMsg('hello') end");
        Game.Frames(3);
        // Three messages fill the three lanes with nothing waiting. There are 4 children, one more
        // than the messages shown.
        Assert.Equal("8 48 88|0|4", ys() + "|" + Game.Lua("return dm:msgCount()") + "|" + dm.transform.childCount);
    }

    [Fact]
    public void BetterGridLayoutCullingAndInit()
    {
        UIScrollView view = Add<UIScrollView>();
        view.panel.clipping = UIDrawCall.Clipping.SoftClip;
        view.panel.baseClipRegion = new Vector4(0, 0, 300, 100);
        GameObject g = Go("grid", view.transform);
        // While the grid is inactive, AddChildList initializes every item, each reported by name
        // plus its index.
        g.SetActive(false);
        UIBetterGrid grid = g.AddComponent<UIBetterGrid>();
        grid.cullContent = true;
        string init = "";
        grid.onInitializeItem = (go, w, r) => init += go.name + r + " ";
        // Widths 100, 150, 200 and 120 put the items at x 0, 100, 250 and 450. c4 keeps a widget's
        // default width and lands at 450 + 120 = 570.
        grid.AddChildList(new[] { 100, 150, 200, 120 }.Select((w, i) =>
        {
            UIWidget c = new GameObject("c" + i).AddComponent<UIWidget>();
            c.width = w;
            return c.transform;
        }).ToArray());
        Assert.Equal("c00 c11 c22 c33 ", init);
        g.SetActive(true);
        init = "";
        grid.AddChild(new GameObject("c4").AddComponent<UIWidget>().transform);
        // c4 sits outside the visible range, so with culling on it is added without being
        // initialized.
        Assert.Equal("", init);
        Func<string> state = () => string.Join(" ", grid.GetChildList().Select(t => t.localPosition.x + (t.gameObject.activeSelf ? "+" : "-")));
        // shown within the clip (-150..150) widened by 20 on the left and the widest (200) on the right
        Assert.Equal("0+ 100+ 250+ 450- 570-", state());
        grid.DragToMakeVisible(2, 8f);
        // Dragging so that item 2 is visible shifts the shown range: item 0 leaves it and item 3
        // enters.
        Assert.Equal("0- 100+ 250+ 450+ 570-", state());
        grid.RemoveAt(1);
        // Removing c1 (width 150) closes the gap: c2 moves to 100, c3 to 100 + 200 = 300 and c4 to
        // 300 + 120 = 420.
        Assert.Equal("0- 100+ 300+ 420+", state());
    }

    UIBoundsAnchor Anchor(Transform root, GameObject container, UIBoundsAnchor.Side side)
    {
        UIWidget w = Add<UIWidget>(root);
        w.width = 50;
        w.height = 20;
        UIBoundsAnchor a = w.gameObject.AddComponent<UIBoundsAnchor>();
        a.container = container;
        a.side = side;
        // The pivot is parsed from the side's name, so Side.TopRight gives Pivot.TopRight and the
        // anchor's matching corner meets the container's corner.
        a.boundsPivot = (UIWidget.Pivot)Enum.Parse(typeof(UIWidget.Pivot), side.ToString());
        return a;
    }

    [Fact]
    public void BoundsAnchorCornerAndResize()
    {
        Transform root = Add<UIRoot>().transform;
        UIWidget box = Add<UIWidget>(root);
        box.width = 400;
        box.height = 200;
        UIBoundsAnchor a = Anchor(root, box.gameObject, UIBoundsAnchor.Side.TopRight);
        a.pixelOffset = new Vector2(-5, -5);
        UIBoundsAnchor b = Anchor(root, Add<UIPanel>(root).gameObject, UIBoundsAnchor.Side.BottomLeft);
        Add<UICamera>(root);
        root.position = new Vector3(10, 0, 0);
        Game.Frames(1);
        // the box's top right (200, 100) less the offset and the anchor's half size (25, 10)
        Assert.Equal(new Vector3(180, 85, 0), a.transform.position);
        // After placing itself once, the corner anchor is expected to disable itself.
        Assert.False(a.enabled);
        // an unclipped panel spans the screen in UIRoot units (1280 x 720 at activeHeight 720)
        Assert.Equal(new Vector3(-605, -350, 0), b.transform.position);
        Screen.width = 1440;
        Game.Frames(1);
        // The width is restored before another frame runs, so the position still reflects 1440:
        // -720 + 25 + 10 = -685.
        Screen.width = 1280;
        Assert.Equal(new Vector3(-685, -350, 0), b.transform.position);
    }

    [Fact]
    public void DelayNotifyWaitsItsFrames()
    {
        UIDelayNotify dn = Add<UIDelayNotify>();
        int n = 0;
        dn.waitFrames = 2;
        dn.onFinished.Add(new EventDelegate(() => ++n));
        // The second call does not replace the first: both fire, the first on the third frame and
        // the second three frames after it.
        dn.BeginInvoke();
        dn.BeginInvoke();
        string seen = "";
        for (int i = 0; i < 7; ++i)
        {
            Game.Frames(1);
            seen += n;
        }
        Assert.Equal("0011122", seen);
    }

    [Fact]
    public void EvaluationModeShowsOrHides()
    {
        GameObject x = Go("x"), self = Go("self");
        // x is listed in objects. In evaluation mode it is expected to be hidden and moved to
        // layer 31, while self, marked show, stays active on layer 5.
        Add<UIEvaluation>().objects = new[] { x };
        self.AddComponent<UIEvaluation>().show = true;
        UIEvaluation.EvaluationMode = true;
        Game.Frames(1);
        UIEvaluation.EvaluationMode = false;
        Assert.Equal("False 31 True 5", string.Join(" ", x.activeSelf, x.layer, self.activeSelf, self.layer));
    }

    CoolDownComponet CoolDown(bool forward)
    {
        GameObject go = Go("cd");
        // Kept inactive while CDIndex and IsForward are set, because Unity runs Awake and OnEnable
        // on an active object as soon as the component is added, before the fields are set.
        go.SetActive(false);
        CoolDownComponet cd = go.AddComponent<CoolDownComponet>();
        cd.CDIndex = 901;
        cd.IsForward = forward;
        go.SetActive(true);
        return cd;
    }

    [Fact]
    public void CoolDownFill()
    {
        ECGame.Instance.TimeMgr.SetCoolDown(901, 1.2f);
        UISprite gray = Add<UISprite>();
        CoolDownComponet fwd = CoolDown(true), back = CoolDown(false);
        fwd.GraySprite = gray;
        Game.Frames(27);
        // 27 frames at 1/30 s is 0.9 s of the 1.2 s cooldown (0.75 elapsed). Forward fills the
        // remaining 0.25 and backward the elapsed 0.75.
        Assert.Equal(0.25f, fwd.GetComponent<UISprite>().fillAmount, 3);
        Assert.Equal(0.75f, back.GetComponent<UISprite>().fillAmount, 3);
        Assert.Equal(110 / 255f, gray.color.g, 4);
        Game.Frames(10);
        // After 37 frames (about 1.23 s) the cooldown is over: the forward object hides itself,
        // the backward one stays, and the gray sprite goes back to white.
        Assert.Equal("False True " + Color.white, fwd.gameObject.activeSelf + " " + back.gameObject.activeSelf + " " + gray.color);
    }

    [Fact]
    public void DieFlyEffectSlidesWhileAnimating()
    {
        DieFlyEffect fly = Add<DieFlyEffect>();
        Animation ani = Add<Animation>(fly.transform);
        ani.AddClip(new AnimationClip { length = 3f }, "die");
        // "fall" has no clip on the Animation, and the object is expected not to move.
        fly.Play(new Vector3(6, 5, 8), "fall");
        Game.Frames(1);
        Assert.Equal(Vector3.zero, fly.transform.position);
        fly.Play(new Vector3(6, 5, 8), "die");
        Game.Frames(1);
        // 10 units at 10 a second, slowing by 5 a second: a third of a unit in the first frame
        Assert.Equal(new Vector3(0.2f, 0, 0.8f / 3), fly.transform.position);
        Assert.True(ani.IsPlaying("die") && ani["die"].layer == 1);
        Game.Frames(60);
        // Once the clip ends, the object rests at the target's x and z, 0.1 above the terrain
        // height.
        Assert.Equal(new Vector3(6, ECUtility.GetTerrainHeight(Vector3.zero, 0f) + 0.1f, 8), fly.transform.position);
    }

    [Fact]
    public void GuaGuaLeScratchesTheMask()
    {
        GuaGuaLe gg = Add<GuaGuaLe>();
        gg.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/GuaGuaLe/Mask_GuaGuaLe"));
        Mesh quad = gg.gameObject.AddComponent<MeshCollider>().sharedMesh = new Mesh();
        quad.uv2 = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
        quad.vertices = quad.uv2.Select(v => new Vector3(v.x * 2 - 1, v.y * 2 - 1, 0)).ToArray();
        quad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        Camera cam = gg.cam = Add<Camera>();
        cam.orthographic = true;
        cam.transform.position = new Vector3(0, 0, -5);
        gg.brushTexture = new Texture2D(4, 4);
        // Alpha rises row by row from the bottom left: pixel (x, y) of the brush has alpha (4y + x
        // + 1)/16, so (0, 0) is 1/16 and (3, 3) is 16/16.
        gg.brushTexture.SetPixels(Enumerable.Range(1, 16).Select(i => new Color(1, 1, 1, i / 16f)).ToArray());
        gg.width = gg.height = 16;
        // Another collider in front of the card takes no strokes.
        GameObject front = Go("front");
        front.transform.position = new Vector3(0.5f, 0, -1);
        front.AddComponent<MeshCollider>().sharedMesh = quad;
        Game.Frames(1);
        Texture2D mask = (Texture2D)gg.renderer.material.GetTexture("_Blend_Texture");
        // The mask alpha scaled to 0..16. A brushed pixel drops by the brush's value there, so
        // untouched pixels read 16.
        Func<int, int, float> a = (x, y) => mask.GetPixel(x, y).a * 16;
        // uv2 (0.765, 0.265) is pixel (12, 4): the brush covers 10..13 x 2..5
        gg.PaintAt(cam.WorldToScreenPoint(new Vector3(0.53f, -0.47f, 0)));
        // Pixel (10, 2) gets brush (0, 0): 16 - 1 = 15. Pixel (13, 5) gets brush (3, 3): 16 - 16 =
        // 0. Pixels (14, 5) and (9, 2) lie outside the brush.
        Assert.Equal("15 0 16 16", string.Join(" ", a(10, 2), a(13, 5), a(14, 5), a(9, 2)));
        // at pixel (0, 0) only the brush's upper right quarter lands
        gg.PaintAt(cam.WorldToScreenPoint(new Vector3(-0.95f, -0.95f, 0)));
        // Pixel (0, 0) gets brush (2, 2), alpha 11, giving 5. Pixel (1, 0) gets brush (3, 2) → 4,
        // pixel (0, 1) gets brush (2, 3) → 1, and pixel (1, 1) gets brush (3, 3) → 0. Pixel (2, 2)
        // is untouched.
        Assert.Equal("5 4 1 0 16", string.Join(" ", a(0, 0), a(1, 0), a(0, 1), a(1, 1), a(2, 2)));
        gg.ShowAll();
        // ShowAll clears the whole mask to zero alpha.
        Assert.Equal(0f, mask.GetPixels().Max(c => c.a));
    }

    [Fact]
    public void ShowQuitTipsEscapeAndHint()
    {
        ShowQuitTips q = Add<ShowQuitTips>();
        Game.Frames(1);
        int mark = Mark();
        Input.SetKey(KeyCode.Escape, true);
        Game.Frames(1);
        Input.SetKey(KeyCode.Escape, false);
        Game.Frames(2);
        Input.SetKey(KeyCode.Escape, true);
        Input.SetKey(KeyCode.Escape, false);
        Game.Frames(1);
        // The two Escape presses, the second pressed and released within one frame, are expected
        // to give three OnReturnFunction calls, only the first carrying true.
        Assert.Equal("OnReturnFunction:true OnReturnFunction:false OnReturnFunction:false", CallsSince(mark));
        int logs = Game.Log.Count;
        q.ShowQuitHint();
        Assert.Contains("showQuitTips", Game.Log.Skip(logs));
    }

    [Fact]
    public void FenceMeshIsAClosedWall()
    {
        MeshFilter mf = Add<MeshFilter>();
        ECFenceingMesh.CreateMesh(mf.gameObject, new[] { Vector3.zero });
        // A single point cannot make a wall, and no mesh is assigned.
        Assert.Null(mf.sharedMesh);
        ECFenceingMesh.CreateMesh(mf.gameObject, new[] { Vector3.zero, new Vector3(3, 0, 4), new Vector3(3, 1, 9) });
        Mesh m = mf.sharedMesh;
        // Each point gives a pair of vertices, one 1 below it and one 2 above it.
        Assert.Equal("(0.0, -1.0, 0.0) (0.0, 2.0, 0.0) (3.0, -1.0, 4.0) (3.0, 2.0, 4.0) (3.0, 0.0, 9.0) (3.0, 3.0, 9.0)", string.Join(" ", m.vertices));
        // u is the distance walked over 5
        Assert.Equal("(0.0, 0.0) (0.0, 1.0) (1.0, 0.0) (1.0, 1.0) (2.0, 0.0) (2.0, 1.0)", string.Join(" ", m.uv));
        // Two triangles join each pair of neighbouring points, and the last quad joins point 2
        // back to point 0, closing the wall.
        Assert.Equal("0 1 2 1 3 2 2 3 4 3 5 4 4 5 0 5 1 0", string.Join(" ", m.triangles));
    }

    Transform Rig()
    {
        Transform host = Go("HostPlayer").transform;
        host.position = new Vector3(2, 0, 3);
        Transform rig = Go("rig").transform;
        rig.position = host.position + new Vector3(0, 1.45f, 0);
        // The camera is parented to the rig, so the rig's position and forward are what the tests
        // check.
        MainCamera.s_controledCamera = Add<Camera>(rig);
        return rig;
    }

    static string Param()
    {
        float d, y, p;
        MainCamera.GetCameraParam(out d, out y, out p);
        return string.Format(CultureInfo.InvariantCulture, "{0:F3} {1:F3} {2:F3}", d, y, p);
    }

    [Fact]
    public void MainCameraFollowsAndEndsManualOp()
    {
        // MainCamera.host is expected to be set by the game from the HostPlayer object that Rig
        // created.
        Transform rig = Rig(), host = MainCamera.host.transform;
        MainCamera.SetCameraParam(8f, 1f, -0.5f);
        host.position += new Vector3(1, 0, 0);
        Game.Frames(1);
        // Yaw 1 and pitch -0.5 are radians. The rig sits 8 back along this direction from the look
        // point, 1.45 above the host.
        Vector3 dir = new Vector3(Mathf.Cos(1f) * Mathf.Cos(0.5f), -Mathf.Sin(0.5f), Mathf.Sin(1f) * Mathf.Cos(0.5f));
        Assert.Equal(host.position + new Vector3(0, 1.45f, 0) - dir * 8f, rig.position);
        Assert.Equal(dir, rig.forward);
        Assert.Equal("8.000 1.000 -0.500", Param());

        int mark = Mark();
        Input.SetMouseButton(0, true);
        ECGame.Instance.MainCamera.ManualAdjustCamera("yaw", 30f);
        Game.Frames(1);
        // While the mouse button is held, the manual operation is not yet over and nothing reaches
        // Lua.
        Assert.Equal("", CallsSince(mark));
        Input.SetMouseButton(0, false);
        Game.Frames(1);
        Assert.Equal("OnMainCameraEndOp:false:true:false", CallsSince(mark));
        // The yaw step is in degrees: 1 + 30° (0.524 rad) = 1.524.
        Assert.Equal("8.000 1.524 -0.500", Param());

        // eased in by the reset: distance 10, pitch -0.4, the look point 0.5 higher
        MainCamera.SetCameraDefaultParamOffset(2f, 0f, 0.1f, 0.5f);
        Game.Frames(60);
        MainCamera.SetCameraDefaultParamOffset(0f, 0f, 0f, 0f);
        MainCamera.resetcamera(false);
        Assert.Equal("10.000 1.524 -0.400", Param());
        Assert.Equal(1.95f + 10f * Mathf.Sin(0.4f), rig.position.y, 3);
    }

    [Fact]
    public void MainCameraZoomAndPitchLimits()
    {
        Transform rig = Rig();
        MainCamera.SetCameraParam(8f, 1f, -0.5f);
        string seen = "";
        foreach (float step in new[] { 3f, 2f, -9.4f, -0.2f })
        {
            ECGame.Instance.MainCamera.ManualAdjustCamera("move", step);
            seen += Param().Split(' ')[0] + " ";
        }
        // 8 + 3 = 11 hits the upper limit, +2 stays at 11, -9.4 gives 1.6, and -0.2 cannot go
        // below 1.6.
        Assert.Equal("11.000 11.000 1.600 1.600 ", seen);
        Game.Frames(1);
        // closer than 3.5 the look point sinks from 1.45 toward 1.05 (at 1.5)
        Assert.Equal(1.07f + 1.6f * Mathf.Sin(0.5f), rig.position.y, 3);

        MainCamera.SetCameraParam(8f, 1f, -0.5f);
        seen = "";
        foreach (float step in new[] { 10f, 60f, -60f, -60f })
        {
            ECGame.Instance.MainCamera.ManualAdjustCamera("pitch", step);
            seen += Param().Split(' ')[2] + " ";
        }
        // 61 degrees from straight down at first; 131 comes back to 120 and 1 to 30
        Assert.Equal("-0.325 0.524 -0.524 -1.047 ", seen);
    }
}
