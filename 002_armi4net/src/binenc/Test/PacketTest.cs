/*
 * Round-trip tests for the binary packet codec. Each fixture writes values with a sending packet's
 * inserter, moves the written buffers into a receiving packet and reads them back with its
 * extractor. BasePacketTest holds the test cases, and each derived fixture supplies its element
 * type's values, byte size and insert and extract calls. Buffer sizes are varied so that single
 * values, length prefixes and sequence elements are forced to straddle buffer boundaries.
 * MockRecord is a small record type that writes and reads four integer fields in a fixed order.
 */
using System;
using System.Collections.Generic;
using armi4net.binenc;
using NUnit.Framework;

namespace armi4net.binenc.Test
{
    /// <summary>
    /// Abstract, so NUnit runs these cases once per derived fixture, each with that fixture's
    /// element type.
    /// </summary>
    [TestFixture]
    abstract class BasePacketTest<T>
    {
        /// <summary>
        /// src is what goes in and dest what comes out; the Seq fields play the same roles for
        /// arrays.
        /// </summary>
        protected T src;
        protected T dest;

        protected T[] srcSeq;
        protected T[] destSeq;

        private ByteBufferPool m_byteBufferPool;
        private AnyIO m_AnyIO;

        private Packet m_outPacket;
        private Packet m_inPacket;

        #region Children must implement these functions to initialize the
        // array arguments
        protected abstract int byteSize
        {
            get;
        }
        protected abstract T[] values
        {
            get;
        }
        /// <summary>
        /// An empty array, used by the zero-length sequence test.
        /// </summary>
        protected abstract T[] nilvalues
        {
            get;
        }
        protected abstract void insertVal(Packet p, T val);

        protected abstract void insertSeqVal(Packet p, T[] val);

        protected abstract T extractVal(Packet p);

        protected abstract T[] extractSeqVal(Packet p);
        #endregion
        // optionally implemented by the real packet test classes
        protected virtual int bufferSizeNormal
        {
            // must be large enough to store all testarrays into one 
            // bytebuffer
            get { return 16384; }

        }
        /// <summary>
        /// One byte less than a value, so a single value is split over two buffers and the
        /// extractor's scratch-buffer path runs. A double in 7-byte buffers lands as 7 bytes, then
        /// 1.
        /// </summary>
        protected virtual int bufferSizeSingleBoundary
        {
            get { return byteSize - 1; }
        }
        /// <summary>
        /// Two elements per buffer, so element boundaries line up with buffer boundaries once the
        /// 8-byte count prefix has filled whole buffers.
        /// </summary>
        protected virtual int bufferSizeSeqAlign
        {
            get { return 2 * byteSize; }
        }
        /// <summary>
        /// One byte short of two elements, so the count prefix and the elements straddle buffers.
        /// With floats in 7-byte buffers, the second buffer holds the last prefix byte, one whole
        /// element and 2 bytes of the next.
        /// </summary>
        protected virtual int bufferSizeSeqNotAlign
        {
            get { return bufferSizeSeqAlign - 1; }
        }

        /// <summary>
        /// Overridable per fixture; the default uses NUnit's Assert.AreEqual, which compares arrays
        /// by content.
        /// </summary>
        protected virtual void assertEqual(T expected, T actual)
        {
            Assert.AreEqual(expected, actual);
        }
        protected virtual void assertEqual(T expected, T actual, String message)
        {
            Assert.AreEqual(expected, actual, message);
        }
        /// <summary>
        /// Compares lengths first, then each element through the overridable assertEqual, with the
        /// element's index in the message.
        /// </summary>
        protected virtual void assertArrayEquals(T[] seqExpected, T[] seqActual)
        {
            Assert.AreEqual(seqExpected.Length, seqActual.Length);
            for (int i = 0; i < seqExpected.Length; i++)
            {
                assertEqual(seqExpected[i], seqActual[i], "elem[" + i + "]");
            }
        }
        [SetUp]
        protected void SetUp()
        {
            m_byteBufferPool = null;
            m_outPacket = null;
            m_inPacket = null;
        }
        /// <summary>
        /// Drops every reference, so each test rebuilds pool, AnyIO and packets through init.
        /// </summary>
        [TearDown]
        protected void TearDown()
        {
            m_byteBufferPool = null;
            m_AnyIO = null;
            m_outPacket = null;
            m_inPacket = null;
        }
        /// <summary>
        /// Builds a fresh pool with bufferSize bytes per buffer and one packet in each direction.
        /// Reading PacketInserter on the out packet makes it create its inserter before a test
        /// writes.
        /// </summary>
        private void init(int bufferSize)
        {
            m_byteBufferPool =
                new ByteBufferPool(bufferSize);
            m_AnyIO = 
                new AnyIO();
            m_outPacket = new Packet(null, m_AnyIO, m_byteBufferPool,
                Packet.Sending);
            m_inPacket =
                new Packet(null, m_AnyIO, m_byteBufferPool,
                Packet.Receiving);
            _ = m_outPacket.PacketInserter; // trigger creation of PacketInserter
        }
        /// <summary>
        /// prepareCommitPacket finishes the out packet. Buffer 0, the header, is dropped so only
        /// body buffers remain, and the lists are swapped so the in packet holds them. The
        /// extractor is created only after the swap, so it starts on the moved buffers.
        /// </summary>
        private void transferPacket()
        {
            // move ByteBuffers from outPacket to inPacket
            m_outPacket.prepareCommitPacket();
            m_outPacket.m_ByteBufferList.RemoveAt(0);
            List<ByteBuffer> temp = m_inPacket.m_ByteBufferList;
            m_inPacket.m_ByteBufferList = m_outPacket.m_ByteBufferList;
            m_outPacket.m_ByteBufferList = temp;
            _ = m_inPacket.PacketExtractor; // trigger creation of PacketExtractor
        }
        #region TestCases of derived TestCase Classes  
        [Test]
        public void testSingle()
        {
            init(this.bufferSizeNormal);
            src = values[0];
            dest = values[1];
            insertVal(m_outPacket, src);
            transferPacket();
            dest = extractVal(m_inPacket);
            assertEqual(src, dest);
        }

        /// <summary>
        /// All values fit in one buffer, so the count prefix and the block copy both stay inside a
        /// single buffer.
        /// </summary>
        [Test]
        public void testSeq()
        {
            init(this.bufferSizeNormal);
            srcSeq = values;
            destSeq = null;
            insertSeqVal(m_outPacket, srcSeq);
            transferPacket();
            destSeq = extractSeqVal(m_inPacket);
            assertArrayEquals(srcSeq, destSeq);
        }
        /// <summary>
        /// An empty sequence writes only the count 0 and reads back a zero-length array.
        /// </summary>
        [Test]
        public void testSeqNull()
        {
            init(this.bufferSizeNormal);
            srcSeq = nilvalues;
            destSeq = null;
            insertSeqVal(m_outPacket, srcSeq);
            transferPacket();
            destSeq = extractSeqVal(m_inPacket);
            assertArrayEquals(srcSeq, destSeq);
        }

        /// <summary>
        /// Forces a single value across a buffer boundary. For Bool and Byte, byteSize - 1 would be
        /// 0, so those fixtures override the size to 1.
        /// </summary>
        [Test]
        public void testSingleBoundary()
        {
            init(this.bufferSizeSingleBoundary);
            src = values[0];
            dest = values[1];
            insertVal(m_outPacket, src);
            transferPacket();
            dest = extractVal(m_inPacket);
            assertEqual(src, dest);
        }

        /// <summary>
        /// With two elements per buffer, every element lies whole in one buffer.
        /// </summary>
        [Test]
        public void testSeqBoundaryAlign()
        {
            init(this.bufferSizeSeqAlign);
            srcSeq = values;
            destSeq = null;
            insertSeqVal(m_outPacket, srcSeq);
            transferPacket();
            destSeq = extractSeqVal(m_inPacket);
            assertArrayEquals(srcSeq, destSeq);
        }

        /// <summary>
        /// Elements and the count prefix cross buffer edges, which drives getSequence's byte-wise
        /// copy across buffers.
        /// </summary>
        [Test]
        public void testSeqBoundaryNotAlign()
        {
            init(this.bufferSizeSeqNotAlign);
            srcSeq = values;
            destSeq = null;
            insertSeqVal(m_outPacket, srcSeq);
            transferPacket();
            destSeq = extractSeqVal(m_inPacket);
            assertArrayEquals(srcSeq, destSeq);
        }
        #endregion
    }
    class MockRecord : IRecord
    {
        private byte byteVal;
        private short shortVal;
        private int intVal;
        private long lVal;
        /// <summary>
        /// Field names passed to enterScope; the binary codec's enterScope ignores them.
        /// </summary>
        static readonly String[] names = new String[]{"byteVal", "shortVal"
        ,"intVal","lVal" };

        public MockRecord()
        {
        }

        internal MockRecord(byte byteVal, short shortVal, int intVal, long lVal)
        {
            this.byteVal = byteVal;
            this.shortVal = shortVal;
            this.intVal = intVal;
            this.lVal = lVal;
        }
        public override bool Equals(object obj)
        {
            MockRecord other = (MockRecord) obj;
            if (other == null)
                return base.Equals(obj);
            return ((byteVal == other.byteVal) && (shortVal == other.shortVal)
                && (intVal == other.intVal) && (lVal == other.lVal));
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #region IRecord Members

        /// <summary>
        /// Fields are read in the same order insertSelf writes them, because the binary codec's
        /// byte-level methods neither write nor check the ids. Order alone places each field.
        /// </summary>
        public void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractByte(0, ref byteVal);
            pe.extractShort(1, ref shortVal);
            pe.extractInt(2, ref intVal);
            pe.extractLong(3, ref lVal);
            pe.leaveScope();
        }

        public void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertByte(0, byteVal);
            pi.insertShort(1, shortVal);
            pi.insertInt(2, intVal);
            pi.insertLong(3, lVal);
            pi.leaveScope();
        }
        public string[] getFieldNameScope()
        {
            return names;
        }

        #endregion
    }
    #region Packet TestClasses using Anything, Bool, Byte, Double, Float,

    // Int, Long, Short and String
    
    [TestFixture]
    class PacketAnyTest : BasePacketTest<Object>
    {
        static int[] intArray = { 1, 2, 3 };
        static Object[] obArray = { 3.14, 2, "Jan" };

        /// <summary>
        /// Mixes bool, int, string, int array, double and a nested object array, so one round trip
        /// covers several kinds of value, including arrays inside arrays.
        /// </summary>
        static Object[] Values = { false, 15, "Piet", intArray, 3.222200e+0, obArray };
        static readonly Object[] NilValues = { };

        /// <summary>
        /// A byteSize of 7 gives boundary buffers of 6 bytes, aligned buffers of 14 and unaligned
        /// buffers of 13.
        /// </summary>
        protected override int byteSize
        {
            get { return 7; }
        }
        protected override object[] values
        {
            get {
                return Values;
            }
        }

        protected override object[] nilvalues
        {
            get {
			    return NilValues;
		    }
        }
         protected override void insertVal(Packet p, Object val)
        {
            p.m_PacketInserter.insertAny(0, val);
        }

        protected override void insertSeqVal(Packet p, Object[] val)
        {
            p.m_PacketInserter.insertAnySequence(0, val);
        }

        protected override object extractVal(Packet p)
        {
            Object val = (int)0;
            p.m_PacketExtractor.extractAny(0, ref val);
            return val;
        }

        protected override object[] extractSeqVal(Packet p)
        {
            Object[] val = null;
            p.m_PacketExtractor.extractAnySequence(0, ref val);
            return val;
        }
    }

    [TestFixture]
    class PacketBoolTest : BasePacketTest<Boolean>
    {
        static readonly Boolean[] Values = { true, false, true };
        static readonly bool[] NilValues = { };

        protected override int byteSize
        {
            get { return 1; }
        }
        /// <summary>
        /// A one-byte value fits whole in a 1-byte buffer, so nothing splits, but every put and get
        /// moves to a new buffer.
        /// </summary>
        protected override int bufferSizeSingleBoundary
        {
            get
            {
                return 1;
            }
        }
        protected override Boolean[] values {
            get {
                return Values;
            }
        }

        protected override bool[] nilvalues {
            get {
			    return NilValues;
		    }
        }
         protected override void insertVal(Packet p, Boolean val)
        {
            p.m_PacketInserter.insertBool(0, val);
        }

        protected override void insertSeqVal(Packet p, Boolean[] val)
        {
            p.m_PacketInserter.insertBoolSequence(0, val);
        }

        protected override Boolean extractVal(Packet p)
        {
            Boolean val = false;
            p.m_PacketExtractor.extractBool(0, ref val);
            return val;
        }

        protected override Boolean[] extractSeqVal(Packet p)
        {
            Boolean[] val = null;
            p.m_PacketExtractor.extractBoolSequence(0, ref val);
            return val;
        }
    }
    [TestFixture]
    class PacketByteTest : BasePacketTest<Byte>
    {
        static readonly Byte[] Values = { 0x75, 0x17, 0x71 };
        static readonly Byte[] NilValues = { };

        protected override int byteSize
        {
            get { return 1; }
        }
        /// <summary>
        /// As with bool, 1-byte buffers put each byte in its own buffer.
        /// </summary>
        protected override int bufferSizeSingleBoundary
        {
            get
            {
                return 1;
            }
        }
        protected override Byte[] values {
            get {
                return Values;
            }
        }

        protected override Byte[] nilvalues {
            get {
			    return NilValues;
		    }
        }
         protected override void insertVal(Packet p, Byte val)
        {
            p.m_PacketInserter.insertByte(0, val);
        }

        protected override void insertSeqVal(Packet p, Byte[] val)
        {
            p.m_PacketInserter.insertByteSequence(0, val);
        }

        protected override Byte extractVal(Packet p)
        {
            Byte val = 0;
            p.m_PacketExtractor.extractByte(0, ref val);
            return val;
        }

        protected override Byte[] extractSeqVal(Packet p)
        {
            Byte[] val = null;
            p.m_PacketExtractor.extractByteSequence(0, ref val);
            return val;
        }
    }

    [TestFixture]
    class PacketDoubleTest : BasePacketTest<Double>
    {
        static readonly Double[] Values = { 1.233434434556e+6,
        -6.3454354321345423e+8, -63443.21345435543 };
        static readonly Double[] NilValues = { };

        /// <summary>
        /// A byteSize of 8 gives buffers of 7 for the boundary test, 16 when aligned and 15 when
        /// unaligned.
        /// </summary>
        protected override int byteSize
        {
            get { return 8; }
        }
        protected override Double[] values
        {
            get
            {
                return Values;
            }
        }

        protected override Double[] nilvalues
        {
            get
            {
                return NilValues;
            }
        }
        protected override void insertVal(Packet p, Double val)
        {
            p.m_PacketInserter.insertDouble(0, val);
        }

        protected override void insertSeqVal(Packet p, Double[] val)
        {
            p.m_PacketInserter.insertDoubleSequence(0, val);
        }

        protected override Double extractVal(Packet p)
        {
            Double val = 0.0;
            p.m_PacketExtractor.extractDouble(0, ref val);
            return val;
        }

        protected override Double[] extractSeqVal(Packet p)
        {
            Double[] val = null;
            p.m_PacketExtractor.extractDoubleSequence(0, ref val);
            return val;
        }
    }

    [TestFixture]
    class PacketFloatTest : BasePacketTest<Single>
    {
        static readonly Single[] Values = { 124.456f, -654.2125f, 7.632125f };
        static readonly Single[] NilValues = { };

        /// <summary>
        /// A byteSize of 4 gives buffers of 3, 8 and 7.
        /// </summary>
        protected override int byteSize
        {
            get { return 4; }
        }
        protected override Single[] values
        {
            get
            {
                return Values;
            }
        }

        protected override Single[] nilvalues
        {
            get
            {
                return NilValues;
            }
        }
        protected override void insertVal(Packet p, Single val)
        {
            p.m_PacketInserter.insertFloat(0, val);
        }

        protected override void insertSeqVal(Packet p, Single[] val)
        {
            p.m_PacketInserter.insertFloatSequence(0, val);
        }

        protected override Single extractVal(Packet p)
        {
            Single val = 0.0f;
            p.m_PacketExtractor.extractFloat(0, ref val);
            return val;
        }

        protected override Single[] extractSeqVal(Packet p)
        {
            Single[] val = null;
            p.m_PacketExtractor.extractFloatSequence(0, ref val);
            return val;
        }
    }

    #endregion
}
