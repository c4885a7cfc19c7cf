/*
 * Keeps a lazily created single instance holding the maximum flight height, 800 by default, which
 * the static MaxFlyHei property reads and writes.
 */
using UnityEngine;

/// <summary>
/// Game internal variables
/// </summary>

public class ECGameInst
{
    private static ECGameInst m_instance = null;
    public static ECGameInst Instance
    {
		get
		{
			if (m_instance == null)
			{
				m_instance = new ECGameInst();
			}
			return m_instance;
		}
	}

    ////////////////////////////////////////////////////////////////
    // Private Members
    
    protected float  m_fMaxFlyHei                     = 800f; 

    ////////////////////////////////////////////////////////////////
    // Public Members
     
    public static float MaxFlyHei
    {
		get
		{
            // Reading through Instance creates the object on first use, so 800 applies until a
            // setter runs.
            return Instance.m_fMaxFlyHei;
		}
		set
		{
			Instance.m_fMaxFlyHei = value;
		}
    }
}
