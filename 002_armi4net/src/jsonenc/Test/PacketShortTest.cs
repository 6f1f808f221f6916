/*
 * Runs the base round-trip tests for short values, through insertShort, insertShortSequence and
 * their extract counterparts.
 */
using NUnit.Framework;

namespace armi4net.jsonenc.Test
{
    [TestFixture]
    class PacketShortTest : BasePacketTest<short>
    {
        /// <summary>
        /// Values of both signs, all within -32768 to 32767; testSingle sends 12345.
        /// </summary>
        private static readonly short[] Values = { 12345, 6543, -23345 };
        private static readonly short[] NilValues = { };
        
        protected override short[] values
        {
            get { return Values; }
        }
        
        protected override short[] nilvalues
        {
            get { return NilValues; }
        }

        protected override void insertVal(Packet p, short val)
        {
            p.m_PacketInserter.insertShort(0, val);
        }

        protected override void insertSeqVal(Packet p, short[] val)
        {
            p.m_PacketInserter.insertShortSequence(0, val);
        }

        protected override short extractVal(Packet p)
        {
            // Passed by ref, so it needs a starting value; extractShort overwrites it.
            short result = 0;
            p.m_PacketExtractor.extractShort(0, ref result);
            return result;
        }

        protected override short[] extractSeqVal(Packet p)
        {
            short[] result = null;
            p.m_PacketExtractor.extractShortSequence(0, ref result);
            return result;
        }
    }
}
