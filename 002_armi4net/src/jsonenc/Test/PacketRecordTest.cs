/*
 * Runs the base round-trip tests on MockRecord values, through insertRecord, insertRecordSequence
 * and their extract counterparts. The base class's equality checks rely on MockRecord.Equals
 * comparing the four fields.
 */
using System.Collections.Generic;
using System.Linq;

using NUnit.Framework;

namespace armi4net.jsonenc.Test
{
    [TestFixture]
    class PacketRecordTest : BasePacketTest<MockRecord>
    {
        private List<MockRecord> Values;
        private List<MockRecord> NilValues;

        /// <summary>
        /// Builds fresh records before each test. This method hides the base method of the same
        /// name, so it calls base.SetUp itself.
        /// </summary>
        [SetUp]
        protected void SetUp()
        {
            base.SetUp();

            Values = new List<MockRecord>();
            NilValues = new List<MockRecord>();

            // we need data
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

        protected override MockRecord[] values
        {
            // ToArray copies the list on each read, but every copy holds the same MockRecord
            // objects.
            get { return Values.ToArray(); }
        }

        protected override MockRecord[] nilvalues
        {
            get { return NilValues.ToArray(); }
        }

        protected override void insertVal(Packet p, MockRecord val)
        {
            p.m_PacketInserter.insertRecord(0, val);
        }

        protected override void insertSeqVal(Packet p, MockRecord[] val)
        {
            p.m_PacketInserter.insertRecordSequence<MockRecord>(0, val);
        }

        protected override MockRecord extractVal(Packet p)
        {
            MockRecord result = null;
            p.m_PacketExtractor.extractRecord<MockRecord>(0, ref result);
            return result;
        }

        protected override MockRecord[] extractSeqVal(Packet p)
        {
            // Starts as an empty list rather than null. The extractor fills it through ref, and
            // the records are then copied into an array for assertArrayEquals.
            IList<MockRecord> result = new List<MockRecord>();
            p.m_PacketExtractor.extractRecordSequence<MockRecord>(0, ref result);
            MockRecord[] destSeq = new MockRecord[result.Count];
            for (int i = 0; i < result.Count; ++i)
            {
                destSeq[i] = (MockRecord)result[i];
            }
            return destSeq;
        }
    }
}
