/*
 * Moves an object in a straight line at constant velocity so that it reaches a destination after a
 * set time. Create reuses a pooled instance from ECBehaviorCache when one is available. SetData
 * must run after ECObj is assigned, because it reads the object's position. Tick then steps the
 * position each frame and snaps it to the destination once the end time passes.
 */
using UnityEngine;

public class ECChargeBehavior : ECBehavior
{
    private Vector3 _Destination = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 _Velocity = new Vector3(0.0f, 0.0f, 0.0f);
    private float _FinishedTime = 0.0f;

    private ECChargeBehavior()
    {
        m_Type = BehaviorType.Charge;
    }
    public static ECChargeBehavior Create()
    {
        // The cache returns null when the Charge pool is empty, and that pool keeps at most 2
        // instances.
        ECChargeBehavior beh = (ECChargeBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.Charge);
        if (beh == null)
            beh = new ECChargeBehavior();
        return beh;
    }
    public void SetData(Vector3 vDest, float time, OnBehaviorFinsh onFinish)
    {
        // A zero or negative time is ignored: a charge under way keeps its destination and
        // velocity, and one that has ended, as a reused one has, stays where the object is.
        if (time <= 0.0f)
        {
            UnityEngine.Debug.LogWarning("Move time can not be 0 !!!!");
            if (_FinishedTime <= Time.time)
            {
                _Destination = m_ECObj.transform.position;
            }
            return;
        }
        m_onFinish = onFinish;
        vDest.y = vDest.y + 50.0f;      //抬高后取支撑面高度，防止有些地面是斜面 导致服务器客户端高度不同步
        vDest.y = ECUtility.GetSupportPlaneHeight(vDest);
        _Destination = vDest;
        Vector3 vDist = vDest - m_ECObj.transform.position;
        // Example: a destination 10 units away reached in 2 seconds gives a velocity of 5 units
        // per second.
        _Velocity = vDist / time;
        _FinishedTime = Time.time + time;
    }

    public void ChangeTargetPos(Vector3 vDest)
    {
        vDest.y = vDest.y + 50.0f;      //抬高后取支撑面高度，防止有些地面是斜面 导致服务器客户端高度不同步
        vDest.y = ECUtility.GetSupportPlaneHeight(vDest);

        _Destination = vDest;
        Vector3 vDist = vDest - m_ECObj.transform.position;

        float time = _FinishedTime - Time.time;
        // With less than 0.05 seconds left, the object jumps straight to the new destination, and
        // the zero end time makes the next Tick finish.
        if (time < 0.05f)
        {
            m_ECObj.transform.position = _Destination;
            _FinishedTime = 0;
        }
        else
        {
            _Velocity = vDist / time;
        }
    }

    public override bool Tick(float dt)
    {
        if (_FinishedTime <= Time.time)
        {
            m_ECObj.transform.position = _Destination;
            return true;
        }
        m_ECObj.transform.position += _Velocity * dt;
        return false;
    }
}
