/*
 * Runs BasePacketTest against MockRecord, writing records with insertRecord and
 * insertRecordSequence at field id 0 and reading them back. Unlike the primitive cases, its sample
 * lists are instance fields rebuilt in SetUp and cleared in TearDown, and sequence reads pass
 * through an IList that is then copied into an array.
 */
using System.Collections.Generic;
using NUnit.Framework;

namespace armi4net.binenc.Test
{
    [TestFixture]
    internal class PacketRecordTest : BasePacketTest<MockRecord>
    {
        private List<MockRecord> Values;
        private List<MockRecord> NilValues;

        protected override int byteSize
        {
            get { return 2; }
        }

        protected override MockRecord[] values
        {
            // List.ToArray returns a fresh array on every call.
            get { return Values.ToArray(); }
        }

        protected override MockRecord[] nilvalues
        {
            get { return NilValues.ToArray(); }
        }

        [SetUp]
        protected void SetUp()
        {
            // base.SetUp runs before the lists are filled, and base.TearDown runs after they are
            // cleared.
            base.SetUp();
            Values = new List<MockRecord>();
            NilValues = new List<MockRecord>();
            // The second to fourth arguments reuse the short, int and long samples of the other
            // packet tests.
            Values.Add(new MockRecord(117, 12345, 1244545235, 1244554344523234345L));
            Values.Add(new MockRecord(23, 6543, -332343421, 1244554576523234345L));
            Values.Add(new MockRecord(113, -23345, 175475235, -1223454344523234345L));
        }

        [TearDown]
        protected void TearDown()
        {
            Values = null;
            NilValues = null;
            base.TearDown();
        }

        protected override void insertVal(Packet p, MockRecord val)
        {
            p.m_PacketInserter.insertRecord(0, val);
        }

        protected override void insertSeqVal(Packet p, MockRecord[] val)
        {
            // An array implements IList<MockRecord>, so T is inferred as MockRecord.
            p.m_PacketInserter.insertRecordSequence(0, val);
        }

        protected override MockRecord extractVal(Packet p)
        {
            MockRecord result = null;
            p.m_PacketExtractor.extractRecord(0, ref result);
            return result;
        }

        protected override MockRecord[] extractSeqVal(Packet p)
        {
            // Starts as an empty list rather than null, unlike the primitive sequence reads.
            IList<MockRecord> result = new List<MockRecord>();
            p.m_PacketExtractor.extractRecordSequence(0, ref result);

            // Copies into an array because the base hook returns MockRecord[].
            MockRecord[] resultArray = new MockRecord[result.Count];
            for (int i = 0; i < result.Count; ++i)
            {
                resultArray[i] = result[i];
            }
            return resultArray;
        }
    }
}
