/*
 * Runs model procedures through a session: passing arguments, a run that exceeds its timeout, and
 * aborting a run from another thread after which the session can still run procedures.
 */
using System.Threading;
using NUnit.Framework;

namespace Bravoza.EndToEnd
{
    [TestFixture]
    class ProcedureTests : SessionTest
    {
        [Test]
        public void testRunWithArguments()
        {
            IProcedure solve = m_Session.openProcedure("Solve");
            // Solve declares two arguments. Its argument objects are read as scalars with their
            // model values and passed back in.
            Assert.AreEqual(2, solve.getNumberOfArguments());
            IScalarData rate = (IScalarData)solve.getArgument(0);
            IScalarData count = (IScalarData)solve.getArgument(1);
            Assert.AreEqual(1.5, rate.Double);
            Assert.AreEqual(3, count.Int);

            Assert.AreEqual(1, solve.run(rate, count));
            // The leading integer is the run's timeout; the run finishes within 10000 and still
            // returns 1.
            Assert.AreEqual(1, solve.run(10000, rate, count));
        }

        [Test]
        public void testRunLongerThanItsTimeout()
        {
            IProcedure longRun = m_Session.openProcedure("LongRun");
            // LongRun outlasts a 200 timeout, and the timeout surfaces as a communication error.
            Assert.Throws<BravozaCommunicationException>(() => longRun.run(200));
        }

        [Test]
        public void testAbortAndRunAgain()
        {
            IProcedure longRun = m_Session.openProcedure("LongRun");
            // abort tells whether a run was going on; it is tried until the run has started.
            Thread aborter = new Thread(() => { while (!longRun.abort()) Thread.Sleep(20); });
            aborter.Start();
            BravozaException e = Assert.Catch<BravozaException>(() => longRun.run());
            Assert.AreEqual(BravozaMessageCode.AM_Aborted, e.which());
            aborter.Join();

            // After the abort, the session still runs Solve to its usual result of 1.
            Assert.AreEqual(1, m_Session.openProcedure("Solve").run(m_Session.openScalar("Rate"), m_Session.openScalar("Count")));
        }
    }
}
