/*
 * Slides the object horizontally toward a target point while a child Animation plays. It starts at
 * MoveSpeed and slows at a constant rate so that it stops at the target. Play sets the target and
 * speeds, Update calls FlyEffect each frame while mTransform is set, and Stop or a zero speed
 * clears that transform.
 */
using UnityEngine;

public class DieFlyEffect : MonoBehaviour 
{
    private float mCurDistance=0;
	private Transform mTransform = null;
    public float MaxDistance = 4.0f, MaxHeight = 10.0f; 
	private float mTempSpeed = 0.0f;
	
	public float MoveSpeed = 10.0f;
	private Vector3 mTargetPos = Vector3.zero;
	private float Velocity = -5.0f;  
	
	void FlyEffect()
	{
		if(mTempSpeed <= 0)
		{
			mTransform = null;
			return;
		}
		
		// Distance is measured on the horizontal plane, so the height only changes on the arriving
		// frame, which snaps onto mTargetPos.
		Vector3 sourPos = mTargetPos-mTransform.position;
		sourPos.y = 0;
		
		mCurDistance = sourPos.magnitude;
		
		if(mCurDistance < 0.05f)
		{
			mTransform.position = mTargetPos;
			// Arrived: the next frame releases the transform.
			mTempSpeed = 0;
		}
		else
		{
			float tempDis = mTempSpeed * Time.deltaTime;
			
			// The clamp keeps a large frame step from passing the target.
			if( tempDis > mCurDistance)
			{
				tempDis = mCurDistance;
			}
			
			Vector3 pos = mTransform.position;
			Vector3 vec = sourPos * (tempDis/mCurDistance);
			pos += vec;
			mTransform.position = pos;
			// Velocity is negative, so the speed drops by the same amount each second.
			mTempSpeed += Velocity * Time.deltaTime;
		}
	}
	
	//按给定的速度飞行到目标点
	public void Play(Vector3 destPos, string flyAni)
	{
		Animation ani = this.gameObject.GetComponentInChildren<Animation>();
		if(ani == null || ani[flyAni] == null)
			return;
		ani[flyAni].layer = 1;//最高层播放
		ani.Play(flyAni, PlayMode.StopAll);			
		
		mTransform = this.gameObject.transform;
		mTargetPos = destPos;
		
		mTempSpeed = MoveSpeed;
		
		Vector3 sourPos = mTargetPos-mTransform.position;
		sourPos.y = 0;
		MaxDistance = sourPos.magnitude;
		//根据移动距离计算出衰减值
		float time = MaxDistance*2/MoveSpeed;
		Velocity = -MoveSpeed/time;
		
		
		float targetHeight = ECUtility.GetTerrainHeight(destPos, 0f) + 0.1f;
		mTargetPos.y = targetHeight;
	}

    public void SetEffectData(float moveSpeed, float maxDistance, float maxHeight)
    {
        MoveSpeed = moveSpeed;
        MaxDistance = maxDistance;
        MaxHeight = maxHeight;
    }
	
	//让其从已在移动的位置停止
	public void Stop()
	{
		 // Clearing mTransform makes Update skip FlyEffect from the next frame.
		 mTransform = null;
		 mTargetPos.Set(0, 0, 0);
		 mTempSpeed = 0;
	}
	
	void Update () 
	{
		if(mTransform != null)
		{
			FlyEffect();
		}
	}

}
