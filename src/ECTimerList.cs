/*
 * Each Tick fires due timers from a snapshot of the list, so a callback may add or remove timers.
 * Every timer owns its callback's registry reference, which is released when the timer is removed,
 * when a one-shot fires, or when the owner is destroyed.
 */
using System;
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Timers that call a Lua function (a registry reference) every ttl seconds of game time, once or
/// repeating. A list registered with a GameObject stops and releases its timers once that object
/// is destroyed.
/// </summary>
public class ECTimerList
{
    private class Timer
    {
        public int id;
        public float ttl;
        public bool bOnce;
        public int cb;
        public float next;
    }

    /// <summary>
    /// Static, so ids are unique across all timer lists.
    /// </summary>
    private static int s_nextId = 1;
    private readonly List<Timer> m_timers = new List<Timer>();
    private GameObject m_owner;
    private bool m_bOwned = false;

    public static void RegisterTimerList(ECTimerList list, GameObject go)
    {
        list.m_owner = go;
        list.m_bOwned = true;
    }

    public int AddTimer(float ttl, bool bOnce, int cb)
    {
        Timer t = new Timer();
        t.id = s_nextId++;
        t.ttl = ttl;
        t.bOnce = bOnce;
        t.cb = cb;
        t.next = Time.time + ttl;
        m_timers.Add(t);
        return t.id;
    }

    public void RemoveTimer(int id)
    {
        Timer t = Find(id);
        if (t != null)
        {
            m_timers.Remove(t);
            Release(t);
        }
    }

    /// <summary>Starts the count again from now.</summary>
    public void ResetTimer(int id)
    {
        Timer t = Find(id);
        if (t != null)
        {
            t.next = Time.time + t.ttl;
        }
    }

    public void Tick()
    {
        // Unity's bool test on m_owner turns false once the registered object is destroyed; the
        // list is then emptied on its next Tick.
        if (m_bOwned && !m_owner)
        {
            foreach (Timer t in m_timers)
            {
                Release(t);
            }
            m_timers.Clear();
            return;
        }
        float now = Time.time;
        foreach (Timer t in m_timers.ToArray())
        {
            // Skips timers that are not yet due or that an earlier callback in this same Tick
            // removed.
            if (now < t.next || !m_timers.Contains(t))
            {
                continue;
            }
            if (t.bOnce)
            {
                // A one-shot leaves the list before its call, so the callback can no longer find
                // it by id.
                m_timers.Remove(t);
            }
            else
            {
                // Adding ttl keeps a steady beat. After a lagging frame it restarts from now, so a
                // timer fires at most once per Tick: with ttl 1, next 5 and now 7.5, next becomes
                // 8.5.
                t.next += t.ttl;
                if (t.next <= now)
                {
                    t.next = now + t.ttl;
                }
            }
            LuaDLL.lua_rawgeti(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, t.cb);
            // The callback gets the timer's id as its only argument.
            LuaDLL.lua_pushinteger(wLua.L.L, t.id);
            try
            {
                wLua.L.Call(1);
            }
            finally
            {
                // Released even if the Lua call throws.
                if (t.bOnce)
                {
                    Release(t);
                }
            }
        }
    }

    private Timer Find(int id)
    {
        foreach (Timer t in m_timers)
        {
            if (t.id == id)
            {
                return t;
            }
        }
        return null;
    }

    private static void Release(Timer t)
    {
        if (wLua.L != null)
        {
            LuaDLL.luaL_unref(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, t.cb);
        }
    }
}
