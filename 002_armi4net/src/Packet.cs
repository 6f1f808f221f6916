/*
 * Holds one framed message as a list of pooled ByteBuffers plus a separate 8-byte header, and is
 * fixed at construction as either sending or receiving. On the sending side the inserter fills
 * buffers, and commit prepends a header carrying the total length, the version and a CRC, then
 * pushes the buffers to a stream. commit can be called again to resume after a partial write. On
 * the receiving side parseHeader validates the header and allocates payload buffers. The extractor
 * is bound to those buffers on its first access. destroy returns the payload buffers to the pool
 * but keeps the header buffer.
 */
namespace
	armi4net.binenc
{

	using System;
	using log4net;
    using System.Reflection;

	using System.Collections.Generic;

	using armi4net.internals;

	/// <summary>
	/// Acts as a container of <c>ByteBuffer</c> which builds serializd object requests or replies.
	/// </summary>
    internal class Packet : IPacket
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal const int Sending = 0x01;
        internal const int Receiving = 0x02;
        /// <summary>
        /// The header holds an int total length, the major and minor version bytes, and a CRC16
        /// stored as a short.
        /// </summary>
        internal const int HeaderLength = 8;

        internal const byte MajorVersion = 0;
        internal const byte MinorVersion = 1;

        private ICore m_Core;
        private ByteBufferPool m_ByteBufferPool;
        private int m_Direction;
        private bool m_bIsInitialized;
        private AnyIO m_AnyIO;

        protected internal PacketInserter m_PacketInserter;
        protected internal PacketExtractor m_PacketExtractor;

        protected internal List<ByteBuffer> m_ByteBufferList;
        protected internal ByteBuffer m_bufferHeader;
        /// <summary>
        /// Stays −1 until parseHeader sets the payload length.
        /// </summary>
        internal int m_nBytesLeftToRecv;
        /// <summary>
        /// Index of the next buffer to send or fill. It stays −1 until prepareCommitPacket or
        /// parseHeader sets it to 0.
        /// </summary>
        internal int m_nCurrentByteBuffer;

        internal int m_PacketLen;
        private byte m_Major, m_Minor;
        private short m_Reserved;

        internal Packet(ICore theCore, AnyIO anyIO, ByteBufferPool byteBufferPool, int direction)
        {
            m_Core = theCore;
            m_AnyIO = anyIO;
            m_ByteBufferPool = byteBufferPool;
            m_Direction = direction;
            m_bIsInitialized = false;
            m_ByteBufferList = new List<ByteBuffer>();
            m_bufferHeader = new ByteBuffer(HeaderLength);

            m_PacketInserter = new PacketInserter(this, theCore, m_AnyIO, m_ByteBufferPool, m_ByteBufferList);
            m_PacketExtractor = new PacketExtractor(this, theCore, m_AnyIO);

            // A sending packet gets its first buffer immediately. A receiving packet is
            // initialized lazily by the PacketExtractor getter.
            if (m_Direction == Sending)
            {
                m_PacketInserter.addNewBuffer();
                m_bIsInitialized = true;
            }
            m_nBytesLeftToRecv = -1;
            m_nCurrentByteBuffer = -1;
        }

        public armi4net.ICore Core
        {
            get { return m_Core; }
        }

        public IPacketExtractor PacketExtractor
        {
            get
            {
                // Each direction exposes only its own side; the wrong accessor throws
                // InternalException.
                if (m_Direction == Sending)
                    throw new InternalException("cannot extract from a package that is to be sent");

                if (!m_bIsInitialized)
                    initReceive();

                return m_PacketExtractor;
            }
        }

        private void initReceive()
        {
            m_PacketExtractor.initBuffers(m_ByteBufferList);
            m_bIsInitialized = true;
        }

        public IPacketInserter PacketInserter
        {
            get
            {
                if (m_Direction == Receiving)
                    throw new InternalException("cannot insert on a received package");

                return m_PacketInserter;
            }
        }

        /// <summary>
        /// The header buffer is owned by the packet and sized 8, so it is removed before free,
        /// which would otherwise push it into the pool.
        /// </summary>
        public void destroy()
        {
            // 
            // destroy for re-use
            // 
            if ((m_ByteBufferList.Count > 0) && (m_ByteBufferList[0] == m_bufferHeader))
                m_ByteBufferList.RemoveAt(0);	// destroy header

            m_ByteBufferPool.free(m_ByteBufferList);
        }

        /// <summary>
        /// Returns false when the stream takes nothing or leaves part of a buffer unsent. The
        /// caller retries later, and sending resumes at m_nCurrentByteBuffer.
        /// </summary>
        public bool commit(IWriteDataStream writeDataStream)
        {

            // Once the header sits at index 0 the packet is already prepared, so a retry does not
            // flip the buffers twice or insert a second header.
            if (m_ByteBufferList[0] != m_bufferHeader)
                prepareCommitPacket();

            while (m_nCurrentByteBuffer < m_ByteBufferList.Count)
            {
                ByteBuffer byteBuffer = m_ByteBufferList[m_nCurrentByteBuffer];
                try
                {
                    if (writeDataStream.send(byteBuffer) == 0)
                        return false;

                    // A partial write leaves bytes remaining; the index is not advanced, so the
                    // retry resends the rest of this buffer.
                    if (byteBuffer.HasRemaining)
                        return false;

                    m_nCurrentByteBuffer++;
                }
                catch (System.Exception e)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("commit", e);
                    }
                    // Any failure from the stream is logged and rethrown wrapped, with the
                    // original as its inner exception.
                    throw new System.Exception("commit", e);
                }
            }

            return true;
        }

        /// <summary>
        /// Flips every buffer for reading and sums their Limits. For example, buffers holding 16384
        /// and 100 bytes give 16484 + 8 = 16492, so the length field counts the header too.
        /// </summary>
        internal void prepareCommitPacket()
        {
            m_PacketLen = 0;

            for (int i = 0; i < m_ByteBufferList.Count; i++)
            {
                ByteBuffer byteBuffer = (ByteBuffer)m_ByteBufferList[i];
                byteBuffer.Flip();
                m_PacketLen += byteBuffer.Limit;
            }
            m_PacketLen += HeaderLength;

            commitHeader();
            m_ByteBufferList.Insert(0, m_bufferHeader);
            m_nCurrentByteBuffer = 0;
        }

        private void commitHeader()
        {
            m_bufferHeader.Clear();
            m_bufferHeader.putInt(m_PacketLen);
            m_bufferHeader.put(MajorVersion);
            m_bufferHeader.put(MinorVersion);

            // The CRC covers only the header bytes before the CRC field: the length and both
            // version bytes.
            m_Reserved = CRC16.compute(m_bufferHeader.Array, (int)(ByteBuffer.SIZEOF_INT + ByteBuffer.SIZEOF_BYTE + ByteBuffer.SIZEOF_BYTE));
            m_bufferHeader.putShort(m_Reserved);

            // The header is flipped so the stream reads it from the start.
            m_bufferHeader.Flip();		        // ->reading
        }

        /// <summary>
        /// Expects the received header bytes to be in m_bufferHeader. The checks run in order: CRC,
        /// then version 0.1, then a length of at least 8, and each failure throws
        /// InternalException. A length of 16492 leaves 16484 payload bytes, which alloc turns into
        /// two buffers, the second limited to 100.
        /// </summary>
        internal void parseHeader()
        {
            short reserved;

            m_bufferHeader.Flip();
            m_bufferHeader.getInt(ref m_PacketLen);
            m_bufferHeader.getByte(ref m_Major);
            m_bufferHeader.getByte(ref m_Minor);
            m_bufferHeader.getShort(ref m_Reserved);

            // The CRC is recomputed over the same leading bytes the sender covered.
            reserved = CRC16.compute(m_bufferHeader.Array, (int)(ByteBuffer.SIZEOF_INT + ByteBuffer.SIZEOF_BYTE + ByteBuffer.SIZEOF_BYTE));

            if (m_Reserved != reserved)
                throw new InternalException("packet-header CRC invalid");

            if (m_Major != MajorVersion || m_Minor != MinorVersion)
                throw new InternalException("packet version mismatch, epxected '" + MajorVersion + "."
                    + MinorVersion + "' but got '" + m_Major + "." + m_Minor + "'");

            if (m_PacketLen < HeaderLength)
                throw new InternalException("packet length invalid: '" + m_PacketLen + "'");

            m_nBytesLeftToRecv = m_PacketLen - HeaderLength;

            // Appends buffers whose combined Limits equal the payload length exactly.
            m_ByteBufferPool.alloc(m_ByteBufferList, m_nBytesLeftToRecv);

            m_nCurrentByteBuffer = 0;
        }
    }
}
