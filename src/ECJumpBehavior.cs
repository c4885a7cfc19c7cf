/*
 * Moves the object along a jump arc to a destination in a fixed total time. It rises with
 * deceleration to the given height above the start, then falls with acceleration to the
 * support-plane height at the destination, while moving horizontally at constant velocity. SetData
 * derives the accelerations and velocities from the duration and the up ratio. Tick advances a
 * clock that restarts at each phase change and returns true once JP_END is reached.
 */
using UnityEngine;

public class ECJumpBehavior : ECBehavior
{
    public enum JUMP_PHASE
    {
        JP_UPWARD = 0,
        JP_DOWNWARD,
        JP_END,
    };

    private float _MaxHeight;
    private float _UpAcceleration;
    private float _DownAcceleration;
    private float _StartYVelocity;
    private float _StartHeight;
    private float _StopHeight;
        
    private Vector3 _Destination = new Vector3(0,0,0);
    private Vector3 _HoriVelocity = new Vector3(0,0,0);
    
    private float _LastScecond;
    private JUMP_PHASE _CurPhase;

    private ECJumpBehavior()
    {
	    m_Type = BehaviorType.Jump;
    }

    public static ECJumpBehavior Create()
    {
	    ECJumpBehavior b = (ECJumpBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.Jump);
	    if( b == null )
	    {
		    b = new ECJumpBehavior();
	    }
	    return b;
    }

    public void SetData(Vector3 dest, float height, float last_time, 
        float up_ratio, OnBehaviorFinsh on_finish)
    {
        // Invalid timing returns with every field left as it was.
        if (last_time <= 0.0f || up_ratio <= 0.0f || up_ratio >= 1.0f)
        {
            return;
        }

        // The destination is raised by 50 before the support-plane query, so the query starts
        // above it.
        dest.y += 50.0f;
        _Destination = dest;
        _Destination.y = ECUtility.GetSupportPlaneHeight(dest, 0.0f);
        _StartHeight = m_ECObj.transform.position.y;
        _StopHeight = _Destination.y;
             
        //计算上升阶段所需参数
        _MaxHeight = height + _StartHeight;
        float time_for_up = last_time * up_ratio;
        // Rising a height h in a time t with the speed falling to zero gives v0 = 2h/t and a =
        // 2h/t^2. For example, height 2, total 1 and ratio 0.5 give t 0.5, v0 8 and a 16.
        _UpAcceleration = 2 * height / (time_for_up * time_for_up);
        _StartYVelocity = 2 * height / time_for_up;

        //计算下落阶段所需参数
        float time_for_down = last_time * (1.0f - up_ratio);
        // The fall starts at rest from _MaxHeight, so a = 2*drop/t^2. If the landing is level with
        // the start in the example above, the drop of 2 over 0.5 gives 16.
        _DownAcceleration = 2 * (_MaxHeight - _StopHeight) / (time_for_down * time_for_down);

        //计算水平x，z轴上的速度
        _HoriVelocity = (_Destination - m_ECObj.transform.position) / last_time;

        m_onFinish = on_finish;
        _CurPhase = JUMP_PHASE.JP_UPWARD;
        _LastScecond = 0.0f;
    }

    public override bool Tick(float dt)
    {
        Vector3 horizontal_inc = _HoriVelocity * dt;
        Vector3 cur_position = m_ECObj.transform.position + horizontal_inc;
        _LastScecond += dt;

        if (_CurPhase == JUMP_PHASE.JP_UPWARD)
        {
            float y = _StartYVelocity * _LastScecond - 0.5f * _UpAcceleration * _LastScecond * _LastScecond + _StartHeight;
            // The rise ends when the vertical speed v0 - a*t is no longer positive. The height is
            // then snapped to _MaxHeight and the clock restarts for the fall.
            if ( _StartYVelocity - _UpAcceleration * _LastScecond > 0)
            {
                cur_position.y = y;
                m_ECObj.transform.position = cur_position;
            }
            else
            {
                cur_position.y = _MaxHeight;
                _CurPhase = JUMP_PHASE.JP_DOWNWARD;
                _LastScecond = 0;
                m_ECObj.transform.position = cur_position;
            }
        }
        else if (_CurPhase == JUMP_PHASE.JP_DOWNWARD)
        {
            float y = _MaxHeight - 0.5f * _DownAcceleration* _LastScecond * _LastScecond;
            // Once the fall reaches the stop height, the object is placed exactly on _Destination.
            if (y >  _StopHeight)
            {
                cur_position.y = y;
                m_ECObj.transform.position = cur_position;
            }
            else
            {              
                m_ECObj.transform.position = _Destination;
                _CurPhase = JUMP_PHASE.JP_END;
            }
        }

        // After JP_END, further ticks move nothing and keep returning true.
        return _CurPhase == JUMP_PHASE.JP_END;
    }
}
