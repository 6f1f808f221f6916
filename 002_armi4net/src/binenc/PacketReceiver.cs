/*
 * Assembles one incoming packet from a readable channel over repeated calls, for data that arrives
 * in pieces. The first call creates the packet and hands it back through firstPacket, and later
 * calls pass the same packet in again. The header buffer is filled first and parsed once it is
 * full. The body is then read into the packet's buffer list, one buffer at a time, until
 * m_nBytesLeftToRecv reaches zero and the call returns true.
 */
using System;
using log4net;

#pragma warning disable 1591

namespace armi4net.binenc
{
    internal class PacketReceiver : IPacketReceiver
    {
        private static readonly ILog logger = LogManager.GetLogger (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ICore m_Core;
        private AnyIO m_AnyIO;
        private ByteBufferPool m_byteBufferPool;

        internal PacketReceiver(ICore theCore, AnyIO anyIO,
            ByteBufferPool byteBufferPool)
        {
            m_Core = theCore;
            m_AnyIO = anyIO;
            m_byteBufferPool = byteBufferPool;
        }

        #region IPacketReceiver Members

        /// <summary>
        /// Returns false whenever the packet is not yet complete, including when a read returns 0
        /// bytes. A read that throws is logged and counted as 0 bytes, so it also just returns
        /// false. A negative count is raised as an InternalException.
        /// </summary>
        public bool receiveData(IReadDataStream inputChannel, 
            ref IPacket firstPacket)
        {
            if (logger.IsDebugEnabled)
                logger.Debug("receiveData");

            Packet packet = null;
            if (firstPacket == null)
            {
                packet = new Packet(m_Core, m_AnyIO, m_byteBufferPool,
                    Packet.Receiving);
                firstPacket = packet;
            }
            else if ((packet = (Packet)firstPacket) == null)
                throw new InternalException("receiveData: firstpacket is not "
                    + "a binary packet");

            int nBytesRead;

            if (packet.m_bufferHeader.HasRemaining)
            {
                nBytesRead = 0;
                try
                {
                    nBytesRead = inputChannel.read(packet.m_bufferHeader);
                }
                catch (Exception ex)
                {
                    if (logger.IsErrorEnabled)
                        logger.Error("receiveData: " + ex);
                }
                if (nBytesRead == 0)
                    return false;
                if (nBytesRead < 0)
                    throw new InternalException("obtained " + nBytesRead
                        + " bytes on readable channel");
                // A partly filled header means the rest arrives on a later call. parseHeader runs
                // only once the header is full, and after that the HasRemaining check skips this
                // whole step.
                if (packet.m_bufferHeader.HasRemaining)
                    return false;
                packet.parseHeader();
            }
            // extract rest of packet
            ByteBuffer bytebuffer2;
            do
            {
                bytebuffer2 = packet.m_ByteBufferList[packet.m_nCurrentByteBuffer];
                nBytesRead = 0;
                try
                {
                    nBytesRead = inputChannel.read(bytebuffer2);
                }
                catch (Exception ex)
                {
                    if (logger.IsErrorEnabled)
                        logger.Error("receiveData: " + ex);
                }
                if (nBytesRead == 0)
                    return false;
                if (nBytesRead < 0)
                    throw new InternalException("obtained " + nBytesRead
                        + " bytes on readable channel");
                // Each read is subtracted from the bytes still owed, so the packet is done when
                // this reaches exactly 0; the last buffer is then flipped for reading.
                packet.m_nBytesLeftToRecv -= nBytesRead;
                if (packet.m_nBytesLeftToRecv == 0)
                {
                    // all packet is read-in 
                    // prepare for extracting
                    bytebuffer2.Flip();
                    return true;
                }
                // A full buffer is flipped and the index moves on, so the next read lands in the
                // following buffer.
                if (bytebuffer2.Position == bytebuffer2.Limit)
                {
                    bytebuffer2.Flip();
                    packet.m_nCurrentByteBuffer++;
                }
            }
            while (bytebuffer2.Position >= bytebuffer2.Limit);
            if (logger.IsDebugEnabled)
                logger.Debug("returning false with still "
                    + packet.m_nBytesLeftToRecv + " bytes to receive");
            return false;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool receiveNextPacket(ref IPacket nextPacket)
        {
            return false;
        }
        #endregion
    }
}
