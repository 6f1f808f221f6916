/*
 * A binary wire protocol whose outgoing packets and receivers all share one buffer pool and one
 * AnyIO. It can also store a single record to, or load one from, a plain byte array. storeRecord
 * serializes through a sending packet and copies out every buffer after the header buffer.
 * loadRecord wraps the array as the only body buffer of a receiving packet and extracts from it.
 */
using log4net;

#pragma warning disable 1591

namespace armi4net.binenc
{
    internal class PacketProtocol : IPacketProtocol
    {
        private static readonly ILog logger = LogManager.GetLogger (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ByteBufferPool m_ByteBufferPool;
        private AnyIO m_AnyIO;

        /// <summary>
        /// Buffers of nBufferSize bytes come from this single pool for everything the protocol
        /// creates.
        /// </summary>
        internal PacketProtocol(int nBufferSize)
        {
            m_ByteBufferPool = new ByteBufferPool(nBufferSize);
            m_AnyIO = new AnyIO();
        }
        #region IPacketProtocol Members

        public string Name
        {
            get { return "binary"; }
        }

        public IPacket createOutPacket(ICore theCore)
        {
            if (logger.IsDebugEnabled)
                logger.Debug("createOutPacket");
            return new Packet(theCore, m_AnyIO, m_ByteBufferPool,
                Packet.Sending);
        }

        public IPacketReceiver createPacketReceiver(ICore theCore)
        {
            if (logger.IsDebugEnabled)
                logger.Debug("createPacketReceiver");
            return new PacketReceiver(theCore, m_AnyIO, m_ByteBufferPool);
        }
        public void storeRecord(IRecord record,  out byte[] arrayBytes)
        {
            if (logger.IsDebugEnabled)
                logger.Debug("storeRecord");
            Packet packet = new Packet(null, m_AnyIO, m_ByteBufferPool,
                Packet.Sending);
            IPacketInserter inserter = (IPacketInserter)packet.PacketInserter;
            record.insertSelf(inserter);
            packet.prepareCommitPacket();
            // for some reason the packet-header is always in m_ByteBufferList[0]
            arrayBytes = new byte[packet.m_PacketLen - 8];
            ByteBuffer buffer = new ByteBuffer(arrayBytes);
            for (int i = 1; i < packet.m_ByteBufferList.Count; i++)
                buffer.put(packet.m_ByteBufferList[i]);
            packet.destroy();
        }

        public void loadRecord(IRecord record, byte[] arrayBytes)
        {
            if (logger.IsDebugEnabled)
                logger.Debug("loadRecord");
            Packet packet = new Packet(null, m_AnyIO, m_ByteBufferPool, Packet.Receiving);
            packet.m_ByteBufferList.Add(new ByteBuffer(arrayBytes));
            IPacketExtractor extractor = (IPacketExtractor)packet.PacketExtractor;
            record.extractSelf(extractor);
            // Clearing the list first keeps the buffer that wraps the caller's array out of
            // destroy.
            packet.m_ByteBufferList.Clear();
            packet.destroy();
        }
        #endregion
    }
}
