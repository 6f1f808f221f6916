using System;
using System.Reflection;
using armi4net;
using log4net;

namespace armi4net.jsonenc
{
    // This is a PacketReceiver which processes a "json" packet.
    class PacketReceiver : IPacketReceiver
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds up to 64 KiB per read. Messages longer than that are rebuilt across reads by the
        /// partial parser.
        /// </summary>
        private const int MY_BUFFER_SIZE = 65536;

        private ICore            m_Core;           // the core
        private ByteBuffer       m_Buffer;         // buffer which collects incoming data;
        /// <summary>
        /// Collects the text of a message that is still being received. It survives between reads
        /// and is cleared after each complete packet.
        /// </summary>
        private String           m_strCurrentString; // current string
        private PartialParser    m_PartialParser;

        internal PacketReceiver(ICore theCore)
        {
            this.m_Core = theCore;
            this.m_Buffer = new ByteBuffer(MY_BUFFER_SIZE);
            this.m_strCurrentString = "";
            this.m_PartialParser = new PartialParser();
        }


        // fill buffer into packet using data in input read8able channel; reset "pos" to zero;
        // buffer contains all "full" packets plus potentially one partial packet at the end;
        //
        // next Packet pair are only inserted if at least one
        // full packet is found in the read8able data
        //
        // return flag (does this channel has more data?)
        public Boolean receiveData(IReadDataStream inputChannel, ref IPacket firstPacket)
        {
            try
            {
                // Clearing only discards bytes that were already consumed. A partly received
                // message lives in m_strCurrentString and in the parser state.
                m_Buffer.Clear();                // discard current input

                int size = inputChannel.read(m_Buffer);
                if (0 == size)
                {
                    return false;       // no more input from buffer for now
                }
                if (size < 0)
                {
                    // broken communication
                    throw new InternalException("obtained " + size + " bytes on readable channel");
                }

                m_Buffer.Flip();                 // allow for reading from buffer
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("receiveData: " + ex);
                }
                throw;
            }

            // in all other cases we should have received some data and
            // try to detect available packets
            return receiveNextPacket(ref firstPacket);
        }

        // search for next packet into pair; return if found
        public Boolean receiveNextPacket(ref IPacket nextPacket)
        {
            // consumeData either returns true on a complete message or empties the buffer, so this
            // loop cannot spin.
            while (m_Buffer.Remaining > 0)
            {
                if (m_PartialParser.consumeData(m_Buffer, ref m_strCurrentString)) {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("recv: (" + m_strCurrentString.Length + " chars) '" + m_strCurrentString + "'");
                    }
                    nextPacket = new Packet(m_Core, 2, m_strCurrentString);     // incoming packet
                    m_strCurrentString = "";
                    return true;
                }
            }

            return false;
        }
    }
}
