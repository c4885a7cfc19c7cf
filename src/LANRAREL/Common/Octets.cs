using System;
using System.IO;

namespace LANRAREL.Common
{
    /// <summary>
    /// A byte blob with a length; only the first size() bytes of buffer() are meaningful.
    /// </summary>
    public class Octets
    {
        private readonly byte[] m_data;
        private readonly int m_size;

        public Octets(byte[] data)
            : this(data, data == null ? 0 : data.Length)
        {
        }

        public Octets(byte[] data, int size)
        {
            if (data == null)
            {
                data = new byte[0];
            }
            if (size < 0 || size > data.Length)
            {
                throw new ArgumentOutOfRangeException("size");
            }
            m_data = data;
            m_size = size;
        }

        public byte[] buffer()
        {
            return m_data;
        }

        public int size()
        {
            return m_size;
        }
    }

    /// <summary>
    /// Sequential reader over received bytes. Integers are little-endian.
    /// </summary>
    public class OctetsStream
    {
        private readonly byte[] m_data;
        private int m_pos;

        public OctetsStream(byte[] data)
        {
            m_data = data == null ? new byte[0] : data;
            m_pos = 0;
        }

        /// <summary>
        /// Reads [int32 length][length bytes] from the current position and advances past them.
        /// </summary>
        public Octets unmarshal_Octets()
        {
            if (m_data.Length - m_pos < 4)
            {
                throw new EndOfStreamException("OctetsStream: no room for the Octets length");
            }
            int len = m_data[m_pos]
                | (m_data[m_pos + 1] << 8)
                | (m_data[m_pos + 2] << 16)
                | (m_data[m_pos + 3] << 24);
            if (len < 0 || len > m_data.Length - m_pos - 4)
            {
                throw new EndOfStreamException("OctetsStream: Octets length " + len + " exceeds the data");
            }
            byte[] bytes = new byte[len];
            Buffer.BlockCopy(m_data, m_pos + 4, bytes, 0, len);
            m_pos += 4 + len;
            return new Octets(bytes);
        }
    }
}
