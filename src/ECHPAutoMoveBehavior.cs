/*
 * Drives the host in a straight line toward a destination at a given speed, with separate handling
 * for takeoff, free fall, and rising or sinking while flying. SetData fixes the direction, the
 * remaining distance and the horizontal travel time, then syncs with the server. Each TickInternal
 * computes this frame's step, ends the move once the remaining distance is covered, checks the
 * line to the next point, and sets the height-corrected position. If the host has been moved more
 * than 0.1 since the last step, SetData runs again from the new spot.
 */
using System;
using UnityEngine;

public class ECHPAutoMoveBehavior : ECHPBehavior
{
    private Vector3 m_vDest;
    private float m_fTotalTimeH = 0;        //水平方向时间
    private float m_fDist = 0;
	
	//只有广播到最外层
    private bool m_bSync = false;
	
	private Vector3 m_vLastPos;

    private ECHPAutoMoveBehavior()
    {
        m_Type = BehaviorType.HPAutoMove;
        m_fTimePlayed = 0;
    }

    public static ECHPAutoMoveBehavior Create()
    {
        return new ECHPAutoMoveBehavior();
    }
    public void SetData(BehaviorSubType eSubType, float fFreefallDur, FlyUpDown eFlyUpDown, Vector3 vDest, float s, OnBehaviorFinsh onFinish)
    {
        if (m_eSubType != eSubType)
        {
            m_eSubType = eSubType;
        }

        m_fFreefallDur = fFreefallDur;
        m_eFlyUpDown = eFlyUpDown;
        m_onFinish = onFinish;

        m_vDest = vDest;
        m_fSpeed = s;

        this.CheckSubType();

        Vector3 dir = m_Trans.forward;

        if (vDest != m_Trans.position)
        {
            dir = vDest - m_Trans.position;
        }
        Vector3 horizontalDir = dir;
        if (horizontalDir.y != 0)
        {
            horizontalDir.y = 0;
            m_fTotalTimeH = horizontalDir.magnitude;
            horizontalDir.Normalize();
        }
        else
        {
            m_fTotalTimeH = horizontalDir.magnitude;
        }
        // Horizontal time is the horizontal distance divided by the speed, and speeds of 0.1 or
        // less use 1 second; for example, 6 units at speed 3 gives 2 seconds.
        m_fTotalTimeH = m_fSpeed <= 0.1 ? 1.0f : m_fTotalTimeH / m_fSpeed;

        this.CheckSetTurnDir(horizontalDir);

        // Only takeoff and flying keep the vertical part of the direction; the other subtypes move
        // in the horizontal plane.
        if (m_eSubType != BehaviorSubType.StartFly && m_eSubType != BehaviorSubType.Flying)
        {
            dir.y = 0;
        }

        m_vDir = Vector3.Normalize(dir);

        // Within 0.2 of the destination the distance is set to -1, so for subtypes other than
        // FreeFall the next tick's non-negative step counts as finished.
        if ((vDest - m_Trans.position).magnitude < 0.2)
        {
            m_fDist = -1;
        }
        else
        {
            m_fDist = dir.magnitude;
        }

		m_vLastPos = m_Trans.position;
		
        // 同步自动寻路消息给Server端
        SyncPushMoveToServer(false);
        m_bSync = false;
    }

    protected override bool TickInternal(float dt)
    {
        if (!base.TickInternal(dt))
        {
            return false;
        }

        Vector3 posBak = m_Trans.position;
        float oldY = posBak.y;

        // For an up or down request while taking off or flying, the direction becomes the unit
        // vector to the destination plus straight up or down, which is 45 degrees off level when
        // the destination is level.
        if (m_eFlyUpDown != FlyUpDown.None)
        {
            if (m_eSubType == BehaviorSubType.StartFly || m_eSubType == BehaviorSubType.Flying)
            {
                Vector3 vUpDown = m_eFlyUpDown == FlyUpDown.Up ? Vector3.up : Vector3.down;

                Vector3 tempDir = Vector3.zero;
                if (m_vDest != posBak)
                {
                    tempDir = m_vDest - posBak;
                    tempDir.Normalize();
                }

                tempDir = tempDir + vUpDown;
                tempDir.Normalize();

                m_vDir = tempDir;
            }
        }


        //得到位移
        float timeV = this.m_fSpeed * dt;
        float deltaMove = timeV;

        Vector3 vDir = m_vDir;      //速度方向

        float time = 0;

        bool bFinished = false;

        if (m_eSubType == BehaviorSubType.StartFly)
        {
            // A takeoff direction already steeper than 45 degrees is kept; otherwise it is
            // replaced by a 45 degree climb, and the step counted against the distance is scaled
            // by the cosine between the two directions.
            if (vDir.y > 0.70710677f)        //45度
            {
            }
            else
            {
                float vx = m_fSpeed;
                float vy = m_fSpeed;

                Vector3 temp = m_vDir;
                temp.y = 0;
                temp.Normalize();

                vDir = vy * temp + vx * Vector3.up;
                vDir.Normalize();
                float cosAngle = Mathf.Clamp(Vector3.Dot(vDir, m_vDir), -1, 1);
                timeV = deltaMove * cosAngle;
            }
            bFinished = timeV >= m_fDist;
        }
        else if (m_eSubType == BehaviorSubType.FreeFall)
        {
            // The drop this frame is the free-fall distance between dur-dt and dur,
            // 0.5*g*dt*(2*dur-dt); with g of 10, dur of 1 and dt of 0.1 it is 0.95.
            time = 0.5f * ECUtility.s_Gravity * dt * (m_fFreefallDur + m_fFreefallDur - dt);

            float vy = ECUtility.s_Gravity * m_fFreefallDur;        //从开始下落计算的相对速度
            // When g*dur is below s_fFreeFallMaxSpeed, that limit replaces it and the drop becomes
            // the limit times dt.
            if (vy < ECUtility.s_fFreeFallMaxSpeed)
            {
                vy = ECUtility.s_fFreeFallMaxSpeed;
                time = vy * dt;
            }
            float vx = m_fSpeed;

            Vector3 temp = m_vDir;          // 玩家可以调整独立飞行时的方向控制水平的滑动，但最初的轨迹由动作确定
            vDir = vx * temp + vy * Vector3.up;
            vDir.Normalize();
            // deltaMove is the length along the combined direction whose vertical part equals the
            // drop, and dx is its horizontal part. If dx would exceed speed*dt, it is capped and
            // deltaMove is recomputed.
            deltaMove = vDir.y == 0 ? time : time / vDir.y;

            float dx = Mathf.Sqrt(deltaMove * deltaMove - time * time);
            if (dt > 0)
            {
                float uvx = dx / dt;        //水平方向速度
                if (uvx > vx)               //水平方向速度超过了Host的速度，需要修正逻辑
                {
                    dx = vx * dt;
                    deltaMove = Mathf.Sqrt(dx * dx + time * time);
                }
            }
        }
        else
        {
            bFinished = timeV >= m_fDist;
        }

        if (bFinished)
        {
            return OnMoveEnd();
        }

		Vector3 vMoved = m_Trans.position - m_vLastPos;
		if(vMoved.magnitude > 0.1)
		{
			//direct set position, reset move back to start position
            SetData(m_eSubType, m_fFreefallDur, m_eFlyUpDown, m_vDest, m_fSpeed, this.m_onFinish);
            return false;
		}

        Vector3 moveTo = m_Trans.position + deltaMove * vDir;      //根据速度得到的位置,微调

        bool bCanMove = false;

        //1.服务器会判定如果下一点不能到达，则不会发移动动作。但可能会出现上一点可到达，辅助检查此行为的准确性
        Vector3 moveToCross = moveTo;
        bool bLineAvailable = ECUtility.CheckLinePointAvailable(true, m_Trans.position, moveTo, ref moveToCross);
        if (m_eSubType != BehaviorSubType.FreeFall && m_eSubType != BehaviorSubType.FreeFalling)
        {
            bCanMove = bLineAvailable;
        }
        else
        {
            if (bLineAvailable)
            {
                bCanMove = true;
            }
            else
            {
                bCanMove = false;
            }
        }

        // A blocked line ends the behavior at once: a sync with true is sent, and true is returned
        // without OnMoveEnd.
        if (!bCanMove)
        {
            SyncPushMoveToServer(true);
            m_bFinished = true;
            return true;
        }

        bool turn = false;
        bool bChangeToFreeFall = false;
        moveTo.y = this.CheckSetPosHeight(false, moveTo, out bChangeToFreeFall, out oldY, out turn, out bFinished, m_Trans.position.y, timeV, m_fDist, 2.45f);

        this.SetPos(moveTo);
		m_vLastPos = moveTo;
		
        if (bFinished)
        {
            return true;
        }

        //会检查一次转身等情况，运动中同步
        if (turn || ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync)
        {
            m_bSync = false;
            SyncPushMoveToServer(false);
        }

        // The remaining distance shrinks by timeV, the step as measured toward the destination,
        // which the next tick compares against.
        m_fDist -= timeV;

        return false;
    }
}
