/*
 * Runs the base round-trip tests for double values, through insertDouble, insertDoubleSequence and
 * their extract counterparts.
 */
using NUnit.Framework;

namespace armi4net.jsonenc.Test
{
    [TestFixture]
    class PacketDoubleTest : BasePacketTest<double>
    {
        /// <summary>
        /// Literals with more digits than a double holds are rounded by the compiler. The test
        /// compares those stored doubles exactly, so the JSON text must carry enough digits to
        /// restore each one.
        /// </summary>
        private static readonly double[] Values = { 1233434.434556, -634543543.213454233, -63443.213454355429 };
        private static readonly double[] NilValues = { };

        protected override double[] values
        {
            get { return Values; }
        }
        
        protected override double[] nilvalues
        {
            get { return NilValues; }
        }

        protected override void insertVal(Packet p, double val)
        {
            p.m_PacketInserter.insertDouble(0, val);
        }

        protected override void insertSeqVal(Packet p, double[] val)
        {
            p.m_PacketInserter.insertDoubleSequence(0, val);
        }

        protected override double extractVal(Packet p)
        {
            // Passed by ref, so it needs a starting value; extractDouble overwrites it.
            double result = 0;
            p.m_PacketExtractor.extractDouble(0, ref result);
            return result;
        }

        protected override double[] extractSeqVal(Packet p)
        {
            double[] result = null;
            p.m_PacketExtractor.extractDoubleSequence(0, ref result);
            return result;
        }
    }
}
