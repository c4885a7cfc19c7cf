/*
 * Moves the host along a circular arc about a center point at a given linear speed until the swept
 * angle is covered. SetData works out the duration and a signed angular velocity from horizontal
 * offsets. Each TickInternal rotates the host about the center, corrects its height, faces it
 * along the step, and sends a push-move sync when it turns or when a shared timer has passed half
 * a second. Create always builds a new instance, because the cache keeps none of this type.
 */
using UnityEngine;

public class ECHPArcMoveBehavior : ECHPBehavior
{
    private Vector3 m_vDest;
    private Vector3 m_vO;
    private float m_fAngularVelocity;
    private float m_ftime;

    //弧线运动时，不是每帧都向服务器发送移动
    private bool m_bSync = false;

    private ECHPArcMoveBehavior()
    {
        m_Type = BehaviorType.HPArcMove;
    }

    public static ECHPArcMoveBehavior Create()
    {
        return new ECHPArcMoveBehavior();
    }
    public void SetData(BehaviorSubType eSubType, Vector3 vDest, Vector3 vO, float s, OnBehaviorFinsh onFinish)
    {
        m_eSubType = eSubType;
        m_onFinish = onFinish;

        m_vDest = vDest;
        m_vO = vO;
        m_fSpeed = s;

        this.CheckSubType();

        Vector3 pos = m_Trans.position;
        // The cross product is taken before the heights are zeroed, and the sign of its y picks
        // the direction of travel, which becomes the sign of the angular velocity.
        Vector3 cross = Vector3.Cross(pos - m_vO, vDest - m_vO);
        // The host turns about the vertical axis in every subtype, flying too, so the angle and
        // radius are measured in the horizontal plane.
        pos.y = 0;
        vO.y = 0;
        vDest.y = 0;

        float angle = Vector3.Angle(pos - vO, vDest - vO) * Mathf.Deg2Rad;
        // Example: a 90 degree arc (about 1.571 rad) at radius 4 and speed 2 lasts 1.571*4/2,
        // about 3.14 seconds, with an angular velocity of plus or minus 0.5 rad/s.
        m_ftime = angle * (pos - vO).magnitude / s;
        m_fAngularVelocity = ((cross.y > 0) ? 1 : -1) * s / (pos - vO).magnitude;
        m_vDir = Vector3.Normalize(Vector3.Cross(Vector3.up, pos - vO) * m_fAngularVelocity);

        SyncPushMoveToServer(false);
        m_bSync = false;
    }

    public void ChangeSpeed(float s)
    {
        this.SetData(m_eSubType, m_vDest, m_vO, s, this.m_onFinish);
    }


    protected override bool TickInternal(float dt)
    {
        if (!base.TickInternal(dt))
        {
            return false;
        }

        m_ftime -= dt;

        if (m_ftime <= 0)
        {
            return OnMoveEnd();
        }

        //运动逻辑
        Vector3 posBak = m_Trans.position;
        m_Trans.RotateAround(m_vO, Vector3.up, dt * m_fAngularVelocity * Mathf.Rad2Deg);
        Vector3 vDir = m_Trans.position - posBak;
        vDir.y = 0;


        posBak = m_Trans.position;
        bool bHitObject = false;
        bool bTurned = false;
        float fy = posBak.y;
        bool bMoveFinished = false;

        posBak.y = this.CheckSetPosHeight(false, posBak, out bHitObject, out fy, out bTurned, out bMoveFinished, m_Trans.position.y, 0, 1, -1);

        this.SetPos(posBak);

        if (vDir != Vector3.zero)
        {
            m_Trans.forward = vDir;
            m_vDir = vDir;
        }

        if (bTurned || ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync)
        {
            m_bSync = false;
            SyncPushMoveToServer(false);
        }

        return false;
    }
}
