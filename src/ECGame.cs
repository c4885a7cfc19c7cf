/*
 * Holds the game controller, built lazily through Instance, which owns the input controller, time
 * manager and main camera. Init must run first: it sets up Input2, mounts every asset package
 * through AFileWrapper, then the input controller and the resource cache, and only a package
 * failure makes it return false. Tick advances input and then time. LateTick updates Input2 on
 * Win8 and then the camera, and Release closes all packages. An auto-connect countdown
 * (AutoConnectTTL) and a looping counter are advanced from elapsed game time.
 */
using System;
using UnityEngine;

/// <summary>
/// Main game engine flow controller
/// </summary>
public class ECGame
{
    /// <summary>
    /// Current game instance
    /// </summary>
    private static ECGame       m_instance = null;
    /// <summary>
    /// Created once in the constructor; MainCamera's static helpers reach the camera through
    /// ECGame.Instance.MainCamera.
    /// </summary>
    public  ECInputCtrl         InputCtrl;
    public  ECTimeManager       TimeMgr;
    public  MainCamera          MainCamera;

    public  UnityEngine.Object[] Shaders; //for laa shader loading

    /// <summary>
    /// Gates Input2.Update in LateTick and Input2.Release in Release, while Init passes it to
    /// Input2.Init but calls that whatever its value.
    /// </summary>
    public  bool                IsWin8 = false;
    ////////////////////////////////////////////////////////////////
    // Game Internal Variables


    public ECCounter             AutoConnectChecker;
    /// <summary>
    /// Seconds left on the auto-connect countdown; UpdateAutoConnect lowers it by the elapsed time
    /// and clamps it at 0.
    /// </summary>
    public float                 AutoConnectTTL;
    /// <summary>
    /// Time.time at the previous UpdateAutoConnect call; 0 means no call yet, so the first call
    /// counts no elapsed time.
    /// </summary>
    private float               m_fLastRealtimeSinceStartup;

	public ECGame()
	{
		// The counter is built with the value 2 here, but gets its handler and loop setting only
		// in InitAutoConnect.
		AutoConnectChecker = new ECCounter(2f);
        InputCtrl = new ECInputCtrl();
        TimeMgr = new ECTimeManager();
        MainCamera = new MainCamera();
    }

    public static ECGame Instance
    {
        get
        {
            // Created on first access, so the members set up in the constructor exist from the
            // first Instance read on.
            if (m_instance == null)
            {
                m_instance = new ECGame();        
            }
            return m_instance;
        }
    }

    public bool Init()
    {
        // Only the package step can make Init fail; Input2 and input-control failures are logged
        // and startup goes on, with packages mounted before the resource cache is initialised.
        if (!Input2.Init(IsWin8))
        {
            Debug.LogWarning("Failed to initialize Input2");
        }

        if (!InitAFilePacks())
        {
            Debug.LogError("Failed to initialize file packages");
            return false;
        }

        if (!InputCtrl.Init())
        {
            Debug.LogWarning("Failed to initialize input control");
        }

        ResCacheMan.Instance.Init();
        return true;
    }

    public bool Release()
    {
        // Packages are closed on every platform, but Input2 is released only when IsWin8 is set.
        ReleaseAFilePacks();
        if (IsWin8 && !Input2.Release())
        {
            Debug.LogWarning("Failed to release Input2");
        }
        return true;
    }

    public bool Tick(float fDeltaTime)
    {
        // Input is ticked before the time manager; a failed input tick is only logged and Tick
        // still returns true.
        if (!InputCtrl.Tick(fDeltaTime))
        {
            Debug.Log("Failed to tick input control");
        }
        TimeMgr.Tick(fDeltaTime);
        return true;
    }

    public bool LateTick(float fDeltaTime)
    {
        // Input2 is polled only on Win8, and before the camera follows the host.
        if (IsWin8 && !Input2.Update())
        {
            Debug.Log("Failed to update Input2");
        }

        MainCamera.LateTick(fDeltaTime);
        return true;
    }

    public bool Render()
    {
        return true;
    }

    ////////////////////////////////////////////////////////////////
    // Public Members
    public static string GenerateDeviceInfo()
    {
        return ECGameUtility.GenerateDeviceInfo();
    }

    ////////////////////////////////////////////////////////////////
    // Private Members

    // Init all file packages (.pck)
    private bool InitAFilePacks()
    {
        // Each row is {base directory, package file}; the loop passes column 1 as the package and
        // column 0 as its base directory.
        string[,] aPacks              = new string[,] {
                                           {
                                              "3rd",
                                              "package/3rd.png"
                                           },
                                           {
                                               "Arts",
                                               "package/Arts.png"
                                           },
										   {
											   "AutoMove",
											   "package/AutoMove.png"
										   },
                                           {
                                               "Buildings",
                                               "package/Buildings.png"
                                           },
                                           {
                                               "Configs",
                                               "package/Configs.png"
                                           },
                                           {
                                              "data",
                                              "package/data.png"
                                           },
                                        
                                           {
                                              "es",
                                              "package/es.png"
                                           },

										   {
											   "fingergestures",
											   "package/fingergestures.png"
										   },
										   
										   {
											   "Fonts",
											   "package/Fonts.png"
										   },

                                           {
                                              "Fx",
                                              "package/Fx.png"
                                           },
										   
								           {
											   "Lua",
											   "package/Lua.png"
								           },

								           {
								              "Maps",
								              "package/Maps.png"
                                           },
                                           
                                           {
                                              "Materials",
                                              "package/Materials.png"
                                           },

                                           
                                           {
                                              "Plugins",
                                              "package/Plugins.png"
                                           },

                                           {
                                              "Models",
                                              "package/Models.png"
                                           },

                                           {
                                              "Scenes",
                                              "package/Scenes.png"
                                           },
                                        
                                           {
                                              "Scripts",
                                              "package/Scripts.png"
                                           },

                                           {
                                              "Shaders",
                                              "package/Shaders.png"
                                           },

                                           {
                                              "SkyBox",
                                              "package/SkyBox.png"
                                           },

                                           {
                                              "Terrain",
                                              "package/Terrain.png"
                                           },

                                           {
                                              "Textures",
                                              "package/Textures.png"
                                           },
                                           
                                           {
                                              "Sound",
                                              "package/Sound.png"
                                           },

                                           {
                                             "Surfaces",
                                             "package/Surfaces.png"
                                           },

                                           {
                                             "WDrama",
                                             "package/WDrama.png"
                                           }
                                       };
        // These archive settings come before any package is opened below: base and backup
        // directories come from EntryPoint, and full paths are not kept.
        AFileWrapper.exp_af_SetAlgorithmID(161);
        AFileWrapper.af_SetBaseDir(EntryPoint.Instance.AssetsPath);
        AFileWrapper.exp_af_SetBackupBaseDir(EntryPoint.Instance.BackupAssetsPath);
        AFileWrapper.exp_af_SetKeepFullPath(false);

        int  iPackCount = aPacks.GetLength(0);
        for (int i = 0; i < iPackCount; ++i)
        {
            string strPackFile = aPacks[i, 1];
            string strBaseDir  = aPacks[i, 0];
            // A main package that fails to open aborts Init unless EntryPoint.Instance.SepFile is
            // set, in which case the loop goes on; the backup package result is ignored either
            // way.
            if (!AFileWrapper.af_OpenFilePackage(strPackFile, strBaseDir) && !EntryPoint.Instance.SepFile)
            {
                Debug.LogError(string.Format("Failed to open: {0}", strPackFile));
                return false;
            }
            if(!AFileWrapper.af_OpenBackupFilePackage(strPackFile, strBaseDir))
            {
            }
        }
        Debug.Log(string.Format("success to open pck"));
        return true;
    }

    // Release all file packages
    private void ReleaseAFilePacks()
    {
        AFileWrapper.exp_af_CloseAllFilePackages();
    }

    private void AutoConnect()
    {
    }

    private void InitAutoConnect()
    {
        // Hooks AutoConnect to the counter's event, then restarts it in looping mode; each call
        // adds the handler again, since += does not check for an existing one.
        AutoConnectChecker.EventTrigger += AutoConnect;
        AutoConnectChecker.Restart();
        AutoConnectChecker.SetLoop(true);
    }

	private void UpdateAutoConnect()
	{
        float fRealtimeSinceStartup = Time.time;
        // Elapsed time is the Time.time difference since the last call, or 0 on the first call;
        // e.g. calls at 10.0 and 10.5 give 0.5.
        float fRealtimePassed = m_fLastRealtimeSinceStartup != 0 ? fRealtimeSinceStartup - m_fLastRealtimeSinceStartup : 0;

        float tmp = AutoConnectTTL;
        // Clamped so the countdown stops at 0; e.g. a TTL of 0.3 minus 0.5 gives 0, not -0.2.
        AutoConnectTTL = Mathf.Max(AutoConnectTTL - fRealtimePassed, 0);

        // True only on the one call where the countdown crosses from positive to 0.
        if (AutoConnectTTL <= 0 && tmp > 0) {
			//连接正在接近超时 
		}

        // The counter gets the same elapsed time before the timestamp is stored for the next call.
        AutoConnectChecker.Tick(fRealtimePassed);
        m_fLastRealtimeSinceStartup = fRealtimeSinceStartup;
	}
}
