using UnityEngine;

/// <summary>
/// Input for the game: keys, mouse and touches from Unity's Input. Windows 8 touch screens would
/// need their own source (bWin8); elsewhere Unity's input is all there is.
/// </summary>
public static class Input2
{
    public static bool Init(bool bWin8)
    {
        return true;
    }

    public static bool Release()
    {
        return true;
    }

    public static bool Update()
    {
        return true;
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return Input.GetKeyDown(key);
    }

    public static bool GetMouseButton(int button)
    {
        return Input.GetMouseButton(button);
    }

    public static int touchCount
    {
        get { return Input.touchCount; }
    }
}

/// <summary>
/// Per-frame input control: when the player lets go of the screen, a manual camera adjustment
/// ends (MainCamera then tells Lua through OnMainCameraEndOp).
/// </summary>
public class ECInputCtrl
{
    public bool Init()
    {
        return true;
    }

    public bool Tick(float fDeltaTime)
    {
        bool touching = Input2.GetMouseButton(0) || Input2.touchCount > 0;
        MainCamera cam = ECGame.Instance.MainCamera;
        if (!touching && cam.inManualCameraControl)
        {
            cam.inManualCameraControl = false;
        }
        return true;
    }
}
