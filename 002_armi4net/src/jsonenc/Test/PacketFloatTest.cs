/*
 * Runs the base round-trip tests for float values, through insertFloat, insertFloatSequence and
 * their extract counterparts.
 */
using NUnit.Framework;

namespace armi4net.jsonenc.Test
{
    [TestFixture]
    class PacketFloatTest : BasePacketTest<float>
    {
        /// <summary>
        /// Compared with exact equality after the trip through JSON, so the text written for each
        /// float must parse back to the same float.
        /// </summary>
        private static readonly float[] Values = { 124.456f, -654.2125f, 7.632125f };
        private static readonly float[] NilValues = { };

        protected override float[] values
        {
            get { return Values; }
        }
        
        protected override float[] nilvalues
        {
            get { return NilValues; }
        }

        protected override void insertVal(Packet p, float val)
        {
            p.m_PacketInserter.insertFloat(0, val);
        }

        protected override void insertSeqVal(Packet p, float[] val)
        {
            p.m_PacketInserter.insertFloatSequence(0, val);
        }

        protected override float extractVal(Packet p)
        {
            // Passed by ref, so it needs a starting value; extractFloat overwrites it.
            float result = 0;
            p.m_PacketExtractor.extractFloat(0, ref result);
            return result;
        }

        protected override float[] extractSeqVal(Packet p)
        {
            float[] result = null;
            p.m_PacketExtractor.extractFloatSequence(0, ref result);
            return result;
        }
    }
}
