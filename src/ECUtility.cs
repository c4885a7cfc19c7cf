using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Movement constants and helpers shared by the behaviours: ground height, packed directions
/// and the walkable-map line check.
/// </summary>
public static class ECUtility
{
    public static float s_MoveRaiseHei = 2.0f;          // probe height above a position when looking for ground
    public static float s_MoveFreefallHei = 1.0f;       // a drop deeper than this starts a free fall
    public static float s_fPlayerTurnSpeed = 720.0f;    // degrees per second on the ground
    public static float s_fPlayerTurnSpeed_Fly = 360.0f;
    public static float s_Gravity = -9.8f;              // downward, so negative
    public static float s_fFreeFallMaxSpeed = -30.0f;   // fall speed cap, negative like gravity
    public static float s_fTraceForwardDist = 0.5f;     // how far ahead a move looks for buildings
    public static float s_fPlayerMoveExt = 0.3f;        // radius of the player's body for those casts
    public static float s_fLineCheckStep = 0.5f;        // spacing of walkable-map samples along a line

    /// <summary>Wall-clock seconds, counting while the game is paused.</summary>
    public static double GetTime()
    {
        return Time.realtimeSinceStartup;
    }

    /// <summary>Height of the terrain under pos, or fDefault where there is no terrain.</summary>
    public static float GetTerrainHeight(Vector3 pos, float fDefault)
    {
        Terrain terrain = Terrain.activeTerrain;
        if (terrain == null)
        {
            return fDefault;
        }
        return terrain.SampleHeight(pos) + terrain.transform.position.y;
    }

    /// <summary>
    /// Height of the first building or terrain surface below pos; without one, the terrain height or
    /// fDefault.
    /// </summary>
    public static float GetSupportPlaneHeight(Vector3 pos, float fDefault = 0.0f)
    {
        RaycastHit hit;
        if (Physics.Raycast(pos, Vector3.down, out hit, float.PositiveInfinity, LayerMask.GetMask("Building", "Terrain")))
        {
            return hit.point.y;
        }
        return GetTerrainHeight(pos, fDefault);
    }

    /// <summary>
    /// Horizontal direction packed in the low 8 bits: 0 is +z, counting clockwise seen from above
    /// in 256 steps (64 is +x).
    /// </summary>
    public static ushort CompressDirH2(float x, float z)
    {
        double a = Math.Atan2(x, z);
        if (a < 0)
        {
            a += 2 * Math.PI;
        }
        return (ushort)((int)Math.Round(a / (2 * Math.PI) * 256) & 0xFF);
    }

    /// <summary>Fixed point with 8 fraction bits: 5.0 gives 1280.</summary>
    public static int FLOATTOFIX8(float f)
    {
        return (int)(f * 256.0f);
    }

    /// <summary>
    /// Walks from start to end on the walkable map (reachable cells when bReachable, else movable
    /// cells). False at the first blocked sample, with outPos the last good point; true with outPos
    /// at end when the whole line is clear.
    /// </summary>
    public static bool CheckLinePointAvailable(bool bReachable, Vector3 start, Vector3 end, ref Vector3 outPos)
    {
        Vector3 d = end - start;
        d.y = 0;
        int steps = Math.Max(1, (int)Math.Ceiling(d.magnitude / s_fLineCheckStep));
        Vector3 last = start;
        for (int i = 1; i <= steps; ++i)
        {
            Vector3 p = Vector3.Lerp(start, end, (float)i / steps);
            bool ok = bReachable ? AutoMove.exp_GetPixel_Reachable(p.x, p.z) : AutoMove.exp_GetPixel_Movable(p.x, p.z);
            if (!ok)
            {
                outPos = last;
                return false;
            }
            last = p;
        }
        outPos = end;
        return true;
    }
}

/// <summary>The native runtime's walkable-map queries for auto-move.</summary>
public static class AutoMove
{
    private const string DLL_NAME = "AngelicaMobile";

    [DllImport(DLL_NAME, EntryPoint = "exp_GetPixel_Reachable")]
    public static extern bool exp_GetPixel_Reachable(float x, float z);

    [DllImport(DLL_NAME, EntryPoint = "exp_GetPixel_Movable")]
    public static extern bool exp_GetPixel_Movable(float x, float z);
}

/// <summary>State of the host's pushed moves shared by every behaviour.</summary>
public static class ECHostComponentInfo
{
    /// <summary>Move time not yet reported to the server, in seconds.</summary>
    public static float m_fSyncPushMoveTimer = 0.0f;

    public static void RestHostComponentInfo()
    {
        m_fSyncPushMoveTimer = 0.0f;
    }
}
