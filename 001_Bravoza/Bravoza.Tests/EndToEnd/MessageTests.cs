/*
 * Checks how the engine's messages reach a caller. When a callback is set through setCallBack,
 * errors and status messages arrive as BravozaMessage batches, and a failed open returns null.
 * When no callback is set, the same error is thrown as an exception. Each test opens its own child
 * session and closes it in a finally block, so a failed assertion still ends the engine. The last
 * two tests cover closing data and opening it again, and an engine that stops while a session is
 * open.
 */
using System.Collections.Generic;
using System.Diagnostics;
using NUnit.Framework;

namespace Bravoza.EndToEnd
{
    [TestFixture]
    class MessageTests : EngineTest
    {
        /// <summary>
        /// Keeps every message batch in the order it arrives; the tests read m_Messages by index
        /// and by count.
        /// </summary>
        private class Collector : ICallBack
        {
            internal List<BravozaMessage> m_Messages = new List<BravozaMessage>();

            public void onMessages(IList<BravozaMessage> messages)
            {
                m_Messages.AddRange(messages);
            }
        }

        [Test]
        public void testEngineErrorReachesTheCallBack()
        {
            ISession session = openChild();
            try
            {
                Collector collector = new Collector();
                session.setCallBack(collector);
                // With a callback set, an unknown name gives null instead of an exception, and the
                // error comes as exactly one message.
                Assert.IsNull(session.openScalar("NoSuchName"));
                Assert.AreEqual(1, collector.m_Messages.Count);
                Assert.AreEqual(BravozaMessageCode.AM_InvalidUse, collector.m_Messages[0].Code);
                StringAssert.Contains("NoSuchName", collector.m_Messages[0].Message);

                // The write to Pi is refused as invalid use; the count going from 1 to 2 shows
                // each refused call adds exactly one message.
                session.openScalar("Pi").setValue(3.0);
                Assert.AreEqual(2, collector.m_Messages.Count);
                Assert.AreEqual(BravozaMessageCode.AM_InvalidUse, collector.m_Messages[1].Code);
            }
            finally
            {
                session.close();
            }
        }

        [Test]
        public void testEngineStatusMessageReachesTheCallBack()
        {
            ISession session = openChild();
            try
            {
                Collector collector = new Collector();
                session.setCallBack(collector);
                // The procedure returns 0 before its message has to be in; the count is then
                // polled every 50 ms for up to 5000 ms.
                Assert.AreEqual(0, session.openProcedure("Report").run(new IData[0]));
                // The engine pushes the message outside of any call, so it may arrive after the run.
                Assert.That(() => collector.m_Messages.Count, Is.EqualTo(1).After(5000, 50));
                Assert.AreEqual(BravozaMessageCode.AM_Info, collector.m_Messages[0].Code);
                StringAssert.Contains("halfway there", collector.m_Messages[0].Message);
            }
            finally
            {
                session.close();
            }
        }

        [Test]
        public void testEngineErrorWithoutCallBackThrows()
        {
            ISession session = openChild();
            try
            {
                // This is the same unknown-name error as in the callback test, but with no
                // callback it becomes BravozaInvalidUseException.
                Assert.Throws<BravozaInvalidUseException>(() => session.openMultiDim("NoSuchName"));
            }
            finally
            {
                session.close();
            }
        }

        [Test]
        public void testCloseAllDataAndOpenAgain()
        {
            ISession session = openChild();
            try
            {
                IScalarData rate = session.openScalar("Rate");
                rate.setValue(4.0);
                // Rate is reopened after closeAllData and still reads 4.0, so closing the data
                // keeps the write.
                session.closeAllData();
                Assert.AreEqual(4.0, session.openScalar("Rate").Double);

                ISetData cities = session.openSet("Cities");
                cities.close();
                Assert.AreEqual(4, session.openSet("Cities").Cardinality);
            }
            finally
            {
                session.close();
            }
        }

        [Test]
        public void testEngineEndsWhileTheSessionIsOpen()
        {
            string uri;
            Process engine = startEngine(out uri);
            // Connecting by uri rather than by engine folder means the SDK does not own the
            // engine, so the test can stop it under the session.
            ISession session = BRAVOZA.openSession(uri, projectCopy(), config());
            IScalarData rate = session.openScalar("Rate");
            stopEngine(engine);

            // The broken connection reaches the caller as the SDK's communication error.
            Assert.Catch<BravozaCommunicationException>(() => rate.setValue(2.0));
            // Closing still releases the session, and reports that the engine was not reached.
            Assert.Catch<BravozaException>(() => session.close());
        }
    }
}
