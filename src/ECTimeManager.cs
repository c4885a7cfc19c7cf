using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One skill cool-down: seconds left and its full length.</summary>
public class CoolDownItem
{
    public float CurTime;
    public float MaxTime;
}

/// <summary>
/// Server time and cool-downs. The server's time sync (protocol 31) gives its GMT seconds and its
/// millisecond time stamp; both then run on from the moment the sync arrived.
/// </summary>
public class ECTimeManager
{
    public static double ServerDeltaTime = 0;
    public static byte MoveStampSn = 0;

    private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private bool m_bSynced = false;
    private int m_serverGMTTime;
    private int m_serverTimeStamp;
    private float m_syncRealtime;
    private readonly Dictionary<int, CoolDownItem> m_coolDowns = new Dictionary<int, CoolDownItem>();

    public static double GetMillisecondsFromEpoch()
    {
        return (DateTime.UtcNow - s_epoch).TotalMilliseconds;
    }

    public static double GetMillisecondsFromStart()
    {
        return Time.realtimeSinceStartup * 1000.0;
    }

    /// <summary>recvTime is the realtime second the packet arrived; start the server's GMT seconds; end its time stamp in ms.</summary>
    public void OnCmd_ServerTimeStamp(float recvTime, int start, int end)
    {
        m_serverGMTTime = start;
        m_serverTimeStamp = end;
        m_syncRealtime = recvTime;
        m_bSynced = true;
    }

    /// <summary>The server's GMT seconds now; the local clock until the first sync.</summary>
    public int GetServerGMTTime()
    {
        if (!m_bSynced)
        {
            return (int)(GetMillisecondsFromEpoch() / 1000.0);
        }
        return m_serverGMTTime + (int)(Time.realtimeSinceStartup - m_syncRealtime);
    }

    /// <summary>The server's millisecond time stamp now, as the move packets carry it.</summary>
    public int GetSeverTimeStampDelta()
    {
        if (!m_bSynced)
        {
            return (int)GetMillisecondsFromStart();
        }
        return m_serverTimeStamp + (int)((Time.realtimeSinceStartup - m_syncRealtime) * 1000.0f);
    }

    /// <summary>Starts (or restarts) cool-down index with maxTime seconds.</summary>
    public void SetCoolDown(int index, float maxTime)
    {
        CoolDownItem item = new CoolDownItem();
        item.CurTime = maxTime;
        item.MaxTime = maxTime;
        m_coolDowns[index] = item;
    }

    public CoolDownItem GetCoolDownData(int index)
    {
        CoolDownItem item;
        return m_coolDowns.TryGetValue(index, out item) ? item : null;
    }

    public void Tick(float fDeltaTime)
    {
        foreach (CoolDownItem item in m_coolDowns.Values)
        {
            item.CurTime = Math.Max(0.0f, item.CurTime - fDeltaTime);
        }
    }
}
