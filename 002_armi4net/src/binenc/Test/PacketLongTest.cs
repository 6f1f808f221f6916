/*
 * Plugs long into BasePacketTest with three sample values, an empty sequence, a byte size and
 * insert and extract hooks on field id 0.
 */
using NUnit.Framework;

namespace armi4net.binenc.Test
{
    [TestFixture]
    internal class PacketLongTest : BasePacketTest<long>
    {
        /// <summary>
        /// Every magnitude is far above int.MaxValue, for example 1244554344523234345 against
        /// 2147483647, so the values only survive a full 64-bit round trip; one is negative.
        /// </summary>
        private static readonly long[] Values = new long[]
                                                    {
                                                        1244554344523234345L, 1244554576523234345L,
                                                        -1223454344523234345L
                                                    };

        private static readonly long[] NilValues = new long[] {};

        protected override int byteSize
        {
            // 8 is the size of a C# long.
            get { return 8; }
        }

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
            long result = 0;
            p.m_PacketExtractor.extractLong(0, ref result);
            return result;
        }

        protected override long[] extractSeqVal(Packet p)
        {
            // result stays null unless extractLongSequence assigns it through ref.
            long[] result = null;
            p.m_PacketExtractor.extractLongSequence(0, ref result);
            return result;
        }
    }
}
