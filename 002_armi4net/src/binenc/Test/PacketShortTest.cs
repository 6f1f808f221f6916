/*
 * Plugs short into BasePacketTest with three sample values, an empty sequence, a byte size and
 * insert and extract hooks that all use field id 0.
 */
using NUnit.Framework;

namespace armi4net.binenc.Test
{
    [TestFixture]
    internal class PacketShortTest : BasePacketTest<short>
    {
        /// <summary>
        /// All three fit within short's range of -32768 to 32767, and one is negative.
        /// </summary>
        private static readonly short[] Values = new short[] {12345, 6543, -23345};
        private static readonly short[] NilValues = new short[] {};

        protected override int byteSize
        {
            // 2 is the size of a C# short.
            get { return 2; }
        }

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
            short result = 0;
            p.m_PacketExtractor.extractShort(0, ref result);
            return result;
        }

        protected override short[] extractSeqVal(Packet p)
        {
            // result stays null unless extractShortSequence assigns it through ref.
            short[] result = null;
            p.m_PacketExtractor.extractShortSequence(0, ref result);
            return result;
        }
    }
}
