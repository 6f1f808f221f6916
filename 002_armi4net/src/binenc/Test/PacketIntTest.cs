/*
 * Plugs int into the generic BasePacketTest, supplying sample values, an empty sequence, a byte
 * size and insert and extract hooks. Every hook works on field id 0 through the packet's inserter
 * or extractor, so one packet carries a single value or sequence.
 */
using NUnit.Framework;

namespace armi4net.binenc.Test
{
    [TestFixture]
    internal class PacketIntTest : BasePacketTest<int>
    {
        /// <summary>
        /// Mixes positive and negative values; 1244545235 still fits below int.MaxValue,
        /// 2147483647.
        /// </summary>
        private static readonly int[] Values = new int[] {1244545235, -332343421, 175475235};
        private static readonly int[] NilValues = new int[] {};

        /// <summary>
        /// 4 is the size of a C# int.
        /// </summary>
        protected override int byteSize
        {
            get { return 4; }
        }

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
            int result = 0;
            p.m_PacketExtractor.extractInt(0, ref result);
            return result;
        }

        protected override int[] extractSeqVal(Packet p)
        {
            // result stays null unless extractIntSequence assigns it through ref.
            int[] result = null;
            p.m_PacketExtractor.extractIntSequence(0, ref result);
            return result;
        }
    }
}
