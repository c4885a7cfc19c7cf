/*
 * Runs a third-person follow camera by moving the parent of the controlled Camera around a point
 * 1.05 to 1.45 above the host. _targetOffset holds the rig's position relative to that point, and
 * _distance holds the wanted distance. LateTick, called from ECGame.LateTick, eases the rig
 * through reset, height reset, auto-follow-behind or plain follow with terrain collision.
 * ManualAdjustCamera applies zoom, yaw and pitch input. Static wrappers reach the one instance
 * owned by ECGame.
 */
using System;
using UnityEngine;

public class MainCamera
{
    //主角跟踪相机参数
    private Vector3 _targetOffset = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Wanted distance from rig to target point, kept at 1 or more; terrain can shorten
    /// _targetOffset for a frame, and LateTick then pulls the rig back out to this length.
    /// </summary>
    private float _distance = 8f;
    private GameObject _hostPlayer;
    public static Camera   s_controledCamera;
    public bool   _automovemode = false;
    public float  _automoveheightoffset = 0f;
    public float  _automovexzdistoffset = 0f;
    /// <summary>
    /// High and Low bound the target point's height above the host. High is used from distance 3.5
    /// up; below that LateTick lerps toward Low, which it reaches at distance 1.5; e.g. distance
    /// 2.5 gives 1.25.
    /// </summary>
    private float _CameraTargetHeightOffsetHigh = 1.45f;
    private float _CameraTargetHeightOffsetLow = 1.05f;
    private float _CameraTargetHeightOffset = 1.45f;
    public bool _cgfollowmode = false;
    private bool _hasmanuallymove = false;
    private bool _hasmanuallyyaw = false;
    private bool _hasmanuallypitch = false;
    private bool _inManualCameraControl = false;
    /// <summary>
    /// Horizontal and vertical parts of the offset that reset mode eases toward; manual zooming
    /// rescales both by the same ratio.
    /// </summary>
    public float _defaultXZdistance = 8f;
    public float _defaultYdistance = 8f;
    private bool _delayfollow = false;
    private bool _resetmode = false;
    private bool _resetYmode = false;
    private Vector3 _hostlastdir;

    /// <summary>
    /// Base values stored by SetCameraParam, which GetAdjustParam adds the offsets to; all are 0
    /// until SetCameraParam runs.
    /// </summary>
    private static float defaultDistance;
    private static float defaultYaw;
    private static float defaultPitch;
    private static float defaultTargetHeight;

    public Camera CurCam
    {
        get { return s_controledCamera; }
    }

    public static bool automovemode
    {
        set { ECGame.Instance.MainCamera.Automovemode = value; }
        get { return ECGame.Instance.MainCamera.Automovemode; }
    }

    public static bool cgfollowmode
    {
        set { ECGame.Instance.MainCamera._cgfollowmode = value; }
        get { return ECGame.Instance.MainCamera._cgfollowmode; }
    }

    public bool inManualCameraControl
    {
        get { return _inManualCameraControl; }
        set
        {
            // Any change of value, on or off, reports the manual operations done to Lua and clears
            // the flags; setting the same value again does neither.
            if(_inManualCameraControl != value)
            {
                OnEndManualOp(_hasmanuallymove, _hasmanuallyyaw, _hasmanuallypitch); 
                _hasmanuallymove = false;
                _hasmanuallyyaw = false;
                _hasmanuallypitch = false;
            }
            _inManualCameraControl = value;
        }
    }

    public bool Automovemode
    {
        set
        {
            _automovemode = value;
            Transform transform = CurCam.gameObject.transform.parent;
            if(value)
            {
                if (Host && transform)
                {
                }
            }
            else
            {
                // Turning auto-move off recomputes _targetOffset from where the rig is now, so the
                // plain follow keeps the current framing.
                Vector3 currentpoint = Host.transform.position;
                currentpoint.y += _CameraTargetHeightOffset;
                _targetOffset = transform.position - currentpoint;
            }
        }
        get { return _automovemode; }
    }

    public static float defaultXZdistance
    {
        set { ECGame.Instance.MainCamera._defaultXZdistance = value; }
        get { return ECGame.Instance.MainCamera._defaultXZdistance; }
    }

    public static float defaultYdistance
    {
        set { ECGame.Instance.MainCamera._defaultYdistance = value; }
        get { return ECGame.Instance.MainCamera._defaultYdistance; }
    }

    public GameObject Host
    {
        get
        {
            // Unity's null check is also true for a destroyed object, so after the host is
            // destroyed the next read looks up an object named HostPlayer again.
            if (_hostPlayer == null)
            {
                _hostPlayer = GameObject.Find("HostPlayer");
            }
            return _hostPlayer;
        }
        set { _hostPlayer = value; }
    }

    public static GameObject host
    {
        set { ECGame.Instance.MainCamera.Host    = value; }
        get { return ECGame.Instance.MainCamera.Host; }
    }

    public bool LateTick(float dt)
    {
        if (CurCam == null)
            return true;

        // The camera's parent is what gets moved and rotated; the Camera keeps its local pose
        // under it.
        Transform transform = CurCam.gameObject.transform.parent;
        if (Host == null || transform == null)
            return true;

        if(_distance < 3.5f)
        {
            // Lerp clamps its factor to 0..1, so any distance of 1.5 or less uses the Low height.
            _CameraTargetHeightOffset = Mathf.Lerp(_CameraTargetHeightOffsetHigh,_CameraTargetHeightOffsetLow,(3.5f - _distance)/2);
        }
        else
        {
            _CameraTargetHeightOffset = _CameraTargetHeightOffsetHigh;
        }
        Vector3 point = Host.transform.position;
        point.y += _CameraTargetHeightOffset;
        if (_resetmode)
        {
            // Reset goal: the current horizontal direction from the target, scaled to
            // _defaultXZdistance, plus _defaultYdistance up; within 0.1 of it the rig snaps there
            // and reset mode ends.
            Vector3 towardsDir1 = transform.position - point;
            towardsDir1.y = 0;
            towardsDir1 = towardsDir1.normalized;
            towardsDir1 *= _defaultXZdistance;
            towardsDir1.y += _defaultYdistance;

            Vector3 deltaVec = towardsDir1 - _targetOffset;
            if (deltaVec.magnitude < 0.1) {
                transform.position = point + towardsDir1;
                _resetmode = false;
            }
            else {
                // 重置视角的转向
                Vector3 xzVec = towardsDir1;
                xzVec.y = 0;
                Vector3 xzTargetOffset = _targetOffset;
                xzTargetOffset.y = 0;
                // The horizontal turn and the height are eased separately, each with a factor of
                // dt*5.
                Vector3 outXZVec = Vector3.Slerp(xzTargetOffset, xzVec, dt * 5.0f);
                transform.LookAt(point);
                outXZVec.y = _targetOffset.y;
                transform.position = outXZVec + point;

                // 重置视角的上下调整
                Vector3 yVec = new Vector3(0, _targetOffset.y, 0);
                Vector3 targetYVec = new Vector3(0, towardsDir1.y, 0);
                Vector3 outYVec = Vector3.Lerp(yVec, targetYVec, dt * 5.0f);
                Vector3 outYTemp = transform.position;
                outYTemp.y = point.y + outYVec.y;
                transform.position = outYTemp;
            }
            transform.LookAt(point);
            // Each mode rebuilds _targetOffset and _distance from the rig's final position, so the
            // next mode and the next call start from it.
            _targetOffset = transform.position - point;
            _distance = _targetOffset.magnitude;
            if (_distance < 1.0f)
            {
                _distance = 1.0f;
            }
        }
        if(_resetYmode)
        {
            // Keeps the offset length and changes only its split; e.g. length 10 with
            // _defaultYdistance 6 gives a horizontal part of 8, and Abs avoids a negative root
            // when the length is below that height.
            float xzdis = (float)Math.Sqrt(Math.Abs(_targetOffset.sqrMagnitude - _defaultYdistance * _defaultYdistance));

            Vector3 towardsDir1 = _targetOffset;
            towardsDir1.y = 0;
            towardsDir1 = towardsDir1.normalized;
            towardsDir1 *= xzdis;
            towardsDir1.y += _defaultYdistance;

            Vector3 deltaVec = towardsDir1 - _targetOffset;
            if (deltaVec.magnitude < 0.1)
            {
                transform.position = point + towardsDir1;
                _resetYmode = false;
            }
            else
            {
                Vector3 lerpDir = Vector3.Slerp(_targetOffset, towardsDir1, dt * 1.0f);
                transform.position = point + lerpDir;
            }
            transform.LookAt(point);
            _targetOffset = transform.position - point;
            _distance = _targetOffset.magnitude;
            if (_distance < 1.0f)
            {
                _distance = 1.0f;
            }
        }
        if(_automovemode && !_inManualCameraControl)
        {
            Vector3 initdir = _targetOffset;
            initdir.y = 0;
            _automovexzdistoffset = initdir.magnitude;
            Vector3 towardsDir1 = -Host.transform.forward;
            towardsDir1.y = 0;
            towardsDir1 = towardsDir1.normalized;
            towardsDir1 *= _automovexzdistoffset;
            towardsDir1.y += _targetOffset.y;
            Vector3 deltaVec = towardsDir1 - _targetOffset;
            if (deltaVec.magnitude < 0.1)
            {
                transform.position = point + towardsDir1;
            }
            else
            {
                Vector3 newxzoffsetdir = towardsDir1;
                newxzoffsetdir.y = 0;
                float angular = Vector3.Angle(initdir, newxzoffsetdir);
                // The turn rate scales with the sine of the remaining angle, so it is largest at
                // 90 degrees and slows as the rig nears the spot behind the host.
                float sinva = (float)Math.Sin(angular * Mathf.Deg2Rad);
                newxzoffsetdir = Vector3.Slerp(initdir, newxzoffsetdir, sinva * dt * 0.4f);
                newxzoffsetdir.y = towardsDir1.y;
                transform.position = point + newxzoffsetdir;
            }
            transform.LookAt(point);
            _targetOffset = transform.position - point;
        }
        else
        {
            bool hasChanged = false;
            Vector3 expectedPos = point + _targetOffset;

            float dis = (expectedPos - transform.position).magnitude;
            // A gap over 4 units snaps the rig straight to the expected spot.
            if (dis > 4.0f)
            {
                transform.position = expectedPos;
                transform.LookAt(point);
                hasChanged = true;
            }

            Vector3 pos = point;
            pos.y -= 0.2f;
            RaycastHit hit = new RaycastHit();
            bool bHit = false;
            if(_distance > 0.01f)//conflict with camera inside near plane
            {
                // Ray from 0.2 below the target point back toward the camera, as long as the
                // wanted distance, hitting only the Terrain layer.
                bHit = Physics.Raycast(pos, -transform.forward, out hit, _distance,LayerMask.GetMask("Terrain"));
            }

            if (bHit)
            {
                expectedPos = hit.point;
                expectedPos.y += 0.2f;
                hasChanged = true;
            }
            else if(Math.Abs(_distance - _targetOffset.magnitude) > 0.5f)
            {
                // No hit, but the stored offset differs from _distance by more than 0.5, as after
                // a terrain pull-in, so the rig moves back out along the view line to the full
                // distance.
                expectedPos = point - transform.forward*_distance;
                hasChanged = true;
            }

            dis = (expectedPos - transform.position).magnitude;
            float detahy = Math.Abs(expectedPos.y - transform.position.y);
            // Only a changed position, CG follow mode or a settled delayed follow stores the new
            // offset; otherwise the rig goes to point + _targetOffset and the offset is kept.
            if ((dis < 0.02 && _delayfollow && detahy < 0.2) || hasChanged || _cgfollowmode)
            {
                transform.position = expectedPos;
                transform.LookAt(point);
                _targetOffset = expectedPos - point;
                _delayfollow = false;
                _hostlastdir = Host.transform.forward;
                return true;
            }
            else
            {
                transform.position = expectedPos;
                transform.LookAt(point);
            }
        }
        _hostlastdir = Host.transform.forward;
        return true;
    }

    public void ManualAdjustCamera(string type, float delta)
    {
        // Stop auto distriution auto adjustment
        _resetYmode = false;
        if (CurCam == null)
            return;

        Transform transform = CurCam.gameObject.transform.parent;
        if (Host == null || transform == null)
            return;

        Vector3 prim = transform.position - _targetOffset;
        if(type == "move")
        {
            _hasmanuallymove = true;
            transform.LookAt(prim);
            Vector3 newToff = _targetOffset + _targetOffset.normalized * delta;
            float dis = newToff.magnitude;
            // Zoom is refused when it would reach 12 or more going out or drop below 1.5 going in;
            // e.g. length 11.5 with delta 1 gives 12.5 and is ignored.
            if((delta>0f && dis >=12f)||(delta<0f && dis < 1.5f))
                return;
            _targetOffset = newToff;
            
            transform.position = prim + _targetOffset;
        }
        else if(type == "yaw")
        {
            _hasmanuallyyaw = true;
            transform.LookAt(prim);
            transform.RotateAround(prim, Vector3.up,-delta);
            _targetOffset = (transform.position - prim);
            transform.LookAt(prim);
            
        }
        else if(type == "pitch")
        {
            _hasmanuallypitch = true;
            transform.LookAt(prim);
            transform.RotateAround(prim, transform.right, -delta);
            Vector3 camdir = transform.forward;
            // The angle between the view and straight down is kept within 30 to 120 degrees by
            // rotating back by the excess.
            float pangular = Vector3.Angle(camdir,-Vector3.up);
            if(pangular<30f)//pitch limit
            {
                transform.RotateAround(prim,transform.right,pangular-30f);
            }
            else if(pangular>120f)
            {
                transform.RotateAround(prim,transform.right,pangular-120f);
            }
            _targetOffset = (transform.position - prim);
            transform.LookAt(prim);
        }

        // Defaults are scaled by the new length over the old _distance, keeping their proportion;
        // e.g. _distance 8 with defaults 6.4 and 4.8, zoomed to 10, gives 8 and 6.
        float ydis = _targetOffset.magnitude*(_defaultYdistance/_distance);
        _defaultXZdistance = _targetOffset.magnitude*(_defaultXZdistance/_distance);
        _defaultYdistance = ydis;
        _distance = _targetOffset.magnitude;
        if (_distance < 1.0f)
        {
            _distance = 1.0f;
        }
        if (Automovemode)
            Automovemode = true;
        // Set through the field, not the property, so OnEndManualOp does not fire here; it fires
        // when the property later changes the value.
        _inManualCameraControl = true;
    }

    public static void SetCameraParam(float distance, float yaw, float pitch)
    {
        MainCamera mainCamera = ECGame.Instance.MainCamera;
        if (mainCamera.CurCam == null)
            return;

        Transform transform = mainCamera.CurCam.gameObject.transform.parent;
        if (mainCamera.Host == null || transform == null)
            return;

        Vector3 prim = transform.position - mainCamera._targetOffset;

        // Yaw and pitch are radians, and the offset is the negated spherical vector; e.g. distance
        // 10 and pitch -pi/6 put the rig 5 above and about 8.66 across from the target.
        float x = (float)(distance   * Math.Cos(yaw) * Math.Cos(pitch));
        float z = (float)(distance   * Math.Sin(yaw) * Math.Cos(pitch));
        float y = (float)(distance   * Math.Sin(pitch));
        Vector3 trans = new Vector3(x, y, z);
        mainCamera._distance = distance;
        mainCamera._targetOffset = -trans;
        transform.position = prim + mainCamera._targetOffset;
        defaultYdistance = mainCamera._targetOffset.y;
        defaultXZdistance =(float) Math.Sqrt(mainCamera._targetOffset.x*mainCamera._targetOffset.x+mainCamera._targetOffset.z*mainCamera._targetOffset.z);
        transform.LookAt(prim);

        defaultDistance = distance;
        defaultYaw = yaw;
        defaultPitch = pitch;
        defaultTargetHeight = 1.45f;
    }

    public static void GetCameraParam(out float distance, out float yaw, out float pitch)
    {
        MainCamera mainCamera = ECGame.Instance.MainCamera;
        Vector3 neg = -mainCamera._targetOffset;
        distance = neg.magnitude;
        yaw = (float)Math.Atan2(neg.z, neg.x);
        // Inverse of SetCameraParam's formula in radians; a zero offset gives distance 0 and a NaN
        // pitch.
        pitch = (float)Math.Asin(neg.y / distance);
    }

    public void ResetCamera(bool reset)
    {
        _resetmode = reset;
    }

    public static void resetcamera(bool reset)
    {
        ECGame.Instance.MainCamera.ResetCamera(reset);
    }

    public void ResetCameraHeight(bool reset)
    {
        _resetYmode = reset;
    }

    public static void reset_camera_height(bool reset)
    {
        ECGame.Instance.MainCamera.ResetCameraHeight(reset);
    }

    // 手动微调摄像机位置
    private static float distanceOffset = 0.0f;
    private static float yawOffset = 0.0f;
    private static float pitchOffset = 0.0f;
    private static float targetHeightOffset = 0.0f;

    public static void SetCameraDefaultParamOffset(float distance, float yaw, float pitch, float targetHeight)
    {
        MainCamera mainCamera = ECGame.Instance.MainCamera;
        if (mainCamera.CurCam == null)
            return;

        distanceOffset = distance;
        yawOffset = yaw;
        pitchOffset = pitch;
        targetHeightOffset = targetHeight;

        GetAdjustParam();
    }

    public static void GetAdjustParam()
    {
        // Defaults from the last SetCameraParam plus the offsets from SetCameraDefaultParamOffset.
        float distance = defaultDistance + distanceOffset;
        float yaw = defaultYaw + yawOffset;
        float pitch = defaultPitch + pitchOffset;
        
        MainCamera mainCamera = ECGame.Instance.MainCamera;
        if (mainCamera.CurCam == null)
            return;
        mainCamera._CameraTargetHeightOffsetHigh = defaultTargetHeight + targetHeightOffset;
        
        // 内部计算参数
        float x = (float)(distance * Math.Cos(yaw) * Math.Cos(pitch));
        float z = (float)(distance * Math.Sin(yaw) * Math.Cos(pitch));
        float y = (float)(distance * Math.Sin(pitch));
        Vector3 trans = new Vector3(x, y, z);
        // Same split as SetCameraParam, but only the default distances change. Reset mode then
        // moves the rig there over later LateTick calls, and _distance is left as it is.
        defaultYdistance = -trans.y;
        defaultXZdistance = (float)Math.Sqrt(-trans.x * -trans.x + -trans.z * -trans.z);

        // 应用位置
        resetcamera(true);
    }

    private void OnEndManualOp(bool bMove,bool bYaw,bool bPitch)
    {
        if(wLua.L != null)
        {
            // Calls the global Lua function OnMainCameraEndOp with three booleans and expects no
            // results.
            LuaInterface.LuaDLL.lua_getglobal(wLua.L.L, "OnMainCameraEndOp");
            LuaInterface.LuaDLL.lua_pushboolean(wLua.L.L, bMove);
            LuaInterface.LuaDLL.lua_pushboolean(wLua.L.L, bYaw);
            LuaInterface.LuaDLL.lua_pushboolean(wLua.L.L, bPitch);
            wLua.L.PCall(3, 0);
        }
    }
}
