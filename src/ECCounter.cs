/*
 * A one-shot or looping timer driven by Tick; it stays idle until Restart is called.
 */
using System;

/// <summary>Counts time towards a period and fires EventTrigger when it passes; a looping counter starts again.</summary>
public class ECCounter
{
    private readonly float m_fPeriod;
    private float m_fCounter = 0.0f;
    private bool m_bLoop = false;
    private bool m_bRunning = false;

    public event Action EventTrigger;

    public ECCounter(float fPeriod)
    {
        m_fPeriod = fPeriod;
    }

    public void Restart()
    {
        m_fCounter = 0.0f;
        m_bRunning = true;
    }

    public void SetLoop(bool bLoop)
    {
        m_bLoop = bLoop;
    }

    public void Tick(float fDeltaTime)
    {
        if (!m_bRunning)
        {
            return;
        }
        m_fCounter += fDeltaTime;
        if (m_fCounter < m_fPeriod)
        {
            return;
        }
        if (m_bLoop)
        {
            // Subtracting keeps the overshoot: with period 1.0, a counter of 0.9 plus a delta of
            // 0.3 gives 1.2, fires and leaves 0.2. A tick spanning several periods still fires
            // only once.
            m_fCounter -= m_fPeriod;
        }
        else
        {
            m_bRunning = false;
        }
        if (EventTrigger != null)
        {
            EventTrigger();
        }
    }
}
