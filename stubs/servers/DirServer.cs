// Stand-in for the game's directory server (not rebuilt): only enough to talk to the client.
// Each connection gets [int32 n][n bytes UTF-8 version XML][int32 m][m bytes UTF-8 server list]
// and is then closed; the client sends nothing.

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Servers
{
    public class DirServer
    {
        private readonly byte[] m_answer;
        private readonly int m_versionBytes;
        private readonly int m_serverListBytes;

        public DirServer(string version, string serverList)
        {
            byte[] v = new UTF8Encoding(false).GetBytes(version);
            byte[] s = new UTF8Encoding(false).GetBytes(serverList);
            m_versionBytes = v.Length;
            m_serverListBytes = s.Length;

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(v.Length);
            bw.Write(v);
            bw.Write(s.Length);
            bw.Write(s);
            bw.Flush();
            m_answer = ms.ToArray();
        }

        public void Run(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("dir server listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                string peer = client.Client.RemoteEndPoint.ToString();
                try
                {
                    client.GetStream().Write(m_answer, 0, m_answer.Length);
                    client.Client.Shutdown(SocketShutdown.Send);
                    Console.WriteLine("dir: answered " + peer + " (version " + m_versionBytes
                        + " bytes, server list " + m_serverListBytes + " bytes)");
                }
                catch (Exception e)
                {
                    Console.WriteLine("dir: failed to answer " + peer + ": " + e.Message);
                }
                finally
                {
                    client.Close();
                }
            }
        }
    }
}
