/*
 * Runs the base round-trip tests for string values, through insertString, insertStringSequence and
 * their extract counterparts.
 */
using System;
using NUnit.Framework;

namespace armi4net.jsonenc.Test
{
    [TestFixture]
    class PacketStringTest : BasePacketTest<String>
    {
        /// <summary>
        /// Three short plain strings; testSingle sends the first one, and testSeq sends all three
        /// as one JSON array.
        /// </summary>
        private static readonly String[] Values = { "App", "Nut", "Duh" };
        private static readonly String[] NilValues = { };

        protected override String[] values
        {
            get { return Values; }
        }
        
        protected override String[] nilvalues
        {
            get { return NilValues; }
        }

        protected override void insertVal(Packet p, String val)
        {
            p.m_PacketInserter.insertString(0, val);
        }

        protected override void insertSeqVal(Packet p, String[] val)
        {
            p.m_PacketInserter.insertStringSequence(0, val);
        }

        protected override String extractVal(Packet p)
        {
            // Starts as the empty string because it is passed by ref; extractString overwrites it.
            String result = "";
            p.m_PacketExtractor.extractString(0, ref result);
            return result;
        }

        protected override String[] extractSeqVal(Packet p)
        {
            String[] result = null;
            p.m_PacketExtractor.extractStringSequence(0, ref result);
            return result;
        }
    }
}
