/*
 * Boots and drives the game from one persistent Unity object. Awake creates the Lua state, applies
 * command-line flags, resolves the asset and Lua paths, and starts a coroutine. That coroutine
 * shows up to two logos, runs the update routine behind a background dialog, then initializes the
 * native game and the Lua scripts. Once the final Lua StartGame call sets m_bInited, Update and
 * LateUpdate tick the timers, the native game and the Lua globals TickGame and LateTickGame every
 * frame. The static helpers at the end expose paths, detect resume gaps from wall-clock time and
 * configure the HTML text engine.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Security;
using LuaInterface;
using AssetUtility;
using HTMLEngine;
using HTMLEngine.NGUI;

public class EntryPoint : MonoBehaviour
{
    /// <summary>
    /// The integer values matter because SetupEntryPointConfig hands LuaCheckingLevel to Lua as a
    /// plain integer.
    /// </summary>
    public enum LuaCheckLevelEnum : int
    {
        None = 0,
        Limited = 1,
        Strict = 2,
    }

    /// <summary>
    /// Both are written once per Update from Time.time and Time.deltaTime, and only after init;
    /// LateUpdate reuses the DeltaTime stored in the same frame.
    /// </summary>
    static public float CurTime = 0f;
    static public float DeltaTime = 0f;

    /// <summary>
    /// Assigned in Awake; if several instances awaken, the last one wins.
    /// </summary>
    static private EntryPoint m_instance = null;
    static public EntryPoint Instance
    {
        get { return m_instance; }
    }

    static public string GetResBaseRelativePath()
    {
        return "res_base";
    }

    static private string GetResBaseFullPath()
    {
        return "assets://" + GetResBaseRelativePath();
    }

    /// <summary>
    /// Static flag read by Update; after init, the next Update tears down this object and unloads
    /// all resources instead of ticking.
    /// </summary>
    static public void SetReleaseAllFlag()
    {
        m_bReleaseAllFlag = true;
    }

    // params defined by projects.
    public bool NoProgramUpdate;
    /// <summary>
    /// Together with NoProgramUpdate above, can be forced on by ParseCommandLine.
    /// IsNoResourceUpdate also treats SepFile as no resource update.
    /// </summary>
    public bool NoResourceUpdate;
    /// <summary>
    /// UserName, Password, ServerIP and ServerPort are passed in that order to the Lua function
    /// SetUserName during InitGame.
    /// </summary>
    public string UserName;
    public string Password;
    public string ServerIP;
    public int ServerPort;
    /// <summary>
    /// Set by the -sepfile flag, copied into the Lua EntryPointConfig table, and counted as no
    /// resource update.
    /// </summary>
    public bool SepFile = false;
    /// <summary>
    /// Resolved by SetupPath: empty becomes Application.persistentDataPath, and a value starting
    /// with "./" or "../" is placed under Application.dataPath.
    /// </summary>
    public string AssetsPath;
    public string LuaPath;
    /// <summary>
    /// Always overwritten by SetupPath with the res_base path.
    /// </summary>
    public string BackupAssetsPath;
    public string ChannelID;
    /// <summary>
    /// Set by -evaluation; IsEvaluation ORs it with ProgramUpdate.IsEvaluation().
    /// </summary>
    public bool ForceEvaluation = false;
    public bool isiOSOfficial;
    public bool OfficialEvaluation = false;
    public bool WriteLogFile = false;
    public ECLogLevel WriteLogLevel = ECLogLevel.Info;
    /// <summary>
    /// Handed to the Lua function SetCreateConsole during InitGame.
    /// </summary>
    public bool CreateConsole = false;
    public bool CopyBackupPackage = true;
    public LuaCheckLevelEnum LuaCheckingLevel = LuaCheckLevelEnum.Strict;
    /// <summary>
    /// Read in Awake to set ResourceManager.EnablePauseFlag, so it must be set before Awake runs;
    /// OnGUI also uses it to gate drawing DebugString.
    /// </summary>
    public bool DebugFlag = false;
    static public string DebugString = null;

    // runtime

    private bool m_bInited = false;
    private static bool m_bReleaseAllFlag = false;

    /// <summary>
    /// m_TimerList ticks in Update before the game tick; m_LateTimerList ticks in LateUpdate after
    /// Lua LateTickGame. Start registers both.
    /// </summary>
    private ECTimerList m_TimerList = new ECTimerList();
    private ECTimerList m_LateTimerList = new ECTimerList();
    
    // FPS
    private bool IsShowFPS = false;
    /// <summary>
    /// Zero means sampling has not begun; ShowFPS(true) resets it so the next OnShowFPS only
    /// records a baseline.
    /// </summary>
    private float lastFPSTime = 0.0f;
    private string curFPS = string.Empty;
    private int curFrameCount = 0;

    // logo
    Texture2D texLogo1 = null;
    Texture2D texLogo2 = null;
    /// <summary>
    /// Each logo stays for totalTimeLogo seconds and fades in over transTimeLogo; startTimeLogo of
    /// -1 means no logo is being shown.
    /// </summary>
    private float totalTimeLogo = 2.0f;
    private float transTimeLogo = 0.5f;
    private float startTimeLogo = -1.0f;

    // Stat
    private bool IsShowStat = false;
    /// <summary>
    /// A value type, so each AddStatInfo stores its own copy of the rect and text.
    /// </summary>
    struct Stat_Info
    {
        public Rect rc;
        public string info;
    }
    private List<Stat_Info> m_StatInfoList = new List<Stat_Info>();

    /// <summary>
    /// Created in InitGameCoroutine and removed only through DestroyGameUpdateBackgroundDialog.
    /// </summary>
    private GameObject m_gameUpdatebackgroundDialog = null;

    /// <summary>
    /// Remembers the press state between OnDebugTouch calls so a release can be detected.
    /// </summary>
    private bool lastDebugTouch = false;
    /// <summary>
    /// -1 means not read yet; GetBrushListFlag caches the value from the local version config on
    /// first use.
    /// </summary>
    public int brushListFlag = -1;

    //----------------------------------------
    // External interface
    //

    public void ShowFPS(bool bShow)
    {
        if (bShow) {
            IsShowFPS = true;
            lastFPSTime = 0.0f;
        } else {
            IsShowFPS = false;
        }
    }

    void OnShowFPS()
    {
        // The first call after enabling only records a baseline time and frame count and draws
        // nothing; later calls draw the last computed rate.
        if (lastFPSTime == 0.0f) {
            lastFPSTime = Time.time;
            curFrameCount = Time.frameCount;
            curFPS = string.Empty;
        } else {
            float t = Time.time;
            // The rate is recomputed at most once per second. Example: 90 frames over 1.5 s gives
            // 60, shown as "60.00".
            if (t >= lastFPSTime + 1.0f) {
                int deltaFrameCount = Time.frameCount - curFrameCount;
                float deltaTime = t - lastFPSTime;
                curFPS = string.Format("{0:.00}", (float)deltaFrameCount / deltaTime);
                lastFPSTime = t;
                curFrameCount = Time.frameCount;
            }
            
            // Changes the shared default skin, not a local style, so the size persists for later
            // labels that use that skin.
            GUI.skin.label.fontSize = 50;
            GUI.contentColor = Color.white;
            GUI.Label(new Rect(480, 10, 150, 100), curFPS);
        }
    }

    /// <summary>
    /// Turning the overlay on or off both clear any entries added earlier.
    /// </summary>
    public void ShowStat(bool bShow)
    {
        IsShowStat = bShow;
        m_StatInfoList.Clear();
    }

    public void AddStatInfo(Rect rc, string info)
    {
        Stat_Info sf = new Stat_Info();
        sf.rc = rc;
        sf.info = info;
        m_StatInfoList.Add(sf);
    }

    public void RemoveAllStatInfo()
    {
        m_StatInfoList.Clear(); 
    }

    void OnShowStat()
    {
        GUIStyle style = new GUIStyle();
        style.fontSize = 40;
        for (int i = 0; i < m_StatInfoList.Count; i++) {
            Stat_Info sinfo = m_StatInfoList[i];
            GUI.Label(sinfo.rc, m_StatInfoList[i].info, style);
        }
    }

    /// <summary>
    /// The returned id comes from whichever list was chosen; the caller does not pass the list
    /// back, so RemoveTimer and ResetTimer act on both.
    /// </summary>
    public int AddTimer(float ttl, bool bOnce, int cb, bool bLateUpdate)
    {
        if (bLateUpdate) {
            return m_LateTimerList.AddTimer(ttl, bOnce, cb);
        } else {
            return m_TimerList.AddTimer(ttl, bOnce, cb);
        }
    }

    /// <summary>
    /// Applied to both lists because the id does not record which list issued it.
    /// </summary>
    public void RemoveTimer(int id)
    {
        m_TimerList.RemoveTimer(id);
        m_LateTimerList.RemoveTimer(id);
    }
    public void ResetTimer(int id)
    {
        m_TimerList.ResetTimer(id);
        m_LateTimerList.ResetTimer(id);
    }

    //
    // External interface end
    //----------------------------------------

    
    //----------------------------------------
    // init and uninit
    //

    IEnumerable InitGame()
    {
        AssetUtility.ResourceLoader.CreateImmidiateThreshold = 102400;

        Debug.Log("After Update: " + Time.realtimeSinceStartup);

        // Evaluation mode is fixed before ECGame initializes.
        UIEvaluation.EvaluationMode = IsEvaluation();
        
        // On failure the application quits and the routine ends, so m_bInited stays false and the
        // per-frame handlers keep returning early.
        if (!ECGame.Instance.Init())
        {
            Debug.LogError("Failed to initialize game");
            ExitGame();
            yield break;
        }
        yield return null;
        ECChatEntry.Init();
        // Uses LuaPath already resolved by SetupPath in Awake.
        LuaStatic.BaseDir = LuaPath;

        // Starts loading the login and announcement prefabs without using the results here; the
        // callbacks are empty.
        AssetUtility.ResourceManager.AsyncLoadResourceAndCleanUp("Arts/Res/UIPrefab/Panel_Login.prefab.u3dext",
                                                     false, false, delegate (UnityEngine.Object asset) { });
        AssetUtility.ResourceManager.AsyncLoadResourceAndCleanUp("Arts/Res/UIPrefab/Panel_Announcement.prefab.u3dext", 
                                                     false, false, delegate (UnityEngine.Object asset) { });

        // If preloading fails the routine ends with no log here, leaving m_bInited false.
        if (!wLua.L.Preload())
        {
            yield break;
        }
        yield return null;

        // Runs after Preload and before any require, so Lua code can already require
        // "EntryPointConfig".
        SetupEntryPointConfig();

        GameLuaInterface.Register(wLua.L.L);
        LuaChatItemUtility.Register(wLua.L.L);

        // The stack height is saved so it can be restored after the preload loop; the required
        // module's return value lands at top + 1.
        int top = LuaDLL.lua_gettop(wLua.L.L);
        // A nonzero status means loading or running the chunk failed; the error on the stack is
        // raised and the routine stops.
        if (0 != LuaDLL.luaL_dostring(wLua.L.L, "return require [[preload]]"))
        {
            LuaDLL.lua_error(wLua.L.L);
            yield break;
        }

        // Calls the function returned by preload once per frame until it returns true, letting the
        // Lua side spread its work over several frames. The function is pushed again each pass
        // because the call consumes it.
        for (;;)
        {
            LuaDLL.lua_pushvalue(wLua.L.L, top + 1);
            // On error the message is logged and the routine stops without restoring the stack.
            if (!wLua.L.PCall(0, 1))
            {
                Debug.LogError(LuaDLL.lua_tostring(wLua.L.L, -1));
                yield break;
            }

            bool ret = LuaDLL.lua_toboolean(wLua.L.L, -1);
            LuaDLL.lua_pop(wLua.L.L, 1);
            if (ret)
            {
                break;
            }

            yield return null;
        }
        // Drops the preload function, returning the stack to its height before the require.
        LuaDLL.lua_settop(wLua.L.L, top);

        yield return null;

        Debug.Log("After preload: " + Time.realtimeSinceStartup);

        // The function is fetched first, then its four arguments are pushed, matching Call(4).
        LuaDLL.lua_getglobal(wLua.L.L, "SetUserName");
        LuaDLL.lua_pushstring(wLua.L.L, UserName);
        LuaDLL.lua_pushstring(wLua.L.L, Password);
        LuaDLL.lua_pushstring(wLua.L.L, ServerIP);
        LuaDLL.lua_pushinteger(wLua.L.L, ServerPort);
        wLua.L.Call(4);

        LuaDLL.lua_getglobal(wLua.L.L, "SetCreateConsole");
        LuaDLL.lua_pushboolean(wLua.L.L, CreateConsole);
        wLua.L.Call(1);

        // Expects an array-like table. Each integer is stored as both key and value, so {101, 205}
        // yields entries 101→101 and 205→205.
        LuaDLL.lua_getglobal(wLua.L.L, "GetGameDataSendFilter");
        if (!wLua.L.PCall(0, 1))
        {
            // On failure the error value is popped and the routine stops with m_bInited still
            // false.
            LuaDLL.lua_pop(wLua.L.L, 1);
            yield break;
        }

        // lua_objlen gives the array length; each element is read with rawgeti and popped again so
        // the table stays at -1.
        int len = LuaDLL.lua_objlen(wLua.L.L, -1);
        for (int i = 1; i <= len; ++i )
        {
            LuaDLL.lua_rawgeti(wLua.L.L, -1, i);
            int msgId = LuaDLL.lua_tointeger(wLua.L.L, -1);
            ECGameSession.GameDataSendFilterList[msgId] = msgId;
            LuaDLL.lua_pop(wLua.L.L, 1);
        }
        // Pops the table, restoring the stack height.
        LuaDLL.lua_pop(wLua.L.L, 1);

        // Same pattern as the filter list, but each string path is registered with the resource
        // manager.
        LuaDLL.lua_getglobal(wLua.L.L, "GetDontReleaseResPath");
        if (!wLua.L.PCall(0, 1))
        {
            LuaDLL.lua_pop(wLua.L.L, 1);
            yield break;
        }
        len = LuaDLL.lua_objlen(wLua.L.L, -1);
        for (int i = 1; i <= len; ++i)
        {
            LuaDLL.lua_rawgeti(wLua.L.L, -1, i);
            string path = LuaDLL.lua_tostring(wLua.L.L, -1);
            AssetUtility.ResourceManager.AddDonotReleaseOrResolveDepResPath(path);
            LuaDLL.lua_pop(wLua.L.L, 1);
        }
        LuaDLL.lua_pop(wLua.L.L, 1);

        yield return null;

        // StartGame runs last; only after it returns does m_bInited enable the per-frame ticks.
        LuaDLL.lua_getglobal(wLua.L.L, "StartGame");
        wLua.L.Call(0);

        m_bInited = true;
    }

    /// <summary>
    /// The field is cleared, so a second call does nothing.
    /// </summary>
    public void DestroyGameUpdateBackgroundDialog()
    {
        if (m_gameUpdatebackgroundDialog != null)
        {
            GameObject.Destroy(m_gameUpdatebackgroundDialog);
            m_gameUpdatebackgroundDialog = null;
        }
    }

    /// <summary>
    /// Waits in scaled game time before running the action; it has to be started with
    /// StartCoroutine.
    /// </summary>
    IEnumerator DelayCall(float waitTime,Action action)
    {
        yield return new WaitForSeconds(waitTime);
        action();
    }

    IEnumerable InitGameCoroutine()
    {
        // init resource

        texLogo1 = Resources.Load("logo1") as Texture2D;
        // A missing logo is only logged; the display wait below is then skipped.
        if (!texLogo1)
        {
            Debug.LogError("logo1.png");
        }
        
        yield return null;
        
        // Setting startTimeLogo makes OnGUI draw the logo; clearing the texture and resetting
        // startTimeLogo afterwards stops the drawing.
        if (texLogo1)
        {
            startTimeLogo = Time.time;
            while (Time.time - startTimeLogo < totalTimeLogo)
            {
                yield return null;
            }
            texLogo1 = null;
            startTimeLogo = -1.0f;
        }

        // texLogo1 is already null here, so OnGUI draws at most one logo at a time.
        texLogo2 = Resources.Load("logo2") as Texture2D;
        if (!texLogo2)
        {
            Debug.LogError("logo2.png");
        }

        yield return null;
        if (texLogo2)
        {
            startTimeLogo = Time.time;
            while (Time.time - startTimeLogo < totalTimeLogo)
            {
                yield return null;
            }
            texLogo2 = null;
            startTimeLogo = -1.0f;
        }


        // The dialog is parented under the UI root and stays until
        // DestroyGameUpdateBackgroundDialog is called.
        GameObject background = Resources.Load("ui/prefab/panel_updatebackground") as GameObject;
        m_gameUpdatebackgroundDialog = NGUITools.AddChild(GUIRoot.GetUIRootObj(), background);
        GameObject InitTip=ECUnityHelper.FindChild(m_gameUpdatebackgroundDialog, "InitTip");

        if (null != InitTip)
        {
            InitTip.SetActive(false);
        }
        // Reads the local version config on first use; any nonzero flag hides the bottom logo.
        if (GetBrushListFlag() != 0) 
        {
            GameObject logo = ECUnityHelper.FindChild(m_gameUpdatebackgroundDialog, "Group_Bottom/Img_Logo");
            if (null != logo)
            {
                logo.SetActive(false);
            }
        }


        // The screen is kept awake during the update routine and the previous setting is restored
        // after it finishes.
        int oldSleepTimeout = Screen.sleepTimeout;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        yield return null;

        // Passing on each yielded value runs the nested routine inside this one coroutine, so
        // Unity honours its waits.
        foreach (var i in GameUpdateManager.Instance.UpdateRoutine())
        {
            yield return i;
        }

        Screen.sleepTimeout = oldSleepTimeout;

        // The init tip shown again before game initialization starts.
        if (null != InitTip)
        {
            InitTip.SetActive(true);
        }

        yield return null;
        yield return null;

        foreach (var i in InitGame())
        {
            yield return i;
        }
    }

    static public void ExitGame()
    {
        Application.Quit();
    }

    //
    // init and uninit
    //----------------------------------------
    
    //----------------------------------------
    // Unity events
    //

    void ParseCommandLine()
    {
        // Array.IndexOf needs an exact, case-sensitive match of a whole argument. This runs after
        // component values are set, so flags can only switch options on.
        string[] args = Environment.GetCommandLineArgs();
        if (args != null)
        {
            if (Array.IndexOf(args, "-sepfile") >= 0)
            {
                SepFile = true;
            }
            if (Array.IndexOf(args, "-evaluation") >= 0)
            {
                ForceEvaluation = true;
            }
            if (Array.IndexOf(args, "-noprogramupdate") >= 0)
            {
                NoProgramUpdate = true;
            }
            if (Array.IndexOf(args, "-noresourceupdate") >= 0)
            {
                NoResourceUpdate = true;
            }
            if (Array.IndexOf(args, "-fullscreen") >= 0)
            {
            }
            if (Array.IndexOf(args, "-official") >= 0)
            {
            }
        }
    }

    private void InitUtilities()
    {
        ANativeRuntime.Init();
        MainThreadTask.Init();
    }

    void SetupEntryPointConfig()
    {
        // Builds a table of settings and stores it as package.loaded.EntryPointConfig, so require
        // "EntryPointConfig" returns it without a file. Each value is pushed above the new table,
        // so setfield at -2 targets that table.
        LuaDLL.lua_getglobal(wLua.L.L, "package");
        LuaDLL.lua_getfield(wLua.L.L, -1, "loaded");

        LuaDLL.lua_newtable(wLua.L.L);

        LuaDLL.lua_pushinteger(wLua.L.L, (int)LuaCheckingLevel);
        LuaDLL.lua_setfield(wLua.L.L, -2, "LuaCheckingLevel");

        LuaDLL.lua_pushboolean(wLua.L.L, SepFile);
        LuaDLL.lua_setfield(wLua.L.L, -2, "SepFile");

        LuaDLL.lua_pushstring(wLua.L.L, AssetsPath);
        LuaDLL.lua_setfield(wLua.L.L, -2, "AssetsPath");

        LuaDLL.lua_pushstring(wLua.L.L, BackupAssetsPath);
        LuaDLL.lua_setfield(wLua.L.L, -2, "BackupAssetsPath");

        LuaDLL.lua_pushstring(wLua.L.L, LuaPath);
        LuaDLL.lua_setfield(wLua.L.L, -2, "LuaPath");
        
        LuaDLL.lua_pushinteger(wLua.L.L, (int)WriteLogLevel);
        LuaDLL.lua_setfield(wLua.L.L, -2, "WriteLogLevel");

        // At this point the stack holds package, package.loaded and the new table; -2 is
        // package.loaded, and the final pop removes package.loaded and package.
        LuaDLL.lua_setfield(wLua.L.L, -2, "EntryPointConfig");
        LuaDLL.lua_pop(wLua.L.L, 2);
    }

    /// <summary>
    /// Example: "./data" becomes dataPath + "/./data"; paths starting with a backslash are not
    /// treated as relative.
    /// </summary>
    void SetupPath()
    {
        if (string.IsNullOrEmpty(AssetsPath))
        {
            AssetsPath = Application.persistentDataPath;
        }
        else if (AssetsPath.StartsWith("./") || AssetsPath.StartsWith("../"))
        {
            AssetsPath = Application.dataPath + "/" + AssetsPath;
        }

Debug.Log(string.Format("Application.temporaryCachePath: {0}", Application.temporaryCachePath));
Debug.Log(string.Format("AssetsPath: {0}", AssetsPath));
        StreamingAssetHelper.SetDebugBaseDir(AssetsPath);

        BackupAssetsPath = GetResBaseFullPath();

Debug.Log(string.Format("BackupAssetsPath: {0}", BackupAssetsPath));

        // A relative LuaPath resolves against AssetsPath, not dataPath: AssetsPath "/p" with
        // LuaPath "../lua" gives "/p/../lua".
        if (LuaPath == null || LuaPath.Length == 0)
        {
            LuaPath = AssetsPath;
        }
        else if (LuaPath.StartsWith("./") || LuaPath.StartsWith("../"))
        {
            LuaPath = AssetsPath + "/" + LuaPath;
        }

        Debug.Log("LuaPath:" + LuaPath);
    }

    /// <summary>
    /// A gap of more than 4 s since the last Update counts as a resume. Example: last update at
    /// 100.0 and now 107.5 logs 7 s and sets LastResumeTime to 107.5. It runs before the init
    /// check, so it also covers loading.
    /// </summary>
    void UpdateEntryPointCache()
    {
        double now = ECUtility.GetTime();
        double updateInterval = now - EntryPointCache.LastUpdateTime;

        bool justResumed = updateInterval > 4;
        if (justResumed)
        {
            Debug.Log("EntryPoint just resumed after " + (int)updateInterval + " s");
            EntryPointCache.LastResumeTime = now;
        }

        EntryPointCache.LastUpdateTime = now;

        // True only on carrier data; Wi-Fi and no connection both give false.
        EntryPointCache.IsWirelessNetwork = (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork);
    }

    void Awake()
    {
        m_instance = this;

        if (DebugFlag)
        {
            ResourceManager.EnablePauseFlag = true;
        }

Debug.LogWarning("before exp_clear_luastate");
        // Native Lua state is cleared before a new LuaState is created and bound to the native
        // side.
        ANativeRuntime.exp_clear_luastate();

        wLua.L = new LuaState();

        ANativeRuntime.exp_setup_luastate(wLua.L.L);

        wLua.L.RegisterCSFuncs();

        // On Android, the current activity's InitFinish is called once the Lua state is set up.
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var currentActivity = jclass.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("InitFinish");
        }
Debug.LogWarning("JavaInitFinish");

        // Keeps this object, and so the game loop, across scene loads.
        DontDestroyOnLoad(gameObject);

        ParseCommandLine();
        SetupPath();

        ECLogFile.Touch();
        ECDebug.init();

        InitUtilities();

        // 初始化Cache

        double now = ECUtility.GetTime();
        EntryPointCache.LastUpdateTime = now;
        EntryPointCache.LastResumeTime = now - 10;

        // Started from Awake; GetEnumerator turns the IEnumerable into the IEnumerator that
        // StartCoroutine expects.
        StartCoroutine(InitGameCoroutine().GetEnumerator());
    }

    void Start()
    {
        // Auto-rotation is allowed only between the two landscape orientations.
        Screen.orientation = ScreenOrientation.AutoRotation;
  
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;

        // Only registration happens here; the ticks themselves come from Update and LateUpdate.
        ECTimerList.RegisterTimerList(m_TimerList, this.gameObject);
        ECTimerList.RegisterTimerList(m_LateTimerList, this.gameObject);
    }

    void updateBtnCallBack()
    {
        // Escape is checked on every platform except iPhone; Home only on Android.
        if(Application.platform != RuntimePlatform.IPhonePlayer && Input2.GetKeyDown(KeyCode.Escape))
        {
            OnReturnBtnDown();
        }
        if (Application.platform == RuntimePlatform.Android && Input2.GetKeyDown(KeyCode.Home))
        {
            OnHomeBtnDown();
        }
    }

    void Update()
    {
        UpdateEntryPointCache();

        if (!m_bInited)
            return;

        // Teardown: the quit handler is called directly, the object is destroyed, all resources
        // are unloaded, and GC runs both before and after UnloadUnusedAssets. The static flag is
        // not cleared here.
        if (m_bReleaseAllFlag)
        {
            OnApplicationQuit();
            GameObject.Destroy(this.gameObject);
            ResourceManager.UnloadAllResources();
            GC.Collect();
            Resources.UnloadUnusedAssets();
            GC.Collect();
            return;
        }

        // Per-frame order: timers, native game tick, then Lua TickGame. An exception skips the
        // rest of this block for the frame and logs a Lua traceback; button handling has its own
        // try, so it still runs.
        try
        {
            CurTime = Time.time;
            DeltaTime = Time.deltaTime;

            m_TimerList.Tick();

            ECGame.Instance.Tick(DeltaTime);

            LuaDLL.lua_getglobal(wLua.L.L, "TickGame");
            LuaDLL.lua_pushnumber(wLua.L.L, DeltaTime);
            wLua.L.Call(1);
        }
        catch (System.Exception excep)
        {
            UnityEngine.Debug.LogException(excep);
            UnityEngine.Debug.LogError(LuaStatic.GetTraceBack(wLua.L.L, "Lua traceback:"));
        }

        try
        {
            updateBtnCallBack();
        }
        catch (System.Exception excep)
        {
            UnityEngine.Debug.LogException(excep);
            UnityEngine.Debug.LogError(LuaStatic.GetTraceBack(wLua.L.L, "Lua traceback:"));
        }
    }

    void LateUpdate()
    {
        if (!m_bInited)
        {
            return;
        }

        // Late timers tick after Lua LateTickGame, so an exception in either tick skips them for
        // this frame.
        try
        {
            ECGame.Instance.LateTick(DeltaTime);

            LuaDLL.lua_getglobal(wLua.L.L, "LateTickGame");
            LuaDLL.lua_pushnumber(wLua.L.L, DeltaTime);
            wLua.L.Call(1);

            m_LateTimerList.Tick();
        }
        catch (System.Exception excep)
        {
            UnityEngine.Debug.LogException(excep);
        }
    }

    private void OnGUI()
    {
        if (IsShowFPS)
        {
            OnShowFPS();
        }
        if (IsShowStat)
        {
            OnShowStat();
        }

        // The text is drawn only when both DebugFlag is on and a string has been set.
        if ( DebugFlag && (DebugString != null) )
        {
            GUI.skin.label.fontSize = 100;
            GUI.contentColor = Color.white;
            GUI.Label(new Rect(100, 200, 1080, 600), DebugString);
        }

        // OnGUI can run several times a frame, so logos are drawn only during Repaint events.
        if (texLogo1)
        {
            if (startTimeLogo > -1.0f)
            {
                if (Event.current.type.Equals(EventType.Repaint))
                {
                    float t = Time.time;
                    // For screens wider than 4:3 the source rect crops the top and bottom of the
                    // texture. Example: 1920x1080 gives (768 − 1080·1024/1920)/1536 = (768 −
                    // 576)/1536 = 0.125, so the middle 75% of the texture height fills the screen.
                    float hb = 0;
                    if ((float)Screen.width / (float)Screen.height > 1.34f)
                    {
                        hb = (768f - Screen.height * 1024f / Screen.width) / 1536.0f;
                    }
                    // Alpha rises linearly to 0.5, Unity's neutral tint for DrawTexture, over
                    // transTimeLogo. Example: 0.25 s into a 0.5 s fade gives alpha 0.25.
                    if (t - startTimeLogo < transTimeLogo)
                    {
                        Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texLogo1, new Rect(0.0f, hb, 1.0f, 1.0f - hb * 2), 0, 0, 0, 0, new Color(0.5f, 0.5f, 0.5f, (t - startTimeLogo) * 0.5f / transTimeLogo));
                    }
                    else
                    {
                        Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texLogo1, new Rect(0.0f, hb, 1.0f, 1.0f - hb * 2), 0, 0, 0, 0, new Color(0.5f, 0.5f, 0.5f, 0.5f));
                    }
                }
            }
        }

        // Same drawing as the first logo, using the shared startTimeLogo.
        if (texLogo2)
        {
            if (startTimeLogo > -1.0f)
            {
                if (Event.current.type.Equals(EventType.Repaint))
                {
                    float t = Time.time;
                    float hb = 0;
                    if ((float)Screen.width / (float)Screen.height > 1.34f)
                    {
                        hb = (768f - Screen.height * 1024f / Screen.width) / 1536.0f;
                    }
                    if (t - startTimeLogo < transTimeLogo)
                    {
                        Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texLogo2, new Rect(0.0f, hb, 1.0f, 1.0f - hb * 2), 0, 0, 0, 0, new Color(0.5f, 0.5f, 0.5f, (t - startTimeLogo) * 0.5f / transTimeLogo));
                    }
                    else
                    {
                        Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texLogo2, new Rect(0.0f, hb, 1.0f, 1.0f - hb * 2), 0, 0, 0, 0, new Color(0.5f, 0.5f, 0.5f, 0.5f));
                    }
                }
            }
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        try
        {
            // Pause changes are forwarded to Lua only after init; exceptions are logged, not
            // rethrown.
            if (m_bInited)
            {
                LuaDLL.lua_getglobal(wLua.L.L, "OnApplicationPause");
                LuaDLL.lua_pushboolean(wLua.L.L, pauseStatus);
                wLua.L.Call(1);
            }
        }
        catch (System.Exception excep)
        {
            UnityEngine.Debug.LogException(excep);
        }
    }

    void OnApplicationQuit()
    {
    }

    public void OnReturnBtnDown()
    {
    }

    public void OnHomeBtnDown()
    {
    }

    /// <summary>
    /// Must be called every frame to see a press followed by a release; the release clears
    /// ResourceManager.PauseFlag.
    /// </summary>
    public void OnDebugTouch()
    {
        bool isTouched = Input2.GetMouseButton(0) || Input2.touchCount > 0;
        if (isTouched)
        {
            // 按下时
            lastDebugTouch = true;
        }
        else
        {
            // 放开时
            if (lastDebugTouch)
            {
                ResourceManager.PauseFlag = false;
            }

            lastDebugTouch = false;
        }
    }

    public bool IsNoResourceUpdate()
    {
        // Reads through the singleton rather than this instance.
        return (EntryPoint.Instance.NoResourceUpdate) || (EntryPoint.Instance.SepFile);
    }

    public bool IsEvaluation()
    {
        return ForceEvaluation || ProgramUpdate.IsEvaluation();
    }

    public int GetBrushListFlag()
    {
        if (brushListFlag == -1)
        {
            // Parses config/local_version.xml once. A missing brushListFlag element gives 0;
            // otherwise its value attribute is converted, so <brushListFlag value="1"/> gives 1.
            SecurityElement root = SecurityElement.FromString(StreamingAssetHelper.ReadFileText(Path.Combine("config", "local_version.xml")));
            SecurityElement brushListFlagElement = root.SearchForChildByTag("brushListFlag");
            if (brushListFlagElement == null)
                brushListFlag = 0;
            else
                brushListFlag = Convert.ToInt32(brushListFlagElement.Attributes["value"].ToString());
        }

        return brushListFlag;
    }
}

//
// Unity events
//----------------------------------------

public static class EntryPointParam
{
    /// <summary>
    /// Static pass-through to the singleton, so it works only after Awake has set the instance.
    /// </summary>
    static public string AssetsPath
    {
        get 
        {
            return EntryPoint.Instance.AssetsPath;
        }
    }

    static public string BackupAssetsPath
    {
        get 
        {
            return EntryPoint.Instance.BackupAssetsPath;
        }
    }
}

public static class EntryPointCache
{
    /// <summary>
    /// Written each frame by EntryPoint.UpdateEntryPointCache and seeded in Awake.
    /// </summary>
    static private double m_lastUpdateTime = 0.0f;
    static private double m_lastResumeTime = 0.0f;
    static private bool m_IsWirelessNetwork = false;

    static public double LastUpdateTime
    {
        get { return m_lastUpdateTime; }
        set { m_lastUpdateTime = value; }
    }

    static public double LastResumeTime
    {
        get { return m_lastResumeTime; }
        set { m_lastResumeTime = value; }
    }

    static public bool IsJustResumed()
    {
        double now = ECUtility.GetTime();
        // True if a resume was recorded under 4 s ago or no update has run for over 4 s. Example:
        // resume at 100 and now 102 gives true.
        bool result = (now - m_lastResumeTime < 4) || (now - m_lastUpdateTime > 4);
        return result;
    }

    static public bool IsWirelessNetwork
    {
        get { return m_IsWirelessNetwork; }
        set { m_IsWirelessNetwork = value; }
    }
}


/// <summary>
/// Init is called from InitGame after ECGame initializes, before Lua preload.
/// </summary>
public static class ECChatEntry
{
    public class ECUnityLogger : HtLogger
    {
        public ECUnityLogger() : base()
        {
        }
        /// <summary>
        /// Levels outside these four cases produce no output.
        /// </summary>
        public override void Log(HtLogLevel level, string message)
        {
            switch (level)
            {
                case HtLogLevel.Debug:
                    UnityEngine.Debug.Log("[DEBUG]" + message);
                    break;
                case HtLogLevel.Info:
                    UnityEngine.Debug.Log("[INFO]" + message);
                    break;
                case HtLogLevel.Warning:
                    UnityEngine.Debug.LogWarning("[WARN]" + message);
                    break;
                case HtLogLevel.Error:
                    UnityEngine.Debug.LogError("[ERROR]" + message);
                    break;
            }
        }
    }

    public static void Init()
    {
        HtEngine.RegisterLogger(new ECUnityLogger());
        HtEngine.RegisterDevice(new NGUIDevice());
        // Links turn this colour on hover; the pressed factor and the name of the click function
        // are handed to the HTML engine too.
        HtEngine.LinkHoverColor = HtColor.Parse("#FF4444");
        HtEngine.LinkPressedFactor = 0.5f;
        HtEngine.LinkFunctionName = "onLinkClicked";

        // The HTML engine loads resources through the same resource manager as the game.
        HtEngine.m_loadRes = AssetUtility.ResourceManager.LoadResource;
    }
}
