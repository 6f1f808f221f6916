/*
 * Runs the base round-trip tests for long values, through insertLong, insertLongSequence and their
 * extract counterparts.
 */
using NUnit.Framework;

namespace armi4net.jsonenc.Test
{
    [TestFixture]
    class PacketLongTest : BasePacketTest<long>
    {
        /// <summary>
        /// Each value's magnitude exceeds 2^53, the range in which a double holds every integer, so
        /// any trip through a double would change the digits that assertEqual checks.
        /// </summary>
        private static readonly long[] Values = { 1244554344523234345L, 1244554576523234345L, -1223454344523234345L };
        private static readonly long[] NilValues = { };
        
        protected override long[] values
        {
            get { return Values; }
        }
        
        protected override long[] nilvalues
        {
            get { return NilValues; }
        }

        protected override void insertVal(Packet p, long val)
        {
            p.m_PacketInserter.insertLong(0, val);
        }

        protected override void insertSeqVal(Packet p, long[] val)
        {
            p.m_PacketInserter.insertLongSequence(0, val);
        }

        protected override long extractVal(Packet p)
        {
            // Passed by ref, so it needs a starting value; extractLong overwrites it.
            long result = 0;
            p.m_PacketExtractor.extractLong(0, ref result);
            return result;
        }

        protected override long[] extractSeqVal(Packet p)
        {
            long[] result = null;
            p.m_PacketExtractor.extractLongSequence(0, ref result);
            return result;
        }
    }
}
