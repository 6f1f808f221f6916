/*
 * Plugs string into BasePacketTest with three sample strings, an empty sequence, a byte size and
 * insert and extract hooks that all use field id 0.
 */
using NUnit.Framework;

namespace armi4net.binenc.Test
{
    [TestFixture]
    internal class PacketStringTest : BasePacketTest<string>
    {
        /// <summary>
        /// Each sample is exactly three characters long, matching byteSize 3.
        /// </summary>
        private static readonly string[] Values = new string[] {"App", "Nut", "Duh"};
        private static readonly string[] NilValues = new string[] {};

        protected override int byteSize
        {
            get { return 3; }
        }

        protected override string[] values
        {
            get { return Values; }
        }

        protected override string[] nilvalues
        {
            get { return NilValues; }
        }

        protected override void insertVal(Packet p, string val)
        {
            p.m_PacketInserter.insertString(0, val);
        }

        protected override void insertSeqVal(Packet p, string[] val)
        {
            p.m_PacketInserter.insertStringSequence(0, val);
        }

        protected override string extractVal(Packet p)
        {
            // Starts as an empty string, whereas the sequence read below starts as null.
            string result = "";
            p.m_PacketExtractor.extractString(0, ref result);
            return result;
        }

        protected override string[] extractSeqVal(Packet p)
        {
            string[] result = null;
            p.m_PacketExtractor.extractStringSequence(0, ref result);
            return result;
        }
    }
}
