/*
 * Calls the global functions that require 'luafuncs' gives Lua (HUD text, lightmaps, sleep
 * timeouts, files, MD5, GIF conversion, HTTP, screenshots) and compares the results with C# and
 * file state. Asynchronous calls take a callback from keep(key); Wait steps frames until show(key)
 * answers, and Bytes reads ByteArray arguments saved under got. Temporary files go in Tmp, created
 * once per process. The last tests call a private texture scaler through reflection and check that
 * wrong arguments raise their messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using LuaInterface;
using UnityEngine;
using Xunit;

public class LuaFunctionTests
{
    static readonly string Tmp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "luafuncs-tests")).FullName;

    /// <summary>
    /// Each chunk starts with the require, so every call has the functions whichever test runs
    /// first.
    /// </summary>
    static string Lua(string chunk)
    {
        return Game.Lua("require 'luafuncs' " + chunk);
    }

    // Steps frames until the callback kept under key has run; its arguments joined by '|'.
    static string Wait(string key)
    {
        // Up to 1000 rounds of one frame plus 10 ms, then a TimeoutException naming the key.
        for (int i = 0; i < 1000; ++i)
        {
            Game.Frames(1);
            string r = Lua("return show('" + key + "')");
            if (r.Length > 0)
            {
                return r;
            }
            Thread.Sleep(10);
        }
        throw new TimeoutException(key);
    }

    // The bytes of the ByteArray userdata that a Lua expression gives.
    static byte[] Bytes(string expr)
    {
        // Runs the expression and gives null unless its value is a ByteArray; the stack top is
        // restored either way.
        IntPtr L = Game.L;
        int top = LuaDLL.lua_gettop(L);
        LuaDLL.luaL_dostring(L, "return " + expr);
        ByteArray b = Funcs.GetObj(L, -1) as ByteArray;
        LuaDLL.lua_settop(L, top);
        return b == null ? null : b.bytes;
    }

    // "<width>x<height> <pixel (1, 1)>" of a PNG or JPG file.
    static string Image(string file)
    {
        // LoadImage resizes the 1×1 texture to the file's own size.
        Texture2D t = new Texture2D(1, 1);
        t.LoadImage(File.ReadAllBytes(file));
        return t.width + "x" + t.height + " " + t.GetPixel(1, 1);
    }

    [Fact]
    public void ObjectsAndHudText()
    {
        GameObject go = new GameObject("luafuncs");
        go.transform.position = new Vector3(1.5f, 2f, -3f);
        Game.SetGlobal("lf_go", go, "GameObject");
        Assert.Equal("1.5|2|-3", Lua(@"
            local obj = {}
            lf_weak = setmetatable({ obj }, { __mode = 'v' })
            AddECObjectComponent(obj, lf_go, true)
            PreloadHUDFont('Sans', 'Serif')
            SetHudText(lf_go, 'hit 20', 'Hero', 0xFF8000, 1, { x = 0, y = 2.5, z = 0 }, false, true)
            return RawGetPosition(lf_go)"));
        HUDText hud = go.GetComponentInChildren<HUDText>();
        // The text is placed at the object plus the offset (0, 2.5, 0).
        Assert.Equal(new Vector3(1.5f, 4.5f, -3f), hud.transform.position);
        // The second name passed to PreloadHUDFont is the font used.
        Assert.Equal("Serif", hud.trueTypeFont.name);
        Assert.Equal(new[] { "Hero\nhit 20" }, hud.visibleTexts);
        Game.Frames(20);
        // Still shown after 20 frames and gone after 40.
        Assert.Single(hud.visibleTexts);
        Game.Frames(20);
        Assert.Empty(hud.visibleTexts);

        // The component keeps obj alive through a collection until the object is destroyed.
        Assert.Equal("1", Lua("collectgarbage() return #lf_weak"));
        UnityEngine.Object.Destroy(go);
        Game.Frames(1);
        Assert.Equal("0", Lua("collectgarbage() return #lf_weak"));
    }

    [Fact]
    public void DeviceLightmapsAndSleep()
    {
        LightmapData[] saved = LightmapSettings.lightmaps;
        Texture2D t1 = new Texture2D(2, 2), t2 = new Texture2D(4, 4);
        Game.SetGlobal("lf_t1", t1, "Texture2D");
        Game.SetGlobal("lf_t2", t2, "Texture2D");
        GameObject other = new GameObject("notatexture");
        Game.SetGlobal("lf_go", other, "GameObject");
        // The GameObject in the list is skipped, so only the two textures become lightmaps.
        Lua("SetLightmaps({ lf_t1, lf_go, lf_t2 })");
        Assert.Equal(new[] { t1, t2 }, LightmapSettings.lightmaps.Select(d => d.lightmapFar));
        Lua("SetLightmaps(nil)");
        Assert.Empty(LightmapSettings.lightmaps);
        LightmapSettings.lightmaps = saved;

        GameObject tgo = new GameObject("terrain");
        Terrain terrain = tgo.AddComponent<Terrain>();
        Lua("SetTerrainPixelError(12.5)");
        Assert.Equal(12.5f, terrain.heightmapPixelError);
        UnityEngine.Object.Destroy(tgo);
        UnityEngine.Object.Destroy(other);

        Func<string, int> sleep = c => { Lua(c); return Screen.sleepTimeout; };
        // With 60 and 30 set the screen gets 60; a's second argument 1 turns it to NeverSleep;
        // removing a leaves b's 30; removing both returns to SystemSetting.
        Assert.Equal(new[] { 60, SleepTimeout.NeverSleep, 30, SleepTimeout.SystemSetting }, new[] {
            sleep("lf_a, lf_b = AddSleepTimeoutController(), AddSleepTimeoutController() SetSleepTimeoutController(lf_a, 60, 0) SetSleepTimeoutController(lf_b, 30, 0)"),
            sleep("SetSleepTimeoutController(lf_a, 0, 1)"), sleep("RemoveSleepTimeoutController(lf_a)"), sleep("RemoveSleepTimeoutController(lf_b)") });

        Directory.CreateDirectory(AFileWrapper.PckDebugDir);
        // Both flags are set only around the first query and cleared before the second.
        Game.Entry.isiOSOfficial = Game.Entry.OfficialEvaluation = true;
        string flags = Lua("return HasDebugPath(), IsiOSOfficial(), IsOfficialEvaluation()");
        Directory.Delete(AFileWrapper.PckDebugDir);
        Game.Entry.isiOSOfficial = Game.Entry.OfficialEvaluation = false;
        // After the debug folder is deleted and the flags cleared, both read false, and the
        // brush-list flag is 0.
        Assert.Equal("true|true|true|false|false|0", flags + "|" + Lua("return HasDebugPath(), IsiOSOfficial(), GetBrushListFlag()"));
    }

    [Fact]
    public void FilesMd5AndGif()
    {
        // Contains a zero byte and 0xFF, so the Lua string must carry raw bytes.
        byte[] data = { 0x41, 0x00, 0xFF, 0x0A, 0x7A };
        string file = Path.Combine(Tmp, "data.bin");
        File.WriteAllBytes(file, data);
        string md5 = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(data));
        // After deleting the file, reading it gives nil, as does md5(nil); md5 gives the same
        // upper-case hex as .NET.
        Assert.Equal("nil|nil|5|" + md5 + "|65,0,255,10,122", Lua(@"
            local s = ReadFileAllContent('" + file + @"')
            DeleteFile('" + file + @"')
            return ReadFileAllContent('" + file + @"'), md5(nil), #s, md5(s), table.concat({ s:byte(1, -1) }, ',')"));
        Assert.False(File.Exists(file));

        string gif = Path.Combine(Tmp, "three.gif");
        File.Copy(Path.Combine(Game.Dir, "data", "three.gif"), gif, true);
        // Gives the frame count, writing three_0.png to three_2.png beside the GIF.
        Assert.Equal("3", Lua("return gifConvertPng('" + gif + "')"));
        Assert.Equal(new[] { "4x2 RGBA(1.000, 0.000, 0.000, 1.000)", "4x2 RGBA(0.000, 1.000, 0.000, 1.000)", "4x2 RGBA(0.000, 0.000, 1.000, 1.000)" },
            new[] { 0, 1, 2 }.Select(i => Image(Path.Combine(Tmp, "three_" + i + ".png"))));
        // A file that is not a GIF gives −1.
        Assert.Equal("-1", Lua("return gifConvertPng('" + file + "')"));

        int before = int.Parse(Lua("return getTextureAssetCacheCount()"));
        // Loading one of the written PNGs adds one texture to the cache count.
        Assert.IsType<Texture2D>(AssetUtility.ResourceManager.LoadResource(Path.Combine(Tmp, "three_1.png")));
        Assert.Equal(before + 1, int.Parse(Lua("return getTextureAssetCacheCount()")));
    }

    // Answers "<method> <path> <content type> <X-Event-Header>\n" and the request body; 404 for /missing.
    static HttpListener EchoServer(out string url)
    {
        // A listener on port 0 picks a free port; it is stopped so HttpListener can take the same
        // number.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        HttpListener server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        server.BeginGetContext(Echo, server);
        return server;
    }

    /// <summary>
    /// Calls BeginGetContext again before answering, so later requests are served; once the
    /// listener is disposed EndGetContext throws and the chain ends.
    /// </summary>
    static void Echo(IAsyncResult ar)
    {
        HttpListener server = (HttpListener)ar.AsyncState;
        HttpListenerContext c;
        try { c = server.EndGetContext(ar); } catch (Exception) { return; }
        server.BeginGetContext(Echo, server);
        HttpListenerRequest q = c.Request;
        c.Response.StatusCode = q.Url.AbsolutePath == "/missing" ? 404 : 200;
        // An absent content type or header leaves empty fields, hence "GET /file  \n" with two
        // spaces.
        c.Response.OutputStream.Write(Encoding.Latin1.GetBytes(q.HttpMethod + " " + q.Url.AbsolutePath + " " + q.ContentType + " " + q.Headers["X-Event-Header"] + "\n"));
        q.InputStream.CopyTo(c.Response.OutputStream);
        c.Response.Close();
    }

    [Fact]
    public void HttpThroughWww()
    {
        string url;
        using (HttpListener server = EchoServer(out url))
        {
            string saved = Path.Combine(Tmp, "down.txt"), missing = Path.Combine(Tmp, "missing.txt");
            File.Delete(missing);
            Game.SetGlobal("lf_bin", new ByteArray(new byte[] { 0, 0xFF, 0x80, 0x0A }), "ByteArray");
            // Every call returns true on starting; results arrive through the kept callbacks.
            Assert.Equal("true|true|true|true|true|true", Lua(@"
                local u = '" + url + @"'
                return downLoadUrl(u .. 'file', '" + saved + @"', keep('down')),
                    downLoadUrl(u .. 'missing', '" + missing + @"', keep('miss')),
                    upLoadFile(u .. 'up', 'shot.jpg', lf_bin, keep('up')),
                    httpPost(u .. 'post', 'p1', 'plain body', keep('post')),
                    httpPost(u .. 'hdr', 'p2', lf_bin, keep('hdr'), { ['X-Event-Header'] = 'tlogService', ['Content-Type'] = 'json' }),
                    httpPostForm(u .. 'form', 'p3', { name = 'abc', bin = lf_bin }, keep('form'))"));

            // The download callback gets success, URL, path and the data, and the saved file holds
            // the echo line.
            Assert.Equal("true|" + url + "file|" + saved + "|bytes GET /file  \n", Wait("down") + " " + File.ReadAllText(saved));
            Assert.Equal(File.ReadAllBytes(saved), Bytes("got.down[4]"));
            // A 404 gives false and no file is written.
            Assert.Equal("false|" + url + "missing|" + missing + "|nil False", Wait("miss") + " " + File.Exists(missing));

            Assert.Matches("(?s)^true\\|" + url + "up\\|shot.jpg\\|POST /up multipart/form-data.*uploadfile.*name=post", Wait("up"));

            Assert.Equal("true|" + url + "post|p1|bytes POST /post  \nplain body", Wait("post") + " " + Encoding.Latin1.GetString(Bytes("got.post[4]")));
            // The header table sets Content-Type and X-Event-Header, and the binary body comes
            // back byte for byte.
            Assert.Equal("true|" + url + "hdr|p2|bytes POST /hdr json tlogService\n\0\xFF\x80\n", Wait("hdr") + " " + Encoding.Latin1.GetString(Bytes("got.hdr[4]")));

            Wait("form");
            // The form's string and ByteArray fields each become their own multipart part.
            Assert.Matches("(?s)^POST /form multipart/form-data.*\r\n\r\nabc\r\n.*\r\n\r\n\0\xFF\x80\n\r\n", Encoding.Latin1.GetString(Bytes("got.form[4]")));

            Assert.Equal("true true|file://" + saved + "|bytes", Lua("return LoadTexture('" + saved + "', keep('tex'))") + " " + Wait("tex"));
            Assert.Equal(File.ReadAllBytes(saved), Bytes("got.tex[3]"));
        }
    }

    [Fact]
    public void ScreenShotSizes()
    {
        string small = Path.Combine(Tmp, "small.jpg"), limited = Path.Combine(Tmp, "limited.jpg");
        // A larger file already there is replaced whole: the file ends with the JPG's end marker.
        File.WriteAllBytes(small, new byte[100000]);
        // The first shot is 200 × 100 and under its limit of 400; the second, 1280 × 720 limited
        // to 640, is scaled to 640 × 360.
        Assert.Equal("true|true", Lua("return ScreenShot(300, 200, 200, 100, 400, '" + small + "', keep('small')), ScreenShot(0, 0, 1280, 720, 640, '" + limited + "', keep('limited'))"));
        Assert.Equal("true|" + small + " true|" + limited, Wait("small") + " " + Wait("limited"));
        Assert.Equal("200x100 RGBA(0.000, 0.000, 0.000, 1.000) 640x360 RGBA(0.000, 0.000, 0.000, 1.000)", Image(small) + " " + Image(limited));
        Assert.Equal("FFD9", Convert.ToHexString(File.ReadAllBytes(small)[^2..]));
    }

    [Fact]
    public void ScaleTextureBilinearBlends()
    {
        Texture2D src = new Texture2D(5, 5, TextureFormat.RGBA32, false);
        for (int i = 0; i < 25; ++i)
        {
            src.SetPixel(i % 5, i / 5, new Color(i == 17 ? 1f : 0f, i % 5 * 0.2f, i / 5 * 0.2f));
        }
        // The scaler is private and static, so it is reached through reflection; a factor of 0.8
        // makes 5 × 5 into 4 × 4.
        Texture2D t = (Texture2D)typeof(GameLuaInterface).GetMethod("ScaleTextureBilinear", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { src, 0.8f });
        // Output pixel (i, j) samples source (1.25 i, 1.25 j); (1, 2) reads (1.25, 2.5), so the
        // lone red at (2, 3) weighs 0.25 × 0.5 = 0.125, green is 1.25 × 0.2 = 0.25 and blue 2.5 ×
        // 0.2 = 0.5.
        Assert.Equal("4x4 RGBA(0.125, 0.250, 0.500, 1.000) RGBA(0.250, 0.500, 0.500, 1.000) RGBA(0.125, 0.500, 0.750, 1.000) RGBA(0.000, 0.750, 0.750, 1.000)",
            t.width + "x" + t.height + " " + t.GetPixel(1, 2) + " " + t.GetPixel(2, 2) + " " + t.GetPixel(2, 3) + " " + t.GetPixel(3, 3));
        Game.Frames(1);
        // The source texture is destroyed by the next frame.
        Assert.True(src == null);
    }

    [Fact]
    public void WrongArgumentsRaiseTheirMessages()
    {
        GameObject bare = new GameObject("bare");
        Game.SetGlobal("lf_bare", bare, "GameObject");
        Game.SetGlobal("lf_bin", new ByteArray(new byte[1]), "ByteArray");
        // Each entry is an expected message, a function and its arguments; t is the expected
        // message for errors without their own text, and the empty result means every call raised
        // what was expected.
        Assert.Equal("", Lua(@"
            local f, v, h, t = function() end, { x = 0, y = 0, z = 0 }, 'SetHudText: param ', 'Lua traceback:'
            return mismatches({
                { 'PreloadHUDFont: param 1 must be string', PreloadHUDFont, {}, 'a' }, { 'PreloadHUDFont: param 2 must be string', PreloadHUDFont, 'a' },
                { h .. '1 must be gameobject', SetHudText, 1 }, { h .. '2 must be string', SetHudText, lf_bare },
                { h .. '3 must be string', SetHudText, lf_bare, 'a', {} }, { h .. '4 must be int', SetHudText, lf_bare, 'a', 'b', 'c' },
                { h .. '5 must be float', SetHudText, lf_bare, 'a', 'b', 1 }, { h .. '6 must be Vector3', SetHudText, lf_bare, 'a', 'b', 1, 1, 5 },
                { h .. '7 must be bool', SetHudText, lf_bare, 'a', 'b', 1, 1, v, 0 }, { h .. '8 must be bool', SetHudText, lf_bare, 'a', 'b', 1, 1, v, true },
                { t, SetHudText, lf_bare, 'a', 'b', 1, 1, v, true, false }, { t, AddECObjectComponent, {}, 5 }, { t, RawGetPosition, got },
                { 'SetLightmaps: param 1 must be table', SetLightmaps, 5 }, { t, SetLightmaps, { 5 } },
                { 'ScreenShot: size params must valid number', ScreenShot, 100, 0, 1200, 100, 0, 'x', f },
                { 'ScreenShot: #6 param must be string', ScreenShot, 0, 0, 5, 5, 0, {}, f }, { 'ScreenShot: #7 param must be function', ScreenShot, 0, 0, 5, 5, 0, 'x' },
                { 'ReadFileAllContent: #1 param must be string', ReadFileAllContent }, { 'downLoadUrl: #1 param must be string', downLoadUrl },
                { 'downLoadUrl: #2 param must be string', downLoadUrl, 'file:///x' }, { 'downLoadUrl: #3 param must be function', downLoadUrl, 'file:///x', 'x' },
                { 'upLoadFile: #1 param must be string', upLoadFile }, { 'upLoadFile: #2 param must be string', upLoadFile, 'u' },
                { 'upLoadFile: #3 param must be ByteArray', upLoadFile, 'u', 'x', 'text' }, { 'upLoadFile: #4 param must be function', upLoadFile, 'u', 'x', lf_bin },
                { 'HttpPost:#1 #2 must be a string', httpPost, 'u' }, { 'HttpPost: #3 param must be ByteArray', httpPost, 'u', 'i', {} },
                { 'httpPost: #4 param must be function', httpPost, 'u', 'i', 'b' }, { 'HttpPost:#1 #2 must be a string', httpPostForm, {}, 'i' },
                { 'HttpPostForm: #3 param must be table', httpPostForm, 'u', 'i' }, { ""HttpPost: #3 param's item must be ByteArray or string"", httpPostForm, 'u', 'i', { k = {} } },
                { 'httpPost: #4 param must be function', httpPostForm, 'u', 'i', {} }, { 'LoadTexture: #1 param must be string', LoadTexture },
                { 'LoadTexture: #3 param must be function', LoadTexture, '/x' } })"));
        UnityEngine.Object.Destroy(bare);
        Game.Frames(2);
        // An invalid URL makes downLoadUrl return false without raising, and the chunk goes on.
        Assert.Equal("false|3", Lua("return downLoadUrl('not a url', 'x', keep('no')), 1 + 2"));
    }
}
