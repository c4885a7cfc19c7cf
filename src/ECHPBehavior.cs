/*
 * Base movement behavior for the host player. It keeps the owner's transform and advances a play
 * timer, a freefall timer and a static sync timer shared by all instances on every tick. It
 * settles vertical state among None, StartFly, Flying and FreeFall against the support-plane
 * height. Subclasses call CheckSetPosHeight to resolve each proposed height, CheckSetTurnDir
 * before SetHostDirAndUp_FlyPush to turn toward a direction, and SyncPushMoveToServer to send
 * position, flags, direction, elapsed time and speed as a player_move or player_skill_move.
 * OnMoveEnd snaps the final height, sends a stop and marks the move finished.
 */
using System;
using LANRAREL;

public class ECHPBehavior : ECBehavior
{
	/// <summary>
	/// Set only by the ECObj setter; while it is null, TickInternal returns false and SetPos does
	/// nothing.
	/// </summary>
	protected UnityEngine.Transform m_Trans;
    /// <summary>
    /// Distance per second for subclasses, and the reported speed unless SyncPushMoveToServer
    /// substitutes a measured one.
    /// </summary>
    protected float m_fSpeed;
    protected float m_fTimePlayed;
    protected float m_fFreefallDur;
    /// <summary>
    /// Signed turn rate set by CheckSetTurnDir; its sign picks the rotation side about the world up
    /// axis.
    /// </summary>
    protected float m_fTurnVel;
    protected float m_fTotalTurnAngle;
    protected float m_fTotaltimeTurn;
    /// <summary>
    /// Selects player_skill_move instead of player_move in SyncPushMoveToServer.
    /// </summary>
    protected bool m_bIsSkillMove;

    /// <summary>
    /// Only its x and z reach the server, compressed into move_dir.
    /// </summary>
    protected UnityEngine.Vector3 m_vDir = UnityEngine.Vector3 .forward;
    /// <summary>
    /// Zero means no earlier sync sample, which disables the measured-speed check.
    /// </summary>
    protected UnityEngine.Vector3 m_vLastSyncPos = UnityEngine.Vector3.zero;
    /// <summary>
    /// Set by OnMoveEnd; OnRemoved sends a stop only while this is false.
    /// </summary>
    protected bool m_bFinished = false;

    public ECHPBehavior()
    {
        m_fSpeed = 0;
        m_fTimePlayed = 0;
    }

    public override ECObjectComponent ECObj  
    {
        set 
        {
            // The transform is looked up again only when the owner changes; the conditional uses
            // the object's implicit bool conversion, so a missing owner gives a null transform.
            if (m_ECObj != value)
            {
                m_ECObj = value;
                m_Trans = m_ECObj ? m_ECObj.gameObject.transform : null;
            }
        }
    }
    public override bool Tick(float dt)
    {
        return TickInternal(dt);
    }
    /// <summary>
    /// With no transform it returns false and no timer moves; otherwise dt is added to play time,
    /// freefall duration and the shared sync timer that SyncPushMoveToServer reports and drains.
    /// </summary>
    protected virtual bool TickInternal(float dt)
    {
        if(m_Trans == null)
        {
            return false;
        }
        m_fTimePlayed += dt;
        m_fFreefallDur += dt;
        ECHostComponentInfo.m_fSyncPushMoveTimer += dt;
        return true;
    }
    protected void SetPos(UnityEngine.Vector3 pos)
    {
        if(m_Trans != null)
        {
            m_Trans.position = pos;
        }
    }
    /// <summary>
    /// On a final removal (not a replacement), a stop is sent if OnMoveEnd never sent one, and any
    /// tilt left from flying is removed. Play time is cleared in both cases, so the next use starts
    /// from zero.
    /// </summary>
    public override void OnRemoved(bool replace)
    {
        if (!replace)
        {
            if (!m_bFinished)
            {
                SyncPushMoveToServer(true);
            }
            // Correction runs only when up is measurably off vertical; forward is flattened onto
            // the horizontal plane first so the heading survives the reset.
            if (m_Trans.up.y < 0.999999f)
            {
                UnityEngine.Vector3 hfwd = m_Trans.forward;
                hfwd.y = 0.0f;
                hfwd.Normalize();
                m_Trans.up = UnityEngine.Vector3.up;
                m_Trans.forward = hfwd;
            }
        }
        m_fTimePlayed = 0.0f;
    }

    /// <summary>
    /// Settles a transitional state from the current position, using the ground sampled from a
    /// point raised by s_MoveRaiseHei. StartFly becomes Flying once at or above that height.
    /// FreeFall becomes None once at or below it, and the owner is told the fall stopped with
    /// false.
    /// </summary>
    protected void CheckSubType()
    {
        if (m_Trans != null)
        {
            if (m_eSubType == BehaviorSubType.StartFly || m_eSubType == BehaviorSubType.FreeFall)
            {
                UnityEngine.Vector3 pos = m_Trans.position;
                UnityEngine.Vector3 npos = pos;
                npos.y += ECUtility.s_MoveRaiseHei;
                float fGroundHei = ECUtility.GetSupportPlaneHeight(npos);
                if (m_eSubType == BehaviorSubType.StartFly)
                {
                    if (pos.y >= fGroundHei)
                    {
                        m_eSubType = BehaviorSubType.Flying;
                    }
                }
                else if (m_eSubType == BehaviorSubType.FreeFall)
                {
                    if (pos.y <= fGroundHei)
                    {
                        m_eSubType = BehaviorSubType.None;
                        m_ECObj.SetObjStopFreefall(false);

                    }
                }
            }
        }
    }
    /// <summary>
    /// On the ground or in freefall, y is dropped onto the support height and freefall ends with
    /// true. While flying, y is only lifted to the ground or lowered to MaxFlyHei. A stop is then
    /// sent and m_bFinished set; true is returned in every case.
    /// </summary>
    protected virtual bool OnMoveEnd()
    {
        if(m_Trans == null)
        {
            return true;
        }
        UnityEngine.Vector3 pos = m_Trans.position;
        float fGroundHei;
        if (m_eSubType != BehaviorSubType.StartFly && m_eSubType != BehaviorSubType.Flying)
        {
            pos.y += ECUtility.s_MoveRaiseHei;
            fGroundHei = ECUtility.GetSupportPlaneHeight(pos);
            pos.y = fGroundHei;
            if (m_eSubType == BehaviorSubType.FreeFall)
            {
                m_eSubType = BehaviorSubType.None;
                m_ECObj.SetObjStopFreefall(true);
            }
        }
        else
        {
            UnityEngine.Vector3 npos2 = pos;
            npos2.y += ECUtility.s_MoveRaiseHei;
            fGroundHei = ECUtility.GetSupportPlaneHeight(npos2);
            // Ground above the ceiling wins: with ground 120 and MaxFlyHei 100, y becomes 120.
            if (pos.y < fGroundHei || fGroundHei > ECGameInst.MaxFlyHei)
            {
                pos.y = fGroundHei;
            }
            else if (pos.y > ECGameInst.MaxFlyHei)
            {
                pos.y = ECGameInst.MaxFlyHei;
            }
        }
        SetPos(pos);

        SyncPushMoveToServer(true);

        m_bFinished = true;
        return true;
    }
    /// <summary>
    /// Returns the y to use for a proposed position and may change m_eSubType; fGndHei is assigned
    /// on every path. The ground is sampled from the higher of the current and proposed y, plus
    /// fForceRaiseHigh when it is non-negative or s_MoveRaiseHei otherwise. This keeps a downward
    /// step sampling from above the current height.
    /// </summary>
    protected float CheckSetPosHeight(bool bAllowAutoFreefall, UnityEngine.Vector3 pos, out bool bChangeToFreeFall, out float fGndHei, out bool bNeedSyncServer, out bool bMoveEnd, float fCurY, float fMove, float fDist,
        float fForceRaiseHigh = -1.0f)
    {
        float fRetY = pos.y;
        bChangeToFreeFall = false;
        bNeedSyncServer = false;
        bMoveEnd = false;

        UnityEngine.Vector3 pos2 = pos;
        float finalRaist = fForceRaiseHigh >= 0.0f ? fForceRaiseHigh : ECUtility.s_MoveRaiseHei;
        if (m_eSubType == BehaviorSubType.None)
        {
            pos2.y = Math.Max(fCurY + finalRaist, pos.y + finalRaist);
            fGndHei = ECUtility.GetSupportPlaneHeight(pos2);
            // Example: y 10, ground 2 and s_MoveFreefallHei 3 leave a gap of 8, which starts
            // freefall with y kept; with ground 8 the gap is 2 and y snaps to 8.
            if (bAllowAutoFreefall && (pos.y - fGndHei) > ECUtility.s_MoveFreefallHei)
            {
                m_eSubType = BehaviorSubType.FreeFall;
                bChangeToFreeFall = true;
                fRetY = pos.y;
            }
            else
            {
                fRetY = fGndHei;
            }
        }
        else
        {
            pos2.y = Math.Max(fCurY + finalRaist, pos.y + finalRaist);
            fGndHei = ECUtility.GetSupportPlaneHeight(pos2);
            // StartFly is pushed up to the ground and becomes Flying once at or above it. Flying
            // is kept between the ground and MaxFlyHei, with the ground winning when it is higher.
            if (m_eSubType == BehaviorSubType.StartFly)
            {
                if (pos.y < fGndHei)
                {
                    fRetY = fGndHei;
                }
                else if (pos.y >= fGndHei)
                {
                    m_eSubType = BehaviorSubType.Flying;
                }
            }
            else if (m_eSubType == BehaviorSubType.Flying)
            {
                if (pos.y < fGndHei || fGndHei > ECGameInst.MaxFlyHei)
                {
                    fRetY = fGndHei;
                }
                else if (pos.y > ECGameInst.MaxFlyHei)
                {
                    fRetY = ECGameInst.MaxFlyHei;
                }
            }
            else if (m_eSubType == BehaviorSubType.FreeFall)
            {
                // Landing ends the fall and requests a sync; bMoveEnd is true only when fMove has
                // reached fDist, and SetObjStopFreefall receives that value.
                if (pos.y <= fGndHei)
                {
                    fRetY = fGndHei;
                    bMoveEnd = fMove >= fDist;
                    bNeedSyncServer = true;    
                    m_eSubType = BehaviorSubType.None;
                    m_ECObj.SetObjStopFreefall(bMoveEnd);
                }
                else if (pos.y > ECGameInst.MaxFlyHei)
                {
                    fRetY = ECGameInst.MaxFlyHei;
                }
            }
        }

        return fRetY;
    }

    /// <summary>
    /// Keeps indir when it points away from the surface (positive dot). Otherwise the part along
    /// the normal is subtracted so motion slides along it, without restoring length. Example with a
    /// unit normal: indir (1,0,-1) and normal (0,0,1) give a dot of -1 and outdir (1,0,0).
    /// </summary>
    public static void ClipMoveDir(out UnityEngine.Vector3 outdir, UnityEngine.Vector3 indir, UnityEngine.Vector3 normal)
    {
        float fDotInternal = UnityEngine.Vector3.Dot(indir, normal);
        if (fDotInternal > 0.0f)  outdir = indir;
        else  outdir = indir - normal * fDotInternal;
    }
    /// <summary>
    /// Flags come from bStop and the subtype, and direction comes from m_vDir's horizontal part.
    /// The elapsed time reported is what the shared sync timer has accumulated.
    /// </summary>
    protected virtual void SyncPushMoveToServer(bool bStop)
    {
        UnityEngine.Vector3 curpos = m_Trans.position;
        ECGameSession gameSession = ECGameSession.Instance();
        GP_MOVE_FLAG eMoveFlags = GP_MOVE_FLAG.GP_MOVE_NONE;
        if (bStop)
        {
            eMoveFlags |= GP_MOVE_FLAG.GP_MOVE_STOP;
        }
        else
        {
            eMoveFlags |= GP_MOVE_FLAG.GP_MOVE_WALK;
        }
        if (m_eSubType == BehaviorSubType.StartFly || m_eSubType == BehaviorSubType.Flying)
        {
            eMoveFlags |= GP_MOVE_FLAG.GP_MOVE_FLY;
        }
        else if (m_eSubType == BehaviorSubType.FreeFall)
        {
            eMoveFlags |= GP_MOVE_FLAG.GP_MOVE_FREEFALL;
        }
        ushort nMoveDir = ECUtility.CompressDirH2(m_vDir.x, m_vDir.z);
        ushort nFaceDir = nMoveDir;
		ushort flag = (ushort)eMoveFlags; 
        float ftimePlayed = ECHostComponentInfo.m_fSyncPushMoveTimer;
        // Rounded up, so 0.0123 s reports 13; the ushort cast keeps only 16 bits, so spans above
        // 65535 ms wrap.
        ushort nMoveUseTime = (ushort)(int)UnityEngine.Mathf.Ceil(ftimePlayed * 1000); // milliseconds
        float fSpeedSample = m_fSpeed;
        // When airborne and a previous sample exists, the distance covered since the last sync
        // divided by the elapsed time replaces m_fSpeed if it lies strictly between 1.05 and 5
        // times it. Example with speed 4: 6 units in 1 s reports 6, while 30 units keeps 4.
        if(m_eSubType != BehaviorSubType.None && ftimePlayed > 0.005f && m_vLastSyncPos != UnityEngine.Vector3.zero)
        {
            UnityEngine.Vector3 dp = curpos - m_vLastSyncPos;
            float dh = dp.magnitude;
            float dphSpeed = dh / ftimePlayed;
            if(m_eSubType == BehaviorSubType.StartFly)
            {
                float fMultiple = dphSpeed / m_fSpeed;
                if (fMultiple > 1.05f && fMultiple < 5)
				{
					fSpeedSample = dphSpeed;
				}
			}
            else
            {
                float fMultiple = dphSpeed / m_fSpeed;
                if (fMultiple > 1.05f && fMultiple < 5)
                {
                    fSpeedSample = dphSpeed;
                }
            }
        }
		
        // Stored after measuring, so the next call measures from here.
        m_vLastSyncPos = curpos;

        // The regular command faces along the move direction, while the skill command sends
        // face_dir 0; marshal writes it only when the flags carry GP_MOVE_HAS_FACE_DIR.
        if (!m_bIsSkillMove)
		{
			player_move stop = new player_move();
			stop.pos       = curpos;
			stop.flags     = flag;  
			stop.timestamp = ECGame.Instance.TimeMgr.GetSeverTimeStampDelta();
			stop.move_dir  = nMoveDir;
			stop.face_dir  = nFaceDir;
			stop.use_time = nMoveUseTime; 
			stop.speed = (ushort)ECUtility.FLOATTOFIX8(fSpeedSample);
			stop.move_stamp = ECTimeManager.MoveStampSn;
            gameSession.SendGameData(stop);
        }
        else
        {
			player_skill_move move = new player_skill_move();
			move.pos       = curpos;
			move.timestamp = ECGame.Instance.TimeMgr.GetSeverTimeStampDelta();
			move.flags     = flag; 
			move.move_dir  = nMoveDir;
			move.face_dir  = 0;
			move.use_time  = nMoveUseTime;
			move.speed     = (ushort)ECUtility.FLOATTOFIX8(fSpeedSample);
			move.move_stamp = ECTimeManager.MoveStampSn;
			gameSession.SendGameData(move);
        }

        // A non-stop sync subtracts only the rounded-up milliseconds it reported, carrying the
        // difference forward. Example: 0.5127 s reports 513 and leaves about -0.0003. A stop
        // clears the timer.
        if (!bStop)
        {
            ECHostComponentInfo.m_fSyncPushMoveTimer = ECHostComponentInfo.m_fSyncPushMoveTimer - nMoveUseTime * 0.001f;
        }
        else
        {
            ECHostComponentInfo.m_fSyncPushMoveTimer = 0.0f;
        }
    }

    /// <summary>
    /// Prepares a turn toward a horizontal direction, using the walking or the flying rate. The
    /// total angle is the unsigned angle from the flattened forward, and the turn time is angle
    /// divided by rate; for example, 90 degrees at a rate of 360 takes 0.25. Must run before
    /// SetHostDirAndUp_FlyPush, which reads these fields.
    /// </summary>
    protected void CheckSetTurnDir(UnityEngine.Vector3 vDestDirH)
    {
        UnityEngine.Vector3 vCurHFacing = m_Trans.forward;
        if (vCurHFacing.y != 0.0f)
        {
            vCurHFacing.y = 0.0f;
            vCurHFacing = UnityEngine.Vector3.Normalize(vCurHFacing);
        }
        m_fTurnVel = ECUtility.s_fPlayerTurnSpeed;
        if (m_eSubType == BehaviorSubType.StartFly || m_eSubType == BehaviorSubType.Flying)
        {
            m_fTurnVel = ECUtility.s_fPlayerTurnSpeed_Fly;
        }
        
        m_fTotalTurnAngle = UnityEngine.Vector3.Angle(vCurHFacing, vDestDirH);
        m_fTotaltimeTurn = m_fTotalTurnAngle / m_fTurnVel;

        UnityEngine.Vector3 cross = UnityEngine.Vector3.Cross(vCurHFacing, vDestDirH);
        if (cross.y < 0.0f)
        {
            m_fTurnVel = -m_fTurnVel;
        }
    }
    /// <summary>
    /// Rotates about world up by the signed rate times the smaller of dt and the turn time, capped
    /// at the angle to the flattened move direction so it doesn't overshoot. Steps under 0.001
    /// degrees are dropped. A purely vertical direction flattens to zero and leaves facing
    /// unchanged.
    /// </summary>
    protected void SetHostDirAndUp_FlyPush(UnityEngine.Vector3 vMoveDir, float fDeltaTime)
    {
        UnityEngine.Vector3 vMoveDirH = vMoveDir;
        if (vMoveDirH.y != 0.0f)
        {
            vMoveDirH.y = 0.0f;
            vMoveDirH.Normalize();
        }

        UnityEngine.Vector3 vLastHFwd = m_Trans.forward;
        UnityEngine.Vector3 vLastHUp = m_Trans.up;
        UnityEngine.Vector3 vLastFwd = m_Trans.forward;
        if (vLastFwd.y != 0.0f)
        {
            vLastFwd.y = 0.0f;
            vLastFwd.Normalize();
        }

        float fDeltaTheta = 0.0f;
        float fMaxDeltaTheta = UnityEngine.Vector3.Angle(vMoveDirH, vLastFwd);
        if (vMoveDirH.magnitude > 0.00001f)
        {
            fDeltaTheta = m_fTurnVel * Math.Min(m_fTotaltimeTurn, fDeltaTime);
            if (fDeltaTheta > fMaxDeltaTheta)
            {
                fDeltaTheta = fMaxDeltaTheta;
            }
            else if (fDeltaTheta < -fMaxDeltaTheta)
            {
                fDeltaTheta = -fMaxDeltaTheta;
            }
            if (UnityEngine.Mathf.Abs(fDeltaTheta) < 0.001f)
            {
                fDeltaTheta = 0.0f;
            }
            else
            {
                m_Trans.Rotate(UnityEngine.Vector3.up, fDeltaTheta, UnityEngine.Space.World);
            }
        }
    }
}
