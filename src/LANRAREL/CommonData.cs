namespace LANRAREL
{
    /// <summary>
    /// Timing attached to a received packet.
    /// </summary>
    public class SyncInfo
    {
        public float RecvTime;  // client realtime seconds when the packet arrived
    }

    /// <summary>
    /// One received session packet handed to the Lua handlers, with its arrival time.
    /// </summary>
    public class CommonData
    {
        public SyncInfo Syncinfo = new SyncInfo();

        private readonly LANRAREL.Common.OctetsStream m_data;

        public CommonData(LANRAREL.Common.OctetsStream data, float recvTime)
        {
            m_data = data;
            Syncinfo.RecvTime = recvTime;
        }

        public LANRAREL.Common.OctetsStream GetData()
        {
            return m_data;
        }
    }
}
