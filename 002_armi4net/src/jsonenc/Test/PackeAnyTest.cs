/*
 * Runs the base round-trip tests on values of type object, through insertAny, insertAnySequence
 * and their extract counterparts.
 */
using NUnit.Framework;

namespace armi4net.jsonenc.Test
{
    [TestFixture]
    class PackeAnyTest : BasePacketTest<object>
    {
        private static int[] intArray = new int[] { 1, 2, 3 };
        private static object[] obArray = new object[] { 3.14, 2, "Jan" };

        /// <summary>
        /// Mixes a bool, an int, a string, an int array, a double and a nested object array, so
        /// testSeq drives each branch of the inserter's convertToToken. testSingle sends only the
        /// first value.
        /// </summary>
        private static object[] Values = { false, 15, "Piet", intArray, 3.2222, obArray };
        private static readonly object[] NilValues = { };

        protected override object[] values
        {
            get { return Values; }
        }
        
        protected override object[] nilvalues
        {
            get { return NilValues; }
        }

        protected override void insertVal(Packet p, object val)
        {
            p.m_PacketInserter.insertAny(0, val);
        }

        protected override void insertSeqVal(Packet p, object[] val)
        {
            p.m_PacketInserter.insertAnySequence(0, val);
        }

        protected override object extractVal(Packet p)
        {
            // Given a value because it is passed by ref; extractAny overwrites it.
            object result = false;
            p.m_PacketExtractor.extractAny(0, ref result);
            return result;
        }

        protected override object[] extractSeqVal(Packet p)
        {
            object[] result = null;
            p.m_PacketExtractor.extractAnySequence(0, ref result);
            return result;
        }
    }
}
