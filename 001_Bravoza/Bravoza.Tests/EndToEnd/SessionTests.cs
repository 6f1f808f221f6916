/*
 * Covers how sessions reach an engine. A session opened from an engine folder starts a child
 * process that ends when the session closes. A session opened from a uri connects to an engine
 * already listening. A missing bin folder gives an error message. Writes made in one session are
 * seen by the next session on the same project.
 */
using System;
using System.Diagnostics;
using System.Linq;
using NUnit.Framework;

namespace Bravoza.EndToEnd
{
    [TestFixture]
    class SessionTests : EngineTest
    {
        [Test]
        public void testChildEngineStartsAndEndsWithTheSession()
        {
            // Process ids taken before the open let the new child be told apart from other running
            // hosts; Single fails unless exactly one new process appeared.
            int[] before = Process.GetProcessesByName("renrora_a3host").Select(p => p.Id).ToArray();
            ISession session = openChild();
            Process child = Process.GetProcessesByName("renrora_a3host").Single(p => !before.Contains(p.Id));
            Assert.AreEqual(4, session.openSet("Cities").Cardinality);

            session.close();
            // The child gets up to 20000 ms to exit once the session closes.
            Assert.True(child.WaitForExit(20000), "the child engine ends with the session");
        }

        [Test]
        public void testConnectToListeningEngine()
        {
            string uri;
            Process engine = startEngine(out uri);
            try
            {
                ISession session = BRAVOZA.openSession(uri, projectCopy(), config());
                Assert.AreEqual(2, session.openSet("Ports").Cardinality);
                session.close();
            }
            finally
            {
                stopEngine(engine);
            }
        }

        [Test]
        public void testMissingEngineFolder()
        {
            Exception e = Assert.Catch(() => BRAVOZA.openSession(EngineFolder + "-missing", projectCopy(), config()));
            // Appending "-missing" gives a folder that does not exist, so the open fails with this
            // message.
            StringAssert.Contains("Unable to access BRAVOZA bin folder", e.Message);
        }

        [Test]
        public void testWritesSeenByTheNextSession()
        {
            string uri;
            Process engine = startEngine(out uri);
            try
            {
                string project = projectCopy();
                ISession first = BRAVOZA.openSession(uri, project, config());
                first.openSet("Cities").add("Delft");
                first.openScalar("Count").setValue(7);
                first.openMultiDim("Population").setValue(new Tuple("Utrecht"), 361);
                // The first session closes without calling updateData; the second session still
                // reads all three writes, so close carries them to the project.
                first.close();

                ISession second = BRAVOZA.openSession(uri, project, config());
                Assert.True(second.openSet("Cities").contains("Delft"));
                Assert.AreEqual(7, second.openScalar("Count").Int);
                Assert.AreEqual(361, second.openMultiDim("Population").getInt(new Tuple("Utrecht")));
                second.close();
            }
            finally
            {
                stopEngine(engine);
            }
        }
    }
}
