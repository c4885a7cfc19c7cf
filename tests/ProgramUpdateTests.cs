/*
 * Drives the program-version check from two sides. Start launches the whole game against a dir
 * server answering a given version.xml, or against a closed port, and returns its printed output
 * for ordering checks. Update fetches the xml through DirClient in process, then steps
 * ProgramUpdate.UpdateCoroutine frame by frame on a new update panel. While it steps, it clicks
 * queued buttons and collects the message and choose boxes logged meanwhile. Xml builds each
 * variant by text replacement on data/update/version.xml. Where a test changes shared globals such
 * as the asset path, log level or Application.platform, it restores them in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using Xunit;

public class ProgramUpdateTests
{
    static readonly string Data = Path.Combine(Game.Dir, "data", "update");

    class Run
    {
        public UIPanelUpdate panel;
        public ReturnTuple<ProgramUpdate.ProgramsUpdateRetcode> result = new ReturnTuple<ProgramUpdate.ProgramsUpdateRetcode>();
        public ReturnTuple<ProgramUpdate.MaintenanceInfo> maintenance = new ReturnTuple<ProgramUpdate.MaintenanceInfo>();
        public List<string> boxes;
        /// <summary>
        /// Set when the coroutine yields WaitForSeconds, which Update takes as the coroutine
        /// resting on a box and stops stepping.
        /// </summary>
        public bool waitsForever;
    }

    // data/update/version.xml with each (old, new) pair replaced; ATTRS and UPDATE are dropped when not given.
    static string Xml(params string[] pairs)
    {
        string xml = File.ReadAllText(Path.Combine(Data, "version.xml"));
        for (int i = 0; i < pairs.Length; i += 2)
        {
            // Pairs apply in order, so a later pair sees the text left by earlier ones. Callers
            // must pass an even count.
            xml = xml.Replace(pairs[i], pairs[i + 1]);
        }
        return xml.Replace("ATTRS", string.Empty).Replace("UPDATE", string.Empty);
    }

    static string TempDir()
    {
        // Each call gives a new directory, so runs never share a version.xml or downloaded files.
        return Directory.CreateTempSubdirectory("update").FullName;
    }

    static int FreePort()
    {
        // Binding port 0 lets the OS pick a free port. The listener stops at once, so nothing
        // listens there unless a server is later started on that number.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static Process DirServer(string xml, string dir, out int port)
    {
        string file = Path.Combine(dir, "version.xml");
        File.WriteAllText(file, xml);
        // The server is asked for port 0 and reports the port it actually bound through the out
        // parameter.
        return Game.Server(out port, "dir", "--port", "0", "--version", file, "--servers", Path.Combine(Data, "servers.txt"));
    }

    // The start with its dir_server at a stand-in answering xml (at a closed port when xml is null).
    static string Start(string xml, int frames)
    {
        string dir = TempDir();
        int port = FreePort();
        // With null xml no server starts and port keeps the FreePort value, so the client dials a
        // port with no listener.
        Process server = xml == null ? null : DirServer(xml, dir, out port);
        Directory.CreateDirectory(Path.Combine(dir, "config"));
        // The game reads the dir server address from this config under its AssetsPath.
        File.WriteAllText(Path.Combine(dir, "config", "platform_config.xml"), "<platform><dir_server address=\"localhost\" port=\"" + port + "\"/></platform>");
        try
        {
            // frames bounds how long the game runs before its output is returned for the test's
            // asserts.
            return Game.Start("Paced=true", "FrameRate=60", "AssetsPath=" + dir, "PersistentDataPath=" + dir,
                "LuaPath=" + Path.Combine(Game.Dir, "lua"), "-sepfile", "--frames", frames.ToString());
        }
        finally
        {
            // Killed in finally, so the server is gone even when the game start throws.
            server?.Kill();
        }
    }

    static GameObject Button(GameObject root, string name)
    {
        // Searches from the last-added child, so the most recently opened box wins when several
        // hold a button of that name. Inactive matches are skipped.
        for (int i = root.transform.childCount - 1; i >= 0; --i)
        {
            GameObject b = ECUnityHelper.FindChild(root.transform.GetChild(i).gameObject, name);
            if (b != null && b.activeInHierarchy)
            {
                return b;
            }
        }
        return null;
    }

    // In-process: DirClient fetches xml from a stand-in, then ProgramUpdate.UpdateCoroutine runs
    // on a fresh update panel until it ends or waits for ever, clicking the named buttons in turn.
    static Run Update(string xml, string assets, params string[] clicks)
    {
        Game.Ensure();
        int port;
        Process server = DirServer(xml, assets, out port);
        LANRAREL.DirClient.RequestInfo("localhost", port);
        // Polls up to 1000 times at 10 ms, about ten seconds. The server is not needed once the
        // client holds the info.
        for (int i = 0; i < 1000 && !LANRAREL.DirClient.GetInstance().HasGotInfo(); ++i)
        {
            Thread.Sleep(10);
        }
        server.Kill();

        GameObject root = GUIRoot.GetUIRootObj();
        // The child count and log position taken here let the finally block remove only what this
        // run added, and let boxes hold only this run's lines.
        int children = root.transform.childCount;
        int logStart = Game.Log.Count;
        string oldAssets = Game.Entry.AssetsPath;
        // Swapped for the run so downloads and files land in the given folder. Restored in
        // finally.
        Game.Entry.AssetsPath = assets;
        Run r = new Run();
        r.panel = NGUITools.AddChild(root, Resources.Load("ui/prefab/panel_update") as GameObject).GetComponent<UIPanelUpdate>();
        Queue<string> toClick = new Queue<string>(clicks);
        try
        {
            IEnumerator e = ProgramUpdate.UpdateCoroutine(r.panel, r.result, r.maintenance).GetEnumerator();
            // Stepping stops after 3000 iterations, when the coroutine ends, or when it yields
            // WaitForSeconds. The assignment in the condition records which case happened, so
            // waitsForever stays false on a normal end or on hitting the limit.
            for (int i = 0; i < 3000 && e.MoveNext() && !(r.waitsForever = e.Current is WaitForSeconds); ++i)
            {
                // At most one click per step, and only once the front name of the queue is shown.
                // Names not yet found stay queued in order.
                GameObject button = toClick.Count > 0 ? Button(root, toClick.Peek()) : null;
                if (button != null)
                {
                    toClick.Dequeue();
                    UICamera.Notify(button, "OnClick", null);
                }
                // One game frame per step lets the UI and downloads advance between coroutine
                // steps.
                Game.Frames(1);
                Thread.Sleep(2);
            }
        }
        finally
        {
            Game.Entry.AssetsPath = oldAssets;
            // Destroys every child at or past the earlier count, including boxes the run opened.
            while (root.transform.childCount > children)
            {
                UnityEngine.Object.DestroyImmediate(root.transform.GetChild(children).gameObject);
            }
        }
        lock (Game.Log)
        {
            // Keeps only the box lines that this run logged.
            r.boxes = Game.Log.GetRange(logStart, Game.Log.Count - logStart).FindAll(l => l.Contains(" box: "));
        }
        return r;
    }

    [Fact]
    public void SameVersion_StartGoesOnToInitGame()
    {
        // The asserts need these lines in this order: local version, the server's answer, After
        // Update, then the game start.
        string output = Start(Xml(), 330);
        int local = output.IndexOf("local version: 100");
        int answer = output.IndexOf("servers: <version value=\"100\"");
        int after = output.IndexOf("After Update");
        Assert.True(local >= 0 && answer > local && after > answer && output.IndexOf("test game started") > after, output);
        Assert.DoesNotContain(" box: ", output);
    }

    [Fact]
    public void Evaluation_SkipsNewerVersion_MaintenanceReasonShownAndStartStops()
    {
        // Raises the version to 101, adds evaluation="true" and turns the maintenance status on.
        string output = Start(Xml("value=\"100\"", "value=\"101\"", "ATTRS", " evaluation=\"true\"", "status=\"false\"", "status=\"true\""), 300);
        Assert.Contains("program update: Skip", output);
        Assert.Contains("message box: Back at ten.", output);
        Assert.DoesNotContain("choose box", output);
        Assert.DoesNotContain("After Update", output);
    }

    [Fact]
    public void UnreachableDirServer_TimesOutAndShowsRetryBox()
    {
        // With no server, 720 frames leave time for the DNS timeout and the retry box.
        string output = Start(null, 720);
        Assert.Contains("get dir info time out with dns", output);
        Assert.Contains("message box: 检查更新失败，点击确定重试", output);
        Assert.DoesNotContain("After Update", output);
    }

    [Fact]
    public void SameVersion_PanelMaintenanceResourceFieldsLogLevelAndLuaDirData()
    {
        ECLogLevel level = Game.Entry.WriteLogLevel;
        bool ios = Game.Entry.isiOSOfficial;
        try
        {
            // Only the newest version name changes, so the version values stay equal and no update
            // box appears.
            string xml = Xml("name=\"1.0.0\"", "name=\"1.0.0s\"", "ATTRS", " log_level=\"1\" ios_official=\"true\"", "status=\"false\"", "status=\"true\"");
            Run r = Update(xml, TempDir());
            Assert.False(r.waitsForever);
            Assert.Empty(r.boxes);
            Assert.Equal("1.0.0|1.0.0s", r.panel.sub_programLocalVersion.text + "|" + r.panel.sub_programNewestVersion.text);
            Assert.True(r.maintenance.value_0.status);
            Assert.Equal("Back at ten.", r.maintenance.value_0.reason);
            Assert.Equal(ECLogLevel.Debug, Game.Entry.WriteLogLevel);
            Assert.True(Game.Entry.isiOSOfficial);
            GameUpdateManager m = GameUpdateManager.Instance;
            Assert.Equal(".pck|game|http://res.local/|http://res2.local/|http://notes.local/|7",
                string.Join("|", m.Packext, m.Project, m.Address, m.BackupAddress, m.AnnouncementAddress, m.MinimumResourceVersion.ver));

            // Game.Lua joins multiple returns with '|'. The dir version must be exactly the served
            // xml, and the server list exactly the servers.txt text.
            Assert.Equal(xml + "|" + File.ReadAllText(Path.Combine(Data, "servers.txt")) + "|true|1|true",
                Game.Lua("return GetDirVersion(), GetServerList(), HasGotDirInfo(), GetLocalResourceVersion()[1], IsNoResourceUpdate()"));
            // After RequestDirInfo, the held info reads as not received and both getters return
            // nil.
            Assert.Equal("false|nil|nil", Game.Lua("RequestDirInfo() return HasGotDirInfo(), tostring(GetDirVersion()), tostring(GetServerList())"));
        }
        finally
        {
            Game.Entry.WriteLogLevel = level;
            Game.Entry.isiOSOfficial = ios;
        }
    }

    [Fact]
    public void NewerVersion_ChannelUpdateChosen_CompatibleVersionForcesUpdate()
    {
        string update = "<update><item channel_id=\"1\" method=\"open_url\" url=\"http://other/\"/>"
            + "<item channel_id=\"50066\" method=\"msg\" url=\"Get 1.1.0 at the site.\"/></update>";
        string[] newer = { "value=\"100\"", "value=\"101\"", "name=\"1.0.0\"", "name=\"1.1.0\"", "UPDATE", update };
        // The compatible version is raised to 101. Cancel on the choose box then brings the
        // must-update message, and OK returns to the choice. Confirm then picks the item whose
        // channel_id equals Game.Entry.ChannelID, 50066, and its msg method shows the url text.
        Run r = Update(Xml(newer).Replace("compatible_version=\"100\"", "compatible_version=\"101\""), TempDir(), "Btn_Cancel", "Btn_OK", "Btn_Confirm");
        Assert.True(r.waitsForever);
        Assert.Equal(new[] { "choose box: 最新版本为 1.1.0", "message box: 必须更新才能继续游戏", "choose box: 最新版本为 1.1.0", "message box: Get 1.1.0 at the site." }, r.boxes);
        Assert.Equal("1.0.0|1.1.0", r.panel.sub_programLocalVersion.text + "|" + r.panel.sub_programNewestVersion.text);
        Assert.Equal("50066", Game.Entry.ChannelID);

        // With the compatible version unchanged, cancelling the one choose box ends the coroutine
        // with Success.
        r = Update(Xml(newer), TempDir(), "Btn_Cancel");
        Assert.False(r.waitsForever);
        Assert.Equal(ProgramUpdate.ProgramsUpdateRetcode.Success, r.result.value_0);
        Assert.Equal(new[] { "choose box: 最新版本为 1.1.0" }, r.boxes);
    }

    [Fact]
    public void BadVersionXml_UpdateServerHasError()
    {
        // A missing attribute, a non-numeric version value and an unclosed root element must each
        // give the same server-error box.
        string[] bad = {
            Xml("minimum_resource_version=\"7\"", string.Empty),
            Xml("value=\"100\"", "value=\"1x\""),
            Xml().Replace("</version>", string.Empty),
        };
        foreach (string xml in bad)
        {
            Run r = Update(xml, TempDir());
            Assert.True(r.waitsForever);
            Assert.Equal(new[] { "message box: 更新服务器出错" }, r.boxes);
        }
    }

    [Fact]
    public void Install_DownloadsPackChecksMd5_FailsOnWrongMd5OrPlatform()
    {
        // The fixed seed gives the same 3000 bytes on every run.
        byte[] pack = new byte[3000];
        new System.Random(1).NextBytes(pack);
        int port = FreePort();
        HttpListener http = new HttpListener();
        http.Prefixes.Add("http://localhost:" + port + "/");
        http.Start();
        // Serves the same bytes for any path. The empty catch ends the loop once GetContext throws
        // after http.Close.
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext c = http.GetContext();
                    c.Response.Close(pack, false);
                }
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
        RuntimePlatform platform = Application.platform;
        string xml = Xml("value=\"100\"", "value=\"101\"", "UPDATE", "<update method=\"install\" url=\"http://localhost:" + port + "/game.apk\" md5=\"MD5\"/>");
        string assets = TempDir();
        string file = Path.Combine(assets, "temp", "launcher", "101.pack");
        try
        {
            Application.platform = RuntimePlatform.Android;
            // The expected hash is the lowercase hex MD5 of the served bytes.
            Run r = Update(xml.Replace("MD5", Convert.ToHexString(MD5.HashData(pack)).ToLower()), assets, "Btn_Confirm");
            Assert.True(r.waitsForever);
            Assert.Equal("message box: 请完成安装后重新启动游戏", r.boxes[r.boxes.Count - 1]);
            Assert.Equal(pack, File.ReadAllBytes(file));
            Assert.Equal(1f, r.panel.sub_progress.value);
            // 3000 bytes are 3000 / 1024 ≈ 2.93 KB, shown as 2.9 KB for both the done and the
            // total size.
            Assert.Equal("2.9 KB/2.9 KB", r.panel.sub_progressText.text);

            // Same folder with a wrong hash. The failed check must leave no pack file behind.
            r = Update(xml.Replace("MD5", "00112233445566778899aabbccddeeff"), assets, "Btn_Confirm");
            Assert.True(r.waitsForever);
            Assert.Equal("message box: 更新失败", r.boxes[r.boxes.Count - 1]);
            Assert.Equal("更新失败", r.panel.sub_statusText.text);
            Assert.False(File.Exists(file));

            Application.platform = RuntimePlatform.LinuxPlayer;
            // The MD5 text is left as is here. The name attribute was never changed, so the choose
            // box shows 1.0.0. After Confirm, the unsupported platform brings two boxes.
            r = Update(xml, assets, "Btn_Confirm", "Btn_OK");
            Assert.Equal(new[] { "choose box: 最新版本为 1.0.0", "message box: 不支持自动更新，请手动更新", "message box: 更新失败" }, r.boxes);
        }
        finally
        {
            // Restored even on failure, since later tests read Application.platform.
            Application.platform = platform;
            http.Close();
        }
    }
}
