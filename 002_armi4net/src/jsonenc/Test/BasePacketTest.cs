using NUnit.Framework;

// this test only works for the packet-level. Refer to the subs
// concerning the other pieces of the overall test
namespace armi4net.jsonenc.Test
{
    /// <summary>
    /// Round-trips values of T: it inserts them into an outgoing packet, copies the committed
    /// string to an incoming packet and extracts them again.
    /// </summary>
    [TestFixture]
    abstract class BasePacketTest<T>
    {

        // we need this, as each "test" needs a full packet-pair cycle:
        // out packet, and in packet.
        protected T src;
        protected T dest;

        protected T[] srcSeq;
        protected T[] destSeq;

        private Packet m_outPacket;
        private Packet m_inPacket;

        /// <summary>
        /// testSingle reads values[0] and values[1], and testSeq sends the whole array, so at least
        /// two values are required.
        /// </summary>
        protected abstract T[] values { get; }   // to be provided by the user; must have at least three values
        /// <summary>
        /// Used by testSeqNull to check that an empty sequence survives the round trip.
        /// </summary>
        protected abstract T[] nilvalues { get; }   // to be provided by the user

        // to be overwritten by the user
        protected abstract void insertVal(Packet p, T val);
        protected abstract void insertSeqVal(Packet p, T[] val);
        protected abstract T extractVal(Packet p);
        protected abstract T[] extractSeqVal(Packet p);

        // determines whether 2 elements of type T are equal
        protected virtual void assertEqual(T expected, T actual)
        {
            Assert.AreEqual(expected, actual);
        }

        // determines whether 2 elements of type T are equal
        protected virtual void assertEqual(T expected, T actual, string message)
        {
            Assert.AreEqual(expected, actual, message);
        }

        // determines whether 2 sequences of type T's are equal
        protected virtual void assertArrayEquals(T[] seqExpected, T[] seqActual)
        {
            Assert.AreEqual(seqExpected.Length, seqActual.Length);

            for (int i = 0; i < seqExpected.Length; ++i) {
                assertEqual(seqExpected[i], seqActual[i], "elem[" + i + "]");
            }
        }

        // Test initializer: create a packet for the duration of the test
        // Each test will initialize one packet entirely with data and then
        // transfer the data to another packet. The check the consistency of
        // the data by looking into the pair of packets and see if all data
        // is consistent

        [SetUp]
        protected void SetUp()
        {
            m_outPacket = null;
            m_inPacket = null;
        }

        // Test finalizer
        [TearDown]
        protected void TearDown()
        {
            m_outPacket = null;
            m_inPacket = null;
        }

        // setup packet: allocate memory for output and input packet; only INOUT packet available for test
        private void init()
        {
            m_outPacket = new Packet(null, 1, "");     // outgoing packet
            m_inPacket = new Packet(null, 2, "");      // incoming packet
        }

        // second half of "send"
        private void transferPacket()
        {
            m_outPacket.commitToString();             // prepare sending packet for output
            m_inPacket.m_strCurrentString = m_outPacket.m_strCurrentString;
        }

        private string[] m_Names = new string[] { "Test" };
        private string[] getScopeNames()
        {
            return m_Names;
        }

        [Test]
        public void testSingle()
        {
            init();

            src = values[0];         // sample data
            // dest is set to a different value first, so a failed extraction that leaves it
            // untouched still fails the assertion.
            dest = values[1];

            // now send
            {
                IPacketInserter inser = m_outPacket.PacketInserter;
                // The insert and extract sides must enter the same scope names, because field ids
                // resolve against them.
                inser.enterScope(getScopeNames());
                insertVal(m_outPacket, src);
                inser.leaveScope();
            }

            transferPacket();

            // now checking incoming packts
            {
                IPacketExtractor extr = m_inPacket.PacketExtractor;
                extr.enterScope(getScopeNames());
                dest = extractVal(m_inPacket);
                extr.leaveScope();
            }

            assertEqual(src, dest);

            return;
        }

        [Test]
        public void testSeq()
        {
            init();

            srcSeq = values;  // essential
            destSeq = null;

            // now let's see if we can do it with a seqence of values

            // now send
            {
                IPacketInserter inser = m_outPacket.PacketInserter;
                inser.enterScope(getScopeNames());
                insertSeqVal(m_outPacket, srcSeq);
                inser.leaveScope();
            }

            transferPacket();

            // now checking incoming packts
            {
                IPacketExtractor extr = m_inPacket.PacketExtractor;
                extr.enterScope(getScopeNames());
                destSeq = extractSeqVal(m_inPacket);
                extr.leaveScope();
            }

            assertArrayEquals(srcSeq, destSeq);

            return;
        }

        [Test]
        public void testSeqNull()
        {
            init();

            srcSeq = nilvalues;  // essential
            destSeq = null;

            // now let's see if we can do it with a seqence of values

            // now send
            {
                IPacketInserter inser = m_outPacket.PacketInserter;
                inser.enterScope(getScopeNames());
                insertSeqVal(m_outPacket, srcSeq);
                inser.leaveScope();
            }

            transferPacket();

            // now checking incoming packts
            {
                IPacketExtractor extr = m_inPacket.PacketExtractor;
                extr.enterScope(getScopeNames());
                destSeq = extractSeqVal(m_inPacket);
                extr.leaveScope();
            }

            assertArrayEquals(srcSeq, destSeq);

            return;
        }

    }
}
