/*
 * Holds one JSON message in one of two directions. A sending packet builds a fresh payload object
 * through its inserter. A receiving packet keeps the raw text and parses it only when its
 * extractor is first requested, handing the "payload" member to a PacketExtractor. commit wraps
 * the payload as {"payload": ...}, encodes it once as UTF-8 into a ByteBuffer, and passes that
 * same buffer to the write stream on every call. Asking a sending packet for its extractor, or a
 * receiving packet for its inserter, throws InternalException; destroy clears every reference the
 * packet holds.
 */
using System;
using System.Reflection;
using System.Text;
using log4net;
using Newtonsoft.Json.Linq;

namespace armi4net.jsonenc
{
    class Packet : IPacket
    {
        /// <summary>
        /// Direction values for the constructor; only Receiving leaves the packet unparsed, so any
        /// other value starts out initialized like Sending.
        /// </summary>
        public const int Sending = 1;
        public const int Receiving = 2;
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ICore m_Core;

        private int m_Direction;

        /// <summary>
        /// False only for a receiving packet whose text has not yet been parsed successfully; set
        /// true after a parse or when the inserter is created.
        /// </summary>
        private bool m_bInitialized;

        private JObject m_Payload;

        /// <summary>
        /// Received JSON text waiting to be parsed; for a sending packet commitToString overwrites
        /// it with the serialized message.
        /// </summary>
        protected internal string m_strCurrentString;

        /// <summary>
        /// Encoded outgoing bytes, built by the first commit and reused by later ones; its
        /// remaining count decides what commit returns.
        /// </summary>
        private ByteBuffer m_ByteBuffer;

        protected internal PacketInserter m_PacketInserter;

        protected internal PacketExtractor m_PacketExtractor;

        internal Packet(ICore theCore, int direction, string strCurrentString)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("ctor");
            }
            m_Core = theCore;
            m_Direction = direction;
            if (m_Direction == Receiving)
            {
                m_bInitialized = false;
            }
            else
            {
                m_bInitialized = true;
            }
            m_Payload = null;
            m_strCurrentString = strCurrentString;
            m_ByteBuffer = null;
            m_PacketInserter = null;
            m_PacketExtractor = null;
        }

        public ICore Core
        {
            get
            {
                return m_Core;
            }
        }

        public IPacketExtractor PacketExtractor
        {
            get
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("getPacketExtractor");
                }
                if (m_Direction == Sending)
                {
                    throw new InternalException("cannot extract from a package that is to be sent");
                }
                if (!m_bInitialized)
                {
                    // Parsing happens on first access only; if it throws, m_bInitialized stays
                    // false, so the next access parses and throws again.
                    initializeRecv();
                }
                return m_PacketExtractor;
            }
        }

        private void initializeRecv()
        {
            try
            {
                JObject o = JObject.Parse(m_strCurrentString);
                // Only the inner "payload" object reaches the extractor, so field names are looked
                // up there and not in the outer wrapper.
                m_Payload = o.Value<JObject>("payload");
                m_PacketExtractor = new PacketExtractor(m_Core, this, m_Payload);
                m_bInitialized = true;
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("initializeRecv: ", ex);
                }
                throw new InternalException("initializeRecv:", ex);
            }
        }

        public IPacketInserter PacketInserter
        {
            get
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("getPacketInserter");
                }
                if (m_Direction == Receiving)
                {
                    throw new InternalException("cannot insert on a received package");
                }
                // Created once; later calls return the same inserter, whose payload object is the
                // one commitToString wraps.
                if (m_PacketInserter == null)
                {
                    m_Payload = new JObject();
                    m_PacketInserter = new PacketInserter(m_Core, this, m_Payload);
                    m_bInitialized = true;
                }
                return m_PacketInserter;
            }
        }

        public void destroy()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("destroy");
            }
            m_Core = null;
            m_Direction = 0;
            m_Payload = null;
            m_strCurrentString = null;
            m_ByteBuffer = null;
            m_PacketInserter = null;
            m_PacketExtractor = null;
        }

        public Boolean commit(IWriteDataStream writeDataStream)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("commit");
            }
            // Encoding happens only on the first commit; later commits resend whatever remains of
            // that same buffer, so inserts made after it are not sent.
            if (m_ByteBuffer == null)
            {
                commitToString();
            }
            try
            {
                writeDataStream.send(m_ByteBuffer);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("commit: ", ex);
                }
                throw new InternalException("commit failed due to IO exception", ex);
            }
            // True once the stream has taken every byte; false means bytes remain and commit has
            // to be called again.
            return !m_ByteBuffer.HasRemaining;
        }

        protected internal void commitToString()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("commitToString");
            }

            // Example: a payload {"a":1} becomes the indented text {"payload": {"a": 1}}, since
            // JObject.ToString formats with indentation, and then its UTF-8 bytes.
            JObject json = new JObject();
            json.Add(new JProperty("payload", m_Payload));
            m_strCurrentString = json.ToString();

            Byte[] arByte = Encoding.UTF8.GetBytes(m_strCurrentString);
            m_ByteBuffer = new ByteBuffer(arByte);
        }
    }
}
