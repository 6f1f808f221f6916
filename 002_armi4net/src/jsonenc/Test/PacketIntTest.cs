/*
 * Runs the base round-trip tests for int values, through insertInt, insertIntSequence and their
 * extract counterparts.
 */
using NUnit.Framework;

namespace armi4net.jsonenc.Test
{
    [TestFixture]
    class PacketIntTest : BasePacketTest<int>
    {
        /// <summary>
        /// Large magnitudes of both signs, each within the 32-bit range.
        /// </summary>
        private static readonly int[] Values = { 1244545235, -332343421, 175475235 };
        private static readonly int[] NilValues = { };

        protected override int[] values
        {
            get { return Values; }
        }
        protected override int[] nilvalues
        {
            get { return NilValues; }
        }

        protected override void insertVal(Packet p, int val)
        {
            p.m_PacketInserter.insertInt(0, val);
        }

        protected override void insertSeqVal(Packet p, int[] val)
        {
            p.m_PacketInserter.insertIntSequence(0, val);
        }

        protected override int extractVal(Packet p)
        {
            // Passed by ref, so it needs a starting value; extractInt overwrites it.
            int result = 0;
            p.m_PacketExtractor.extractInt(0, ref result);
            return result;
        }

        protected override int[] extractSeqVal(Packet p)
        {
            int[] result = null;
            p.m_PacketExtractor.extractIntSequence(0, ref result);
            return result;
        }
    }
}
