/*
 * Turns the object's forward direction on the horizontal plane from its current heading to a
 * target heading at an angular speed, using spherical interpolation over time. SetData computes
 * the start direction and the total time, and Tick returns true once that time has passed.
 */
using System;
using UnityEngine;

public class ECTurnBehavior: ECBehavior
{
	Vector3 _startdir;
	Vector3 _destdir;
	float _totaltime;
	float _timepassed;
	
	private  ECTurnBehavior()
	{
		m_Type = BehaviorType.Turn;
	}

	public static ECTurnBehavior Create()
	{
		ECTurnBehavior b = (ECTurnBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.Turn);
		if( b == null )
		{
			b = new ECTurnBehavior();
		}
		return b;
	}

	public void SetData( Vector3 vDest, float speed, OnBehaviorFinsh onFinish )
	{
        m_onFinish = onFinish;
		
		vDest.y = 0;
		//tolerance
		if ( (vDest.x*vDest.x + vDest.z*vDest.z) <  0.00001f )
		{
			// No direction: the next Tick finishes without turning, also for a reused behaviour.
			_destdir = Vector3.zero;
			_totaltime = 0.0f;
			return;
		}

		_destdir = Vector3.Normalize(vDest);
		GameObject go = m_ECObj.gameObject;
		Vector3 v = go.transform.forward;
		v.y = 0;
		_startdir = Vector3.Normalize(v);
		// The time is the angle in degrees divided by the speed. For example, 90 degrees at 180
		// per second gives 0.5.
		_totaltime = Vector3.Angle(_startdir, _destdir)/speed;
		_timepassed = 0.0f;
	}
	
	//slerp here
	public override bool Tick(float dt)
	{
		if ( m_ECObj == null )
			return true;
		GameObject go = m_ECObj.gameObject;
		_timepassed += dt;
		
		if(_timepassed >= _totaltime)
		{
			//tolerance
			if ( _destdir == Vector3.zero )
			{
				return true;
			}
			go.transform.forward = _destdir;
			return true;
		}
		// _timepassed/_totaltime is below 1 here, because the end case returned above.
		Vector3 v = Vector3.Slerp(_startdir, _destdir, _timepassed/_totaltime);
		go.transform.forward = v;
		return false;
	}

};
