// Stand-in for the game's game server (not rebuilt): only enough to talk to the client.
// Every frame both ways is [uint16 protocolType][int32 payloadLength][payload]:
//   1 GameDataSend  (server->client) payload [int32 n][n bytes game-data packet]
//   2 PlayerCommand (client->server) payload [uint16 commandType][command body]
//   3 KeepAlive     (both ways)      empty payload, echoed back at once

using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
    public class GameServer
    {
        private const ushort PRTC_GAME_DATA_SEND = 1;
        private const ushort PRTC_PLAYER_COMMAND = 2;
        private const ushort PRTC_KEEP_ALIVE = 3;
        private const int MAX_PAYLOAD = 16 * 1024 * 1024;
        private const ushort MOVE_HAS_FACE_DIR = 0x0010;

        private readonly List<byte[]> m_packets;

        public GameServer(List<byte[]> packets)
        {
            m_packets = packets;
        }

        /// <summary>
        /// One packet per line as hex bytes; whitespace is ignored, '#' starts a comment and
        /// blank lines are skipped.
        /// </summary>
        public static List<byte[]> LoadPackets(string path)
        {
            List<byte[]> packets = new List<byte[]>();
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                int hash = line.IndexOf('#');
                if (hash >= 0)
                {
                    line = line.Substring(0, hash);
                }
                StringBuilder hex = new StringBuilder();
                foreach (char c in line)
                {
                    if (!char.IsWhiteSpace(c))
                    {
                        hex.Append(c);
                    }
                }
                if (hex.Length == 0)
                {
                    continue;
                }
                try
                {
                    packets.Add(Convert.FromHexString(hex.ToString()));
                }
                catch (FormatException)
                {
                    throw new FormatException(path + ":" + (i + 1) + ": bad hex (need an even number of hex digits)");
                }
            }
            return packets;
        }

        public void Run(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("game server listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(delegate() { Serve(client); });
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            string peer = client.Client.RemoteEndPoint.ToString();
            Console.WriteLine("game: client " + peer + " connected");
            try
            {
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                BinaryReader br = new BinaryReader(stream);

                foreach (byte[] packet in m_packets)
                {
                    byte[] payload = new byte[4 + packet.Length];
                    BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(payload, 0, 4), packet.Length);
                    Buffer.BlockCopy(packet, 0, payload, 4, packet.Length);
                    WriteFrame(stream, PRTC_GAME_DATA_SEND, payload);
                }
                Console.WriteLine("sent " + m_packets.Count + " game-data packets");

                while (true)
                {
                    byte[] header = ReadExactly(stream, 6);
                    if (header == null)
                    {
                        break;
                    }
                    ushort type = U16(header, 0);
                    int len = I32(header, 2);
                    if (len < 0 || len > MAX_PAYLOAD)
                    {
                        Console.WriteLine("game: bad frame length " + len + " from " + peer + ", closing");
                        break;
                    }
                    byte[] payload = ReadExactly(stream, len);
                    if (payload == null)
                    {
                        Console.WriteLine("game: " + peer + " closed in the middle of a frame");
                        break;
                    }

                    if (type == PRTC_PLAYER_COMMAND)
                    {
                        Console.WriteLine(DescribeCommand(payload));
                    }
                    else if (type == PRTC_KEEP_ALIVE)
                    {
                        Console.WriteLine("keepalive");
                        WriteFrame(stream, PRTC_KEEP_ALIVE, new byte[0]);
                    }
                    else
                    {
                        Console.WriteLine("game: unexpected frame type=" + type + " payload=" + Hex(payload, 0));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("game: client " + peer + " error: " + e.Message);
            }
            finally
            {
                client.Close();
            }
            Console.WriteLine("game: client " + peer + " disconnected");
        }

        private static string DescribeCommand(byte[] payload)
        {
            if (payload.Length < 2)
            {
                return "cmd bad PlayerCommand payload=" + Hex(payload, 0);
            }
            ushort type = U16(payload, 0);
            string name;
            if (type == 1)
            {
                name = "player_move";
            }
            else if (type == 116)
            {
                name = "player_skill_move";
            }
            else
            {
                return "cmd type=" + type + " payload=" + Hex(payload, 2);
            }

            // pos(3 x float32) timestamp(int32) flags move_dir use_time speed(uint16) move_stamp(byte)
            const int FIXED = 2 + 12 + 4 + 8 + 1;
            if (payload.Length < FIXED)
            {
                return "cmd " + name + " type=" + type + " short payload=" + Hex(payload, 2);
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            float x = F32(payload, 2);
            float y = F32(payload, 6);
            float z = F32(payload, 10);
            int timestamp = I32(payload, 14);
            ushort flags = U16(payload, 18);
            ushort moveDir = U16(payload, 20);
            ushort useTime = U16(payload, 22);
            ushort speed = U16(payload, 24);
            byte moveStamp = payload[26];
            int end = FIXED;
            string faceDir = "-";
            if ((flags & MOVE_HAS_FACE_DIR) != 0)
            {
                if (payload.Length < FIXED + 2)
                {
                    return "cmd " + name + " type=" + type + " short payload (face_dir missing)=" + Hex(payload, 2);
                }
                faceDir = U16(payload, FIXED).ToString(inv);
                end += 2;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("cmd ").Append(name).Append(" type=").Append(type);
            sb.Append(string.Format(inv, " pos=({0:F2},{1:F2},{2:F2})", x, y, z));
            sb.Append(" timestamp=").Append(timestamp.ToString(inv));
            sb.Append(" flags=0x").Append(flags.ToString("X4", inv)).Append('[').Append(FlagNames(flags)).Append(']');
            sb.Append(" move_dir=").Append(moveDir.ToString(inv));
            sb.Append(" face_dir=").Append(faceDir);
            sb.Append(" use_time=").Append(useTime.ToString(inv));
            sb.Append(" speed=").Append(speed.ToString(inv));
            sb.Append(" move_stamp=").Append(moveStamp.ToString(inv));
            if (payload.Length > end)
            {
                sb.Append(" extra=").Append(Hex(payload, end));
            }
            return sb.ToString();
        }

        private static string FlagNames(ushort flags)
        {
            string[] names = { "WALK", "FLY", "FREEFALL", "STOP", "HAS_FACE_DIR" };
            List<string> parts = new List<string>();
            for (int bit = 0; bit < names.Length; bit++)
            {
                if ((flags & (1 << bit)) != 0)
                {
                    parts.Add(names[bit]);
                }
            }
            int unknown = flags & ~((1 << names.Length) - 1);
            if (unknown != 0)
            {
                parts.Add("0x" + unknown.ToString("X4", CultureInfo.InvariantCulture));
            }
            return parts.Count == 0 ? "NONE" : string.Join("|", parts);
        }

        private static string Hex(byte[] data, int start)
        {
            if (data.Length <= start)
            {
                return "-";
            }
            return Convert.ToHexString(data, start, data.Length - start).ToLowerInvariant();
        }

        private static ushort U16(byte[] data, int offset)
        {
            return BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(data, offset, 2));
        }

        private static int I32(byte[] data, int offset)
        {
            return BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(data, offset, 4));
        }

        private static float F32(byte[] data, int offset)
        {
            return BinaryPrimitives.ReadSingleLittleEndian(new ReadOnlySpan<byte>(data, offset, 4));
        }

        private static void WriteFrame(Stream stream, ushort type, byte[] payload)
        {
            byte[] frame = new byte[6 + payload.Length];
            BinaryPrimitives.WriteUInt16LittleEndian(new Span<byte>(frame, 0, 2), type);
            BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(frame, 2, 4), payload.Length);
            Buffer.BlockCopy(payload, 0, frame, 6, payload.Length);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Reads exactly count bytes; returns null if the peer closed first.
        /// </summary>
        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buf = new byte[count];
            int got = 0;
            while (got < count)
            {
                int n = stream.Read(buf, got, count - got);
                if (n <= 0)
                {
                    return null;
                }
                got += n;
            }
            return buf;
        }
    }
}
