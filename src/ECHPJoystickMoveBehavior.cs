/*
 * Moves the host from an on-screen joystick. Each tick it maps the stick onto the main camera's
 * flattened axes, turns the character, sizes a step for walking, starting flight or freefall, and
 * tests it against reachability maps, a sphere cast on the Building layer and line checks. The
 * position is then placed through CheckSetPosHeight. SetData must run first. Every return of
 * TickInternal is false. Syncs go out when blocked, on landing, or once the shared timer exceeds
 * half a second.
 */
using UnityEngine;
using LANRAREL;
using System;
//摇杆移动
public class ECHPJoystickMoveBehavior : ECHPBehavior
{
    /// <summary>
    /// Baseline captured in SetData; each tick's reported direction is the net displacement from
    /// it.
    /// </summary>
    Vector3 m_vLastNotifyPos;
    /// <summary>
    /// Forces the next sync check to send; cleared after each sync.
    /// </summary>
    private bool m_bSync;
    private ECHPJoystickMoveBehavior()
    {
        m_Type = BehaviorType.HPJoystickMove;
    }
	
	/// <summary>
	/// Takes an instance from ECBehaviorCache for this type when one is available, otherwise
	/// constructs one. State from an earlier use is not cleared here, so SetData must follow.
	/// </summary>
	public static ECHPJoystickMoveBehavior Create()
    {
        ECHPJoystickMoveBehavior Ret = (ECHPJoystickMoveBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.HPJoystickMove);
        if (Ret == null)
        {
            Ret = new ECHPJoystickMoveBehavior();
        }
        return Ret;
    }
	
	/// <summary>
	/// Returns at once without a transform. It stores subtype, freefall duration, vertical intent,
	/// callback and speed, takes the current position and forward as the direction baseline, and
	/// lets CheckSubType settle the subtype. m_bIsSkillMove is set before the opening non-stop sync
	/// so that sync uses the right command type.
	/// </summary>
	public void SetData(BehaviorSubType eSubType, float fFreefallDur, FlyUpDown eFlyUpDown, float s, OnBehaviorFinsh onFinish, bool isSkillMove = false)
    {
        if(m_Trans == null) return;
        if (m_eSubType != eSubType)
        {
            m_eSubType = eSubType;
        }
        m_fFreefallDur = fFreefallDur;
        m_eFlyUpDown = eFlyUpDown;
        m_onFinish = onFinish;
        m_fSpeed = s;

        m_vLastNotifyPos = m_Trans.position;
        m_vDir = m_Trans.forward;
        CheckSubType();

        m_bIsSkillMove = isSkillMove;

        SyncPushMoveToServer(false);
        m_bSync = false;
    }

    private bool _bLoginCam = false;//是否是登录cam
    GameObject _joystick;
    /// <summary>
    /// The object is found by name once and cached; GetComponent runs on every get, giving null
    /// while the object is missing or destroyed.
    /// </summary>
    UIJoystick joystick
    {
        get {
            if (_joystick == null)
            {
                _joystick = GameObject.Find("panel_joystick");
            }
            return !_joystick ? null : _joystick.GetComponent<UIJoystick>();
        }
    }
    GameObject _camera;
    Camera camera
    {
        get
        {
            if (_camera == null)
            {
                _camera = GameObject.Find("Main Camera");
            }
            return !_camera ? null : _camera.GetComponent<Camera>();
        }
    }
    protected override bool TickInternal(float dt)
    {
        if (base.TickInternal(dt) == false) return false;
        if (joystick == null) return false;
        // Stick x maps to camera right and y to camera forward, both flattened, so pushing up
        // moves away from the camera whatever its pitch.
        Vector3 joyStickDirOrigin = joystick.JoyStickValue;
        Camera cam = camera;
        Vector3 camFwd = cam.transform.forward;
        camFwd.y = 0.0f;
        camFwd.Normalize();
        Vector3 camRight = cam.transform.right;
        camRight.y = 0.0f;
        camRight.Normalize();
        Vector3 moveDir = camFwd * joyStickDirOrigin.y + camRight * joyStickDirOrigin.x;
        moveDir.Normalize();

        // While flying, the up/down intent adds a unit vertical: forward (0,0,1) plus up
        // normalises to about (0,0.707,0.707). A centred stick then still moves straight up or
        // down. In other states a centred stick ends the tick without moving.
        if (m_eFlyUpDown != FlyUpDown.None)
        {
            if (m_eSubType == BehaviorSubType.StartFly || m_eSubType == BehaviorSubType.Flying)
            {
                Vector3 f = m_eFlyUpDown == FlyUpDown.Up ? Vector3.up : Vector3.down;
                moveDir += f;
                moveDir.Normalize();
            }
            else
            {
                if (joyStickDirOrigin.x == 0.0f && joyStickDirOrigin.y == 0.0f && joyStickDirOrigin.z == 0.0f) return false;
            }
        }
        else
        {
            if (joyStickDirOrigin.x == 0.0f && joyStickDirOrigin.y == 0.0f && joyStickDirOrigin.z == 0.0f) return false;
        }
        
        Vector3 moveDirNor = moveDir;
        Vector3 moveDirNorH = moveDirNor;
        if (moveDirNorH.y != 0.0f)
        {
            moveDirNorH.y = 0.0f;
            moveDirNorH.Normalize();
        }

        CheckSetTurnDir(moveDirNorH);
        if (m_eSubType == BehaviorSubType.StartFly || m_eSubType == BehaviorSubType.Flying)
        {
            SetHostDirAndUp_FlyPush(moveDirNor, dt);
        }
        else
        {
            Vector3 fwd = moveDirNorH;
            // On the ground, turns over 5 degrees rotate gradually at the turn rate, while smaller
            // ones snap to the target.
            if (m_fTotalTurnAngle > 5.0f)
            {
                float curDeltaTheta = m_fTurnVel * Math.Min(m_fTotaltimeTurn, dt);
                m_Trans.Rotate(Vector3.up, curDeltaTheta, Space.World);
            }
            else
            {
                if (fwd.y != 0.0f)
                {
                    fwd.y = 0.0f;
                    fwd.Normalize();
                }
                m_Trans.forward = fwd;
            }
        }

        // Example: speed 6 and dt 0.02 give a step of 0.12; fDist is the length actually used to
        // place the character.
        float fMove = dt * m_fSpeed;	//米
        float fDist = fMove;
        float fFreeFallDist = 0.0f;

        // StartFly blends the horizontal direction with an equal upward part unless its y already
        // exceeds 0.70710677; a zero horizontal part yields straight up.
        if (m_eSubType == BehaviorSubType.StartFly)
        {
            float fy = m_fSpeed;
            float fpalne = m_fSpeed;
            if (moveDirNor.y > 0.70710677f)
            {
            }
            else
            {
                moveDirNor = fpalne * moveDirNorH + fy * Vector3.up;
                moveDirNor.Normalize();
            }
        }
        else if (m_eSubType == BehaviorSubType.FreeFall)
        {
            // Drop between fall times T-dt and T is 0.5*g*(T^2-(T-dt)^2) = 0.5*g*dt*(2T-dt); with
            // g 10, T 1 and dt 0.1 it is 0.95.
            fFreeFallDist = 0.5f * ECUtility.s_Gravity * dt * (m_fFreefallDur + m_fFreefallDur - dt);
            float fFinalSpeed = ECUtility.s_Gravity * m_fFreefallDur;
            if (fFinalSpeed < ECUtility.s_fFreeFallMaxSpeed)
            {
                fFinalSpeed = ECUtility.s_fFreeFallMaxSpeed;
                fFreeFallDist = fFinalSpeed * dt;
            }

            float velHoriz = m_fSpeed;
            moveDirNor = velHoriz * moveDirNorH + fFinalSpeed * Vector3.up;
            moveDirNor.Normalize();

            // The step length is chosen so its vertical part equals the drop, and the horizontal
            // part is limited to speed*dt. Example: drop 3 along direction y 0.6 gives length 5
            // and horizontal 4; with speed 2 and dt 1 the horizontal becomes 2 and the length
            // becomes sqrt(13).
            fDist = moveDirNor.y == 0.0f ? fFreeFallDist : fFreeFallDist / moveDirNor.y;
            float fMoveDistH = Mathf.Sqrt(fDist * fDist - fFreeFallDist * fFreeFallDist);
            if (dt > 0.0f)
            {
                float fHorizSpeed = fMoveDistH / dt;
                if (fHorizSpeed > velHoriz)
                {
                    fMoveDistH = velHoriz * dt;
                    fDist = Mathf.Sqrt(fMoveDistH * fMoveDistH + fFreeFallDist * fFreeFallDist);
                }
            }
            fMove = fDist;
        }
        
        // Fixed probe reach except in freefall, where it matches the step length.
        float fTraceForwardDist = ECUtility.s_fTraceForwardDist;
        if (m_eSubType == BehaviorSubType.FreeFall) fTraceForwardDist = fDist;
		
        Vector3 posNext1 = m_Trans.position;
        posNext1.y = posNext1.y + 0.6f ;

        bool bMovable = false;
        // On the ground, both maps at the current xz are read; in the air, only reachability
        // counts.
        bool bInReachable = AutoMove.exp_GetPixel_Reachable(posNext1.x, posNext1.z);
        if (m_eSubType == BehaviorSubType.None)
        {
            bMovable = bInReachable;
            if (bInReachable)
            {
                bMovable = AutoMove.exp_GetPixel_Movable(posNext1.x, posNext1.z);
            }
        }
        else
        {
            bMovable = bInReachable;
        }

        int iMask = LayerMask.GetMask(new string[] { "Building" });
        RaycastHit hit;
        // Sweeps a sphere of radius s_fPlayerMoveExt along the direction. On a hit, any due sync
        // is sent and the direction is clipped to slide along the surface; a second hit cancels
        // the step.
        bool bBlock = Physics.SphereCast(posNext1, ECUtility.s_fPlayerMoveExt, moveDirNor, out hit, fTraceForwardDist, iMask);
        if (bBlock)
        {
            if (ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync)
            {
                m_bSync = false;
                SyncPushMoveToServer(false);
            }
            ClipMoveDir(out moveDirNor, moveDirNor, hit.normal);
            bBlock = Physics.SphereCast(posNext1, ECUtility.s_fPlayerMoveExt, moveDirNor, out hit, fTraceForwardDist, iMask);
            if (bBlock)
            {
                return false;
            }
        }

        posNext1 = m_Trans.position + fDist * moveDirNor;
        bool bNoNodeLine = false;
        Vector3 outpos1 = posNext1;
        bool bLineClear = ECUtility.CheckLinePointAvailable(true, m_Trans.position, posNext1, ref outpos1);
        if (m_eSubType == BehaviorSubType.None)
        {
            bNoNodeLine = bLineClear;
            if (bLineClear)
            {
                // On the ground, this second check must also pass, except that its failure is
                // ignored when the current cell is not movable.
                bNoNodeLine = ECUtility.CheckLinePointAvailable(false, m_Trans.position, posNext1, ref outpos1);
                if (!bNoNodeLine && !bMovable)
                {
                    bNoNodeLine = true;
                }
            }
        }
        else
        {
            bNoNodeLine = bLineClear;
        }
        if (!bNoNodeLine)
        {
            if (ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync)
            {
                m_bSync = false;
                SyncPushMoveToServer(false);
            }

            // A blocked freefall continues with a purely vertical step sized by the drop; any
            // other blocked step ends the tick unmoved.
            if (m_eSubType == BehaviorSubType.FreeFall)
            {
                moveDir = Vector3.down;
                fTraceForwardDist = fDist =  -fFreeFallDist;
                posNext1 = m_Trans.position + fDist * moveDir;
            }
            else
            return false;
        }

        float fGroundHei;
        bool bChangeToFreeFall = false;
        bool bNeedSyncServer = false;
        bool bMoveEnd = false;
        Vector3 pos = posNext1; 
        // Passing fMove 0 and fDist 1 means a landing never reports bMoveEnd. Auto freefall is
        // allowed, so walking off a drop larger than s_MoveFreefallHei starts FreeFall.
        pos.y = CheckSetPosHeight(true, posNext1, out bChangeToFreeFall, out fGroundHei, out bNeedSyncServer, out bMoveEnd,
            m_Trans.position.y, 0.0f, 1.0f);
        SetPos(pos);

        // Forward is used when there has been no net displacement, so the compressed direction is
        // never built from a zero vector.
        m_vDir = m_Trans.position - m_vLastNotifyPos;
        if(m_vDir == Vector3.zero)
        {
            m_vDir = m_Trans.forward;
        }

        // Starting a fall hands the ground height to the owner and skips this tick's periodic
        // sync.
        if (bChangeToFreeFall)
        {
            m_ECObj.SetObjStartFreefall(fGroundHei);
            return false;
        }    
        
        // Syncs after a landing, once more than 0.5 s of movement is unreported, or on request.
        if (bNeedSyncServer || ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync)
        {
            m_bSync = false;
            SyncPushMoveToServer(false);
        }

        return false;
    }
}
