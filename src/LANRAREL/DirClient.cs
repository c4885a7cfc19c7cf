/*
 * Fetches the directory server's version and server list on a worker thread and publishes them
 * under one lock for the polling main thread. Start resets the answer and stamps the request with
 * a new id. Fetch connects through Connect, reads both strings with ReadString and stores them
 * only if its id is still the latest. A failed or superseded fetch leaves HasGotInfo false, so
 * only the caller's own timeout ends the wait.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LANRAREL
{
    /// <summary>
    /// Client of the directory server. The server sends, without being asked,
    /// [int32 n][n bytes UTF-8 version XML][int32 m][m bytes UTF-8 server list] and closes.
    /// The request runs on a background thread; callers poll HasGotInfo() and do their own
    /// timing out.
    /// </summary>
    public class DirClient
    {
        private const int CONNECT_TIMEOUT_MS = 10000;
        private const int READ_TIMEOUT_MS = 10000;
        /// <summary>
        /// Upper bound on each length prefix, 16 MiB, so a corrupt header cannot make ReadString
        /// allocate an arbitrary buffer.
        /// </summary>
        private const int MAX_STRING_BYTES = 16 * 1024 * 1024;

        private static readonly DirClient s_instance = new DirClient();

        private readonly object m_lock = new object();
        private int m_requestId;        // bumped by each RequestInfo; older threads drop results
        private bool m_hasGotInfo;
        private string m_version;
        private string m_serverList;

        private DirClient()
        {
        }

        public static DirClient GetInstance()
        {
            return s_instance;
        }

        /// <summary>
        /// Forgets the previous answer and starts fetching a new one from address:port.
        /// </summary>
        public static void RequestInfo(string address, int port)
        {
            s_instance.Start(address, port);
        }

        public bool HasGotInfo()
        {
            lock (m_lock)
            {
                return m_hasGotInfo;
            }
        }

        public string GetVersion()
        {
            lock (m_lock)
            {
                return m_version;
            }
        }

        public string GetServerList()
        {
            lock (m_lock)
            {
                return m_serverList;
            }
        }

        private void Start(string address, int port)
        {
            int id;
            lock (m_lock)
            {
                // Resetting inside the same lock as the id bump means a poller never sees the old
                // answer paired with the new request.
                m_requestId++;
                id = m_requestId;
                m_hasGotInfo = false;
                m_version = null;
                m_serverList = null;
            }

            // The thread captures id rather than the field, so it can later tell whether a newer
            // request has replaced it.
            Thread thread = new Thread(delegate() { Fetch(id, address, port); });
            thread.IsBackground = true;
            thread.Name = "DirClient";
            thread.Start();
        }

        private void Fetch(int id, string address, int port)
        {
            string version;
            string serverList;
            try
            {
                using (TcpClient client = Connect(address, port))
                {
                    // Each blocking read gives up after 10 s with an exception, which lands in the
                    // catch below.
                    client.ReceiveTimeout = READ_TIMEOUT_MS;
                    BinaryReader br = new BinaryReader(client.GetStream());
                    version = ReadString(br);
                    serverList = ReadString(br);
                }
            }
            catch (Exception e)
            {
                // Failures of superseded requests are dropped silently; nothing is stored either
                // way.
                if (IsCurrent(id))
                {
                    UnityEngine.Debug.LogWarning("DirClient: request to " + address + ":" + port + " failed: " + e.Message);
                }
                return;
            }

            lock (m_lock)
            {
                if (id != m_requestId)
                {
                    return;     // superseded by a later RequestInfo
                }
                m_version = version;
                m_serverList = serverList;
                m_hasGotInfo = true;
            }
        }

        private bool IsCurrent(int id)
        {
            lock (m_lock)
            {
                return id == m_requestId;
            }
        }

        private static TcpClient Connect(string address, int port)
        {
            IPAddress[] addrs = Dns.GetHostAddresses(address);
            Exception last = new SocketException((int)SocketError.HostNotFound);
            foreach (IPAddress addr in addrs)
            {
                TcpClient client = new TcpClient(addr.AddressFamily);
                try
                {
                    // Each resolved address gets up to 10 s, so a host with three unreachable
                    // addresses can take 30 s before the last error is thrown; an empty address
                    // list throws the HostNotFound error.
                    if (client.ConnectAsync(addr, port).Wait(CONNECT_TIMEOUT_MS))
                    {
                        return client;
                    }
                    last = new TimeoutException("connect to " + addr + " timed out");
                }
                catch (AggregateException e)
                {
                    // Wait wraps connect errors in AggregateException; the inner one is kept as
                    // the error to report.
                    last = e.InnerException != null ? e.InnerException : e;
                }
                client.Close();
            }
            throw last;
        }

        private static string ReadString(BinaryReader br)
        {
            int len = br.ReadInt32();
            if (len < 0 || len > MAX_STRING_BYTES)
            {
                throw new InvalidDataException("bad string length " + len);
            }
            // ReadBytes returns fewer bytes only when the stream ends; for example, a prefix of 5
            // followed by 3 bytes and a close gives 3.
            byte[] bytes = br.ReadBytes(len);
            if (bytes.Length != len)
            {
                throw new EndOfStreamException("connection closed after " + bytes.Length + " of " + len + " bytes");
            }
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
