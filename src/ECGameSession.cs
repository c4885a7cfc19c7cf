/*
 * Opens one TCP connection on a background thread, which flushes queued frames, starts a
 * keep-alive thread and then reads frames until the stream fails. Frames sent before the
 * connection exists wait in m_pending and are written under m_lock, the lock Send also holds, so
 * they go out in order. Keep-alive replies update KeepAlive's timing, and game-data frames become
 * a CommonData handed to Lua through MainThreadTask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using LANRAREL;
using LANRAREL.Common;
using LuaInterface;
using UnityEngine;

/// <summary>
/// The connection to the game server at EntryPoint's ServerIP:ServerPort. Frames in both
/// directions are [uint16 protocol][int32 length][payload]: 1 GameDataSend (server to client, an
/// Octets with one game-data packet), 2 PlayerCommand (client to server, [uint16 command type][the
/// command's marshal bytes]), 3 KeepAlive (answered by the server). A received protocol reaches
/// the Lua global OnPrtc_&lt;name&gt; on the main thread with a CommonData.
/// </summary>
public class ECGameSession
{
    private const ushort PRTC_GAMEDATASEND = 1;
    private const ushort PRTC_PLAYERCOMMAND = 2;
    private const ushort PRTC_KEEPALIVE = 3;

    public static Dictionary<int, int> GameDataSendFilterList = new Dictionary<int, int>();
    public static float KeepAliveInterval = 5.0f;

    private static ECGameSession m_instance = null;

    private readonly object m_lock = new object();
    private TcpClient m_client;
    private NetworkStream m_stream;
    private readonly List<byte[]> m_pending = new List<byte[]>();

    public static ECGameSession Instance()
    {
        if (m_instance == null)
        {
            m_instance = new ECGameSession();
            // The first call starts connecting and returns before the connection is made; sends in
            // the meantime are queued.
            m_instance.Connect(EntryPoint.Instance.ServerIP, EntryPoint.Instance.ServerPort);
        }
        return m_instance;
    }

    private void Connect(string ip, int port)
    {
        Thread t = new Thread(delegate()
        {
            try
            {
                TcpClient client = new TcpClient();
                client.Connect(ip, port);
                lock (m_lock)
                {
                    m_client = client;
                    m_stream = client.GetStream();
                    foreach (byte[] frame in m_pending)
                    {
                        m_stream.Write(frame, 0, frame.Length);
                    }
                    m_pending.Clear();
                }
                Debug.Log(string.Format("game session connected to {0}:{1}", ip, port));
                new Thread(KeepAliveLoop) { IsBackground = true }.Start();
                // The read loop runs on this connection thread and keeps it alive until the stream
                // ends.
                ReceiveLoop(m_stream);
            }
            catch (Exception e)
            {
                // A failed connect, or any read error that is not an IOException, ends up here and
                // is only logged.
                Debug.LogWarning(string.Format("game session {0}:{1}: {2}", ip, port, e.Message));
            }
        });
        t.IsBackground = true;
        t.Start();
    }

    public void SendGameData(Command cmd)
    {
        MemoryStream body = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(body);
        // The payload begins with the command type as a uint16, followed by whatever cmd.marshal
        // writes.
        bw.Write((ushort)cmd.type);
        cmd.marshal(bw);
        Send(PRTC_PLAYERCOMMAND, body.ToArray());
    }

    private void Send(ushort protocol, byte[] payload)
    {
        MemoryStream frame = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(frame);
        // BinaryWriter writes little-endian, so an empty keep-alive frame is the 6 bytes 03 00 00
        // 00 00 00.
        bw.Write(protocol);
        bw.Write(payload.Length);
        bw.Write(payload);
        byte[] bytes = frame.ToArray();
        lock (m_lock)
        {
            if (m_stream == null)
            {
                // Not connected yet, so the frame is queued for the connect thread to write once
                // the stream exists.
                m_pending.Add(bytes);
                return;
            }
            try
            {
                m_stream.Write(bytes, 0, bytes.Length);
            }
            catch (IOException e)
            {
                Debug.LogWarning("game session send failed: " + e.Message);
            }
        }
    }

    private void KeepAliveLoop()
    {
        while (m_client != null && m_client.Connected)
        {
            // IsSending stays true until ReceiveLoop sees the reply and clears it, so the two
            // fields bracket one round trip.
            KeepAlive.Lastsend = Time.realtimeSinceStartup;
            KeepAlive.IsSending = true;
            Send(PRTC_KEEPALIVE, new byte[0]);
            // KeepAliveInterval is read on each pass, so a change takes effect from the next
            // sleep.
            Thread.Sleep((int)(KeepAliveInterval * 1000));
        }
    }

    private void ReceiveLoop(NetworkStream stream)
    {
        BinaryReader br = new BinaryReader(stream);
        while (true)
        {
            ushort protocol;
            byte[] payload;
            try
            {
                protocol = br.ReadUInt16();
                // An EndOfStreamException at the stream's end is also an IOException, so a closed
                // connection ends the loop.
                payload = br.ReadBytes(br.ReadInt32());
            }
            catch (IOException)
            {
                break;
            }
            float now = Time.realtimeSinceStartup;
            // Frames of any protocol other than 1 and 3 are read and dropped.
            if (protocol == PRTC_KEEPALIVE)
            {
                KeepAlive.LastReceive = now;
                KeepAlive.IsSending = false;
            }
            else if (protocol == PRTC_GAMEDATASEND)
            {
                CommonData data = new CommonData(new OctetsStream(payload), now);
                // data is declared fresh on each pass, so each deferred dispatch captures its own
                // packet.
                MainThreadTask.Run(delegate() { Dispatch("GameDataSend", data); });
            }
        }
        Debug.LogWarning("game session closed");
    }

    private static void Dispatch(string name, CommonData data)
    {
        IntPtr L = wLua.L.L;
        // For game data the handler is OnPrtc_GameDataSend; if it is not a function, the pushed
        // value is popped so the stack stays balanced.
        LuaDLL.lua_getglobal(L, "OnPrtc_" + name);
        if (!LuaDLL.lua_isfunction(L, -1))
        {
            LuaDLL.lua_pop(L, 1);
            Debug.LogWarning("no handler for protocol " + name);
            return;
        }
        LuaStatic.addGameObject2Lua(L, data, "CommonData");
        // Called with one argument, the CommonData userdata pushed just above.
        wLua.L.Call(1);
    }
}
