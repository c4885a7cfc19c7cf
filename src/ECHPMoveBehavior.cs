/*
 * Moves the host object step by step toward a destination, or along its facing when no destination
 * is given, with ground, start-fly, flying and free-fall sub-types. SetData goes through
 * InnerChangeParam to compute the direction, the remaining distance and the horizontal time, then
 * resets the sync and finish flags. ChangeParam updates the parameters during a move without
 * touching the finish callback. Each TickInternal advances by speed times dt and sphere-casts
 * against the "Building" layer. On a hit it slides along the wall through m_vAdjustDir, checks the
 * path against the map's reachability pixels, and finishes on the last step or when the way is
 * blocked.
 */
using System;
using UnityEngine;


public class ECHPMoveBehavior : ECHPBehavior
{
	Vector3 m_vDest;
	float  m_fTotalTimeH;
	float  m_fDist;
	bool m_bSync;
	bool m_bHasDestPos;
	Vector3 m_vAdjustDir;

	ECHPMoveBehavior()
	{
		m_Type = BehaviorType.HPMove;
	}
	
	/// <summary>
	/// Takes a cached instance from ECBehaviorCache when there is one and constructs a new one
	/// otherwise.
	/// </summary>
	public static ECHPMoveBehavior Create()
	{
		ECHPMoveBehavior b = (ECHPMoveBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.HPMove);
		if( b == null )
		{
			b = new ECHPMoveBehavior();
		}
		return b;
	}

	public void ChangeParam( BehaviorSubType eSubType, float fFreefallDur, FlyUpDown eFlyUpDown, Vector3 vDest, float speed, bool bSkillMove, bool bFreefallVertdown )
	{
		InnerChangeParam( eSubType, fFreefallDur, eFlyUpDown, vDest, speed, bSkillMove, bFreefallVertdown );
	}

	protected bool InnerChangeParam( BehaviorSubType eSubType, float fFreefallDur, FlyUpDown eFlyUpDown, Vector3 vDest, float speed, bool bSkillMove, bool bFreefallVertdown )
	{
		// Without a transform nothing changes and false is returned, so SetData then keeps its old
		// callback and flags.
		if( m_Trans == null )
		{
			return false;
		}

		m_fFreefallDur = fFreefallDur;
		m_eFlyUpDown = eFlyUpDown;
		m_fSpeed = speed;
		m_bIsSkillMove = bSkillMove;

		if( m_eSubType != eSubType )
		{
			m_eSubType = eSubType;
		}

        m_vDest = vDest;
		CheckSubType();
		bool bDestZerop = false;
		Vector3 vCurPos = m_Trans.position;
		// An all-zero vDest means no destination: the current position is used instead,
		// m_bHasDestPos is cleared and the distance becomes 0.
		if( m_vDest.x == 0 && m_vDest.y == 0 && m_vDest.z == 0 )
		{
			m_vDest = vCurPos;
            bDestZerop = true;
            m_bHasDestPos = false;
		}
		else
		{
			m_bHasDestPos = true;
		}
		Vector3 vDir = m_Trans.forward;
		if( m_vDest != vCurPos )
		{
			vDir = m_vDest - vCurPos;
		}
		else
		{
			bDestZerop = true;
			// When the object is already at the destination, a free fall with bFreefallVertdown
			// gets a zero direction; otherwise the forward direction is kept.
			if( m_eSubType == BehaviorSubType.FreeFall )
			{
				if( bFreefallVertdown )
				{
					vDir = Vector3.zero;
				}
			}
		}
		
		Vector3 vDirH = vDir;
		// m_fTotalTimeH holds the horizontal length first and is then divided by the speed. Speeds
		// of 0.1 or less fall back to 1. For example, 6 at speed 3 gives 2.
		if( vDirH.y != 0 )
		{
			vDirH.y = 0;
			m_fTotalTimeH = vDirH.magnitude;
			vDirH.Normalize();
		}
		else
		{
			m_fTotalTimeH = vDirH.magnitude;
		}
		m_fTotalTimeH = (m_fSpeed > 0.1) ? (m_fTotalTimeH/m_fSpeed) : 1;

		//玩家控制移动的会用到转动角度时间
		CheckSetTurnDir(vDirH);

		// Only start-fly and flying keep the vertical part, so other sub-types measure distance on
		// the horizontal plane.
		if( m_eSubType != BehaviorSubType.StartFly && m_eSubType != BehaviorSubType.Flying )
		{
			vDir.y = 0;
		}
		m_vDir = Vector3.Normalize(vDir);
        m_fDist = bDestZerop ? 0 : vDir.magnitude;
		
		return true;
	}

	public void SetData( BehaviorSubType eSubType, float fFreefallDur, FlyUpDown eFlyUpDown, Vector3 vDest, float speed, OnBehaviorFinsh onFinish, bool bSkillMove=false, bool bFreefallVertdown=true )
	{
		bool bRet = InnerChangeParam( eSubType, fFreefallDur, eFlyUpDown, vDest, speed, bSkillMove, bFreefallVertdown );
		if( !bRet )
		{
			return;
		}

        m_onFinish = onFinish;
		m_vAdjustDir = Vector3.zero;

        // Each new move pushes its start to the server once and begins unfinished.
        SyncPushMoveToServer(false);
        m_bSync = false;
        m_bFinished = false;
	}
	
	/// <summary>
	/// After a slide along a wall, recomputes the direction and remaining distance from the new
	/// position. It also pushes to the server when the shared push timer has passed 0.5 or a sync
	/// was requested.
	/// </summary>
	private void AdjustData()
	{
		bool bDestZerop = false;
		Vector3 vCurPos = m_Trans.position;
		Vector3 vDir = m_Trans.forward;
		if( m_bHasDestPos && m_vDest != vCurPos )
		{
			vDir = m_vDest - vCurPos;
		}
		else
		{
			bDestZerop = true;
		}
		if( m_eSubType != BehaviorSubType.StartFly && m_eSubType != BehaviorSubType.Flying )
		{
			vDir.y = 0;
		}
		m_vDir = Vector3.Normalize(vDir);
		m_fDist = bDestZerop ? 0 : vDir.magnitude;
		//synctoserver
		if( ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync )
		{
            m_bSync = false;
			SyncPushMoveToServer(false);
		}
	}

	protected override bool TickInternal(float dt)
	{
		// A false result from the base tick is passed on without moving.
		if( !base.TickInternal(dt) )
		{
			return false;
		}

		Vector3 vPos = m_Trans.position;
		float curPosY = vPos.y;
		if( m_eFlyUpDown != FlyUpDown.None )
		{
			// With an up or down request, the direction becomes the unit vector to the destination
			// plus a unit up or down, renormalized, which tilts the path vertically.
			if( m_eSubType == BehaviorSubType.StartFly || m_eSubType == BehaviorSubType.Flying )
			{
				Vector3 vUpDown = (m_eFlyUpDown == FlyUpDown.Up) ? Vector3.up : Vector3.down;
				Vector3 vHDir = Vector3.zero;
				if( m_vDest != vPos )
				{
					vHDir = m_vDest - vPos;
					vHDir.Normalize();
				}
				vHDir += vUpDown;
				vHDir.Normalize();
				m_vDir = vHDir;
			}
		}

		float KSTEP = dt * m_fSpeed;
		float dist = KSTEP;
		Vector3 vCurDir = m_vDir;
		float epvd = 0;
		bool bLastStep = false; 
		bool bFreefall = m_eSubType == BehaviorSubType.FreeFall;
		float speedY = 0;
		if( m_eSubType == BehaviorSubType.StartFly )
		{
            // 0.70710677 is the sine of 45 degrees. A climb flatter than that is redirected to 45
            // degrees up, and the step is shortened by the cosine between the two directions. For
            // example, a horizontal m_vDir gives a dot of about 0.707, so a step of 10 becomes
            // about 7.07.
            if( vCurDir.y <= 0.70710677f )
			{
				//设定开始向上飞时垂直速度和水平速度相等
				//无法获得当前垂直速度，那就认为和水平速度相等
				speedY = m_fSpeed;
				
				float speedXZ = m_fSpeed;
				Vector3 vDirH = m_vDir;
                vDirH.y = 0;
				vDirH.Normalize();
				
				vCurDir = speedXZ * vDirH + speedY * Vector3.up;
				vCurDir.Normalize();
				
				float fDot = Mathf.Clamp(Vector3.Dot( vCurDir, m_vDir ), -1.0f, 1.0f );
				KSTEP = dist * fDot;
			}
			// Start-fly ends once the step reaches the remaining distance.
			bLastStep = KSTEP >= m_fDist ;
		}
		else if( bFreefall )
		{
            //匀加速直线运动， v  = a*t
            //计算够一次tick的潜在运动距离:是一个关于ts的二次函数
            //vd = 1/2(-g)x^2 + gfFreefallDurx
            epvd = 0.5f * ECUtility.s_Gravity * dt * ( m_fFreefallDur + m_fFreefallDur - dt);
            speedY = ECUtility.s_Gravity * m_fFreefallDur;
            // The '<' test caps speedY whenever it is beyond s_fFreeFallMaxSpeed on the same side;
            // the step then becomes that speed times dt.
            if ( speedY < ECUtility.s_fFreeFallMaxSpeed )
            {
                speedY = ECUtility.s_fFreeFallMaxSpeed;
                epvd = speedY * dt;
            }
			float speedXZ = m_fSpeed;
			Vector3 vDirH = m_vDir;
			vCurDir = speedXZ * vDirH + speedY * Vector3.up;
			vCurDir.Normalize();
			
			if ( vCurDir.y == 0 )
			{
				dist = epvd;
			}
			else
			{
				// dist is the slanted step whose vertical part is epvd. If its horizontal part
				// would exceed speedXZ*dt, it is cut to that, and dist is rebuilt with Pythagoras.
				dist = epvd / vCurDir.y;
			}
			float fHDist = Mathf.Sqrt( dist * dist - epvd * epvd );
			if ( dt > 0 )
			{
				float fHSpeed = fHDist / dt;
				if ( fHSpeed > speedXZ )
				{
					fHDist = speedXZ * dt;
					dist = Mathf.Sqrt( fHDist * fHDist + epvd * epvd );
				}
			}
			KSTEP = dist;
		} 
		else
		{
			bLastStep = dist >= m_fDist ;
		}

        if ( bLastStep )
		{
			return OnMoveEnd();
		}
		
		// 拉伸保护
		float fHalfVHeight = ECUtility.s_fTraceForwardDist;
		
		// The cast reaches s_fTraceForwardDist ahead, or just one step for a free fall.
		if ( m_eSubType == BehaviorSubType.FreeFall )
		{
			fHalfVHeight = dist;
		}
		
		vPos = m_Trans.position;
		
		// The checks start 0.6 above the object's position.
		vPos.y += 0.6f;
		
		bool bCurPosAccessible = false;
		bool bReachable = AutoMove.exp_GetPixel_Reachable( vPos.x, vPos.z );
		// Ground moves need the current point to be both reachable and movable; other sub-types
		// only need it reachable.
		if ( m_eSubType != BehaviorSubType.Move )
		{
			bCurPosAccessible = bReachable;
		}
		else if ( bReachable )
		{
			bCurPosAccessible = AutoMove.exp_GetPixel_Movable( vPos.x, vPos.z );
		}
		Vector3 vTarget = vPos;
		RaycastHit _moveLastRayHit;
		
		//SphereCast
		bool bHasBoundingBox = Physics.SphereCast( vPos, ECUtility.s_fPlayerMoveExt, vCurDir, out _moveLastRayHit, fHalfVHeight, LayerMask.GetMask( "Building" ));
		bool bHasAccessibilityPixel = false;
		bool bDestZerop = false;
		bool bFreefallVertdown = false;
		bool bFallBlocked = false;
		if ( bHasBoundingBox )
		{
			// A free fall that hits a building gives up its sideways motion and only drops by the
			// vertical step, moving along down by -epvd.
			if ( m_eSubType == BehaviorSubType.FreeFall )
			{
				vCurDir = Vector3.down;
				fHalfVHeight = dist = -epvd;
				
				bFallBlocked = true;
			}
			else
			{
				// The slide direction is worked out once and kept until an unblocked step resets
				// it. The double cross product removes the normal component, leaving vCurDir
				// projected onto the wall plane.
				if ( m_vAdjustDir == Vector3.zero )
				{
					Vector3 vNormal = _moveLastRayHit.normal;
					Vector3 vHitDir = Vector3.Cross( vNormal, vCurDir );
					m_vAdjustDir = Vector3.Cross( vHitDir, vNormal );
					if ( m_eSubType == BehaviorSubType.Move )
					{
						m_vAdjustDir.y = 0;
					}
					m_vAdjustDir.Normalize();
				}
				
				float fAngleRunToDam = Vector3.Angle( m_Trans.forward, m_vAdjustDir );
				
				// Vector3.Angle is never negative, so only a slide direction more than 90 degrees
				// from the facing ends the move.
				if ( fAngleRunToDam > 90 || fAngleRunToDam < -90 )
				{
					SyncPushMoveToServer(true);
					m_bFinished = true;
					return true;
				}
				
				//再次检查看调整返向后是否会再有碰撞
				vPos = m_Trans.position;
				vPos.y += 0.6f;
				// A second cast along the slide direction ends the move if that way is blocked
				// too.
				if (Physics.SphereCast(vPos, ECUtility.s_fPlayerMoveExt, m_vAdjustDir, out _moveLastRayHit, fHalfVHeight, LayerMask.GetMask( "Building" )))
				{
					SyncPushMoveToServer(true);
					m_bFinished = true;
					return true;
				}
				
				vPos = m_Trans.position + dist*m_vAdjustDir;
				
				bHasAccessibilityPixel = false;
				vTarget = vPos;
				// The line check runs with true first, and for ground moves also with false. A
				// ground move whose current point is not movable is still allowed through.
				bool bDecAvaiPixPos = ECUtility.CheckLinePointAvailable( true, m_Trans.position, vPos, ref vTarget );
				if ( m_eSubType != BehaviorSubType.Move )
				{
					bHasAccessibilityPixel = bDecAvaiPixPos;
				}
				else if ( bDecAvaiPixPos )
				{
					bHasAccessibilityPixel = ECUtility.CheckLinePointAvailable( false, m_Trans.position, vPos, ref vTarget );
					if ( !bHasAccessibilityPixel && !bCurPosAccessible )
					{
						bHasAccessibilityPixel = true;
					}
				}
				
				if ( !bHasAccessibilityPixel )
				{
					SyncPushMoveToServer(true);
					m_bFinished = true;
					return true;
				}
				// CheckSetPosHeight supplies the height and reports the free-fall start, last-step
				// and zero-destination flags. After a slide, the method returns without reducing
				// m_fDist, because AdjustData has already recomputed it.
				vPos.y = CheckSetPosHeight( true, vPos, out bFreefallVertdown, out curPosY, out bDestZerop, out bLastStep, m_Trans.position.y, KSTEP, m_fDist, -1.0f );
				
                SetPos( vPos );
				
				//添加调整后方向到结束
				AdjustData();
				
				if ( bFreefallVertdown )
				{
					m_ECObj.SetObjStartFreefall(curPosY, false);
				}
				
				return false;
			}
		}
		
		vPos = m_Trans.position + dist*vCurDir;
		bHasAccessibilityPixel = false;
		vTarget = vPos;
		bool bDecAvaiPixPos2 = ECUtility.CheckLinePointAvailable( true, m_Trans.position, vPos, ref vTarget );
		if ( m_eSubType != BehaviorSubType.Move )
		{
			bHasAccessibilityPixel = bDecAvaiPixPos2;
		}
		else if ( bDecAvaiPixPos2 )
		{
			bHasAccessibilityPixel = ECUtility.CheckLinePointAvailable( false, m_Trans.position, vPos, ref vTarget );
			if ( !bHasAccessibilityPixel && !bCurPosAccessible )
			{
				bHasAccessibilityPixel = true;
			}
		}
		if ( !bHasAccessibilityPixel )
		{
			// A free fall blocked on the map drops straight down; every other blocked sub-type
			// syncs and finishes.
			if ( m_eSubType == BehaviorSubType.FreeFall )
			{
				vCurDir = Vector3.down;
				fHalfVHeight = dist = -epvd;
				
				vPos = m_Trans.position + dist*vCurDir;
				
				bFallBlocked = true;
			}
			else
			{
				SyncPushMoveToServer(true);
				m_bFinished = true;
				return true;
			}
		}

        vPos.y = CheckSetPosHeight( true, vPos, out bFreefallVertdown, out curPosY, out bDestZerop, out bLastStep, m_Trans.position.y, KSTEP, m_fDist, -1.0f );

        SetPos( vPos );
		// Starting a free fall hands over to SetObjStartFreefall with the height reported by
		// CheckSetPosHeight and leaves this behavior unfinished.
		if ( bFreefallVertdown )
		{
			m_ECObj.SetObjStartFreefall(curPosY, false);
			return false;
		}

		if ( bFallBlocked && m_eSubType == BehaviorSubType.Move )
		{
			SyncPushMoveToServer(true);
            bDestZerop = false;
            bLastStep = true;
		}

        if (!m_bHasDestPos)
        {
            if (bFreefall && m_eSubType == BehaviorSubType.Move)
            {
                SyncPushMoveToServer(true);
                bDestZerop = false;
                bLastStep = true;
            }
        }


		if ( bLastStep )
		{
			// A zero-destination result on the last step is pushed as final before finishing.
			if ( bDestZerop )
			{
				m_bSync = false;
                bDestZerop = false;
				SyncPushMoveToServer(bLastStep);
			}
			
			m_bFinished = true;
			return true;
		}

		//synctoserver
		if ( bDestZerop || ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync )
		{
            m_bSync = false;
            SyncPushMoveToServer(false);
		}
		
		// m_fDist shrinks by the nominal step, which for start-fly is the shortened one.
		m_fDist -= KSTEP;
		m_vAdjustDir = Vector3.zero;
		return false;
	}
}
