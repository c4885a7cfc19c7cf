/*
 * Moves the object in a straight line toward a destination at a fixed speed and snaps onto it on
 * the step that would reach or pass it. For the Move sub-type the path is measured horizontally,
 * and the height change is spread over the travel time through m_speedY.
 */
using System;
using UnityEngine;


public class ECMoveBehavior : ECBehavior
{
    private Vector3 m_vDest;
    private float  m_fSpeed;
    //- 0 平移
    //- 1 飞行和坠落1
    private Vector3 m_vDir;
    private float m_fDist;
    private Transform m_Trans;
    
	private float m_speedY;

    private ECMoveBehavior()
    {
	    m_Type = BehaviorType.Move;
    }
    
    public static ECMoveBehavior Create()
    {
	    ECMoveBehavior b = (ECMoveBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.Move);
	    if( b == null )
	    {
		    b = new ECMoveBehavior();
	    }
	    return b;
    }

    override public ECObjectComponent ECObj
    {
	    set
	    {
		    m_ECObj = value;
		    // Setting ECObj caches its transform, which SetData and Tick use directly, so it has
		    // to be set first.
		    m_Trans = (m_ECObj == null) ? null : m_ECObj.gameObject.transform;
	    }
    }

    public override void DragToDestPos()
    {
	    if( m_ECObj != null )
	    {
		    m_ECObj.transform.position = m_vDest;
	    }
    }
    
    public void SetData(BehaviorSubType eSubType,
					    Vector3 vDest,
					    float s,
					    OnBehaviorFinsh onFinish)
    {

        m_eSubType = eSubType;
        m_onFinish = onFinish;
        
        m_vDest = vDest;
        m_fSpeed = s;
        
        Vector3 v  = vDest - m_Trans.position;
	    if( m_eSubType == BehaviorSubType.Move )
	    {
		    v.y = 0;
	    }
	    m_vDir = Vector3.Normalize(v);
	    m_fDist = v.magnitude;
	    
	    // The vertical speed is the height difference divided by the travel time. For example, 10
	    // horizontally at speed 5 while rising 2 gives 2/2 = 1 per second.
	    if ( m_eSubType == BehaviorSubType.Move )
	    {
		    if ( m_fDist > 0.05f && m_fSpeed > 0 )
			    m_speedY = (vDest.y - m_Trans.position.y)/( m_fDist/m_fSpeed );
	    }
	    else
	    {
		    m_speedY = 0;
	    }
    }
    
    public override bool Tick(float dt)
    {
        float KSTEP = dt*m_fSpeed;
        // The final step lands exactly on m_vDest and absorbs any rounding.
        if ( KSTEP >= m_fDist )
        {
            m_Trans.position = m_vDest;
            return true;
        }
        m_fDist -= KSTEP;
	    Vector3 vPos = m_Trans.position;
	    vPos += KSTEP * m_vDir;
	    vPos.y += m_speedY * dt;
	    
	    m_Trans.position = vPos;

        return false;
    }
};
