/*
 * Runs the base round-trip tests for byte values, through insertByte, insertByteSequence and their
 * extract counterparts.
 */
using NUnit.Framework;

namespace armi4net.jsonenc.Test
{
    [TestFixture]
    class PacketByteTest : BasePacketTest<byte>
    {
        /// <summary>
        /// All three lie within 0 to 255; testSingle sends 117, and testSeq sends the three through
        /// the element-by-element JArray that insertByteSequence builds.
        /// </summary>
        private static readonly byte[] Values = { 117, 23, 113 };
        /// <summary>
        /// Empty, so testSeqNull sends and checks a zero-length byte array.
        /// </summary>
        private static readonly byte[] NilValues = { };

        protected override byte[] values
        {
            get { return Values; }
        }
        
        protected override byte[] nilvalues
        {
            get { return NilValues; }
        }

        protected override void insertVal(Packet p, byte val)
        {
            p.m_PacketInserter.insertByte(0, val);
        }

        protected override void insertSeqVal(Packet p, byte[] val)
        {
            p.m_PacketInserter.insertByteSequence(0, val);
        }

        protected override byte extractVal(Packet p)
        {
            byte result = 0;
            p.m_PacketExtractor.extractByte(0, ref result);
            return result;
        }

        protected override byte[] extractSeqVal(Packet p)
        {
            byte[] result = null;
            p.m_PacketExtractor.extractByteSequence(0, ref result);
            return result;
        }
    }
}
