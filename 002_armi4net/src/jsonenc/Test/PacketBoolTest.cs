/*
 * Runs the base round-trip tests for bool values, through insertBool, insertBoolSequence and their
 * extract counterparts.
 */
using System;
using NUnit.Framework;

namespace armi4net.jsonenc.Test
{
    [TestFixture]
    class PacketBoolTest : BasePacketTest<Boolean>
    {
        /// <summary>
        /// Three values, the minimum the base class needs. testSingle sends true, and testSeq sends
        /// all three.
        /// </summary>
        private static readonly Boolean[] Values = { true, false, true };
        /// <summary>
        /// Empty, so testSeqNull checks that a zero-length sequence comes back with length zero.
        /// </summary>
        private static readonly Boolean[] NilValues = { };
        
        protected override Boolean[] values
        {
            get { return Values; }
        }
        
        protected override Boolean[] nilvalues
        {
            get { return NilValues; }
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
            // Passed by ref, so it needs a value before the call; the extractor overwrites it.
            Boolean result = false;
            p.m_PacketExtractor.extractBool(0, ref result);
            return result;
        }

        protected override Boolean[] extractSeqVal(Packet p)
        {
            Boolean[] result = null;
            p.m_PacketExtractor.extractBoolSequence(0, ref result);
            return result;
        }
    }
}
