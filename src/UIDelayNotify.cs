/*
 * Queues BeginInvoke calls and, in LateUpdate, runs onFinished once per queued call, each after
 * its own frame wait.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/DelayNotify")]
public class UIDelayNotify : MonoBehaviour
{
	private int m_invokeCount;
	private int m_waitedFrames;

    public int waitFrames;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	// Update is called once per frame
	void LateUpdate ()
	{
		if (m_invokeCount == 0) 
		{
			return;
		}

		// With waitFrames 2 this runs on the third LateUpdate after BeginInvoke; zero runs it on
		// the first.
		if (m_waitedFrames >= waitFrames)
		{
			EventDelegate.Execute(onFinished);
			m_waitedFrames = 0;
			m_invokeCount--;
		}
		else
		{
			m_waitedFrames++;
		}
	}

	public void BeginInvoke()
	{
		m_invokeCount ++;
	}
}
