using System;
using System.Collections.Generic;

/// <summary>
/// Per-type pools of finished behaviours, indexed by BehaviorType value, each holding up to
/// MaxCacheNum entries.
/// </summary>
public class ECBehaviorCache
{
    private const int CachedTypeCount = 14;

    /// <summary>
    /// Entry order must match BehaviorType values 0 to 13; a zero means that type is never pooled.
    /// </summary>
    private static int[] MaxCacheNum = {
		100,		//Move 当前项目中最多的行为是Move，流程的序号紧跟Idle,通过序号加数组索引的方式获取流程
		2,			//Charge
		2,			//SlideStep
		0,			//Knockback
		0,			//Knockdown,
		0,			//Push
		0,			//DragToPos
		0,			//Fly
		2,			//Turn
		2,			//Jump
		2,			//HPMove
		2,			//HPJoystickMove
		0,			//HPArcMove
		0			//HPAutoMove
	};

    public static ECBehaviorCache Instance = new ECBehaviorCache();

    private LinkedList<ECBehavior>[] m_cache = new LinkedList<ECBehavior>[CachedTypeCount];

    private ECBehaviorCache()
    {
        if (MaxCacheNum.Length != CachedTypeCount)
        {
            throw new Exception("MaxCacheNum");
        }

        for (int i = 0; i < CachedTypeCount; ++i)
        {
            m_cache[i] = new LinkedList<ECBehavior>();
        }
    }

    public ECBehavior GetBehavior(BehaviorType tp)
    {
        // Type values outside 0 to 13 throw an index exception.
        LinkedList<ECBehavior> cache = m_cache[(int)tp];
        if (cache.Count == 0)
        {
            return null;
        }

        // Takes from the tail, so the most recently cached behaviour is reused first.
        ECBehavior beh = cache.Last.Value;
        cache.RemoveLast();
        return beh;
    }

    public void CacheBehavior(ECBehavior beh)
    {
        // Detaches the owner and marks it valid again before pooling. Once a pool is full the
        // behaviour is dropped.
        beh.ECObj = null;
        beh.IsValid = true;

        LinkedList<ECBehavior> cache = m_cache[(int)beh.Type];
        if (cache.Count < MaxCacheNum[(int)beh.Type])
        {
            cache.AddLast(beh);
        }
    }

    public void Clear()
    {
        for (int i = 0; i < CachedTypeCount; ++i)
        {
            m_cache[i].Clear();
        }
    }
}
