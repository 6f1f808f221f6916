/*
 * NUnit tests for procedures opened through a session backed by a mock session. They cover plain
 * runs, runs that bring back element-space changes, errors, argument counts, timeouts and aborts.
 * Each test gets a MockProcedure from getMockProcedure, opens it by the name "proc" through
 * m_Session, sets the mock's result, arguments or error, runs it, and checks return values,
 * exceptions and the messages collected by the callback mocks. The error mode chosen first
 * (userIgnoreError, userCloseSessionOnError or none) decides whether a failure comes back as a
 * return value plus one callback message or as a thrown exception. Timeout and abort tests steer
 * the mock's run through m_RunThreadState reset and activate.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using log4net;
using NUnit.Framework;

namespace Bravoza.core.tests {

    [TestFixture]
    class ProcedureTest : UnitBaseTest
    {
        /// <summary>
        /// One logger for the fixture; each test logs its own name when info logging is on.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Argument fields are filled by setUpArgs and are only valid in tests that call it first.
        /// </summary>
        MockBaseData m_argPar;
        MockBaseData m_argSet;
        MockBaseData m_argScal;

        /// <summary>
        /// Minimal IData whose only working members are Name and close. Every other property and
        /// method throws Exception, so it is only usable where nothing reads its type, dimension or
        /// cardinality.
        /// </summary>
        private sealed class MockObject : IData
        {
            internal MockObject(string name)
            {
                Name = name;
            }

            public DataType DataType
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public ValueType ValueType
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public int Dimension
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public int Cardinality
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public void empty()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            /// <summary>
            /// Set once by the constructor; the private setter keeps it read-only from outside.
            /// </summary>
            public string Name { get; private set; }

            public void close()
            {
                // nothing to do
            }
        }


        /// <summary>
        /// Runs before every test so each one starts from the base class's setup.
        /// </summary>
        [SetUp]
        public void setUp()
        {
            base.setUpTest();
        }

        /// <summary>
        /// Runs after every test, including failed ones, through the base class's teardown.
        /// </summary>
        [TearDown]
        public void tearDown()
        {
            base.tearDownTest();
        }

        /// <summary>
        /// Checks that run passes on the procedure's own result and that ToString gives the
        /// procedure name.
        /// </summary>
        [Test]
        public void testRunNoChanges()
        {
            if (logger.IsInfoEnabled) logger.Info("testRunNoChanges");

            //
            // run without errors, and without timeout
            //
            MockProcedure proc = getMockProcedure();
            this.m_MockSes.m_Proc = proc;

            IProcedure p = this.m_Session.openProcedure("proc");
            Assert.NotNull(p);

            // The result is set after the procedure was opened, so run must read m_Result at run
            // time. Here 8 set on the mock must come back as 8.
            proc.m_Result = 8;
            int runResult = p.run();

            Assert.AreEqual(8, runResult);
            Assert.AreEqual("proc", p.ToString());
            p.close();
        }

        /// <summary>
        /// Checks that element-space changes made on the mock during a run become visible locally
        /// after updateData. S0 starts with ten root elements numbered 0 to 9, and the labels "ten"
        /// and "eleven" (elements 10 and 11) extend it to twelve.
        /// </summary>
        [Test]
        public void testRunWithChanges()
        {
            if (logger.IsInfoEnabled) logger.Info("testRunWithChanges");

            userIgnoreError();

            //
            // set stuff atomically
            //
            string[] rootElements = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
            MockElementSpace es = new MockElementSpace(m_MockSes, "S0", rootElements);
            m_MockSes.addElementSpace(es);
            initThreadedRootSet("S0", false);

            BaseSet ers = getBaseSet("S0");

            MockProcedure proc = getMockProcedure();
            m_MockSes.m_Proc = proc;

            // S0 is marked changed both as an element space and as data, so both kinds of update
            // apply to it.
            m_MockSes.m_changedElementSpaces.Add("S0");
            m_MockSes.setChanged("S0");

            // set two labels
            m_MockSes.getMockElementspace("S0").m_Labels.Add("ten");
            // The new label and element are added on the mock side only, so the local set does not
            // know them yet.
            m_MockSes.getMockElementspace("S0").m_Labels.Add("eleven");
            ((MockSet)m_MockSes.getMockData("S0")).m_Elements.Add(10);
            ((MockSet)m_MockSes.getMockData("S0")).m_Elements.Add(11);

            Element el = new Element(ers);
            // Before the run the local element cannot be set to the new label "eleven".
            Assert.False(el.check_setLabel("eleven"));

            //
            // open and run procedure
            //
            IProcedure p = m_Session.openProcedure("proc");
            Assert.NotNull(p);

            p.run();

            //
            // openData...
            //
            List<IData> updatedData = new List<IData>();
            // After the run, updateData is expected to report exactly one data object, the S0 root
            // set, by reference.
            m_Session.updateData(updatedData, -1);

            Assert.AreEqual(1, updatedData.Count);
            // Once the update has been applied, the new label must resolve locally.
            Assert.AreEqual(ers, updatedData[0]);       // equality on reference

            //
            // validate the results
            //
            Assert.True(el.check_setLabel("eleven"));

            p.close();
        }

        /// <summary>
        /// No user error mode is chosen here, so the mock's default error must surface as a
        /// BravozaException thrown from run.
        /// </summary>
        [Test]
        public void testRunWithError()
        {
            if (logger.IsInfoEnabled) logger.Info("testRunWithError");

            //
            // run with errors, and without timeout
            //
            MockProcedure proc = getMockProcedure();
            this.m_MockSes.m_Proc = proc;
            IProcedure p = this.m_Session.openProcedure("proc");
            Assert.NotNull(p);

            proc.m_ErrorSetter.setDefaultError();

            try
            {
                p.run();
                Assert.Fail("run with error did not throw!");
            }
            catch (BravozaException e)
            {
                // OK
            }
            p.close();
        }

        /// <summary>
        /// Checks which changes survive a failed run. S0 gains two labels and T0 is emptied
        /// locally. The test expects that even though run throws, the new S0 label becomes visible
        /// and T0 stays empty.
        /// </summary>
        [Test]
        public void testRunWithErrorAndChanges()
        {
            if (logger.IsInfoEnabled) logger.Info("testRunWithErrorAndChanges");

            //
            // set stuff atomically
            //
            string[] rootElements = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
            MockElementSpace es = new MockElementSpace(m_MockSes, "S0", rootElements);
            m_MockSes.addElementSpace(es);
            initThreadedRootSet("S0", false);
            // T0 holds elements 3 and 4 of S0, so "three" is a member at first.
            int[] t0 = { 3, 4 };
            m_MockSes.addData(new MockSet(m_MockSes, "T0", "S0", t0, false), m_RunThreadState);
            Element el = new Element(getBaseSet("S0"));
            BaseSet bs;
            bs = getBaseSet("T0");
            Element E = new Element(bs);

            MockProcedure proc = getMockProcedure();
            this.m_MockSes.m_Proc = proc;

            m_MockSes.m_changedElementSpaces.Add("S0");
            m_MockSes.setChanged("S0");
            m_MockSes.setChanged("T0");

            // set two labels
            m_MockSes.getMockElementspace("S0").m_Labels.Add("ten");
            m_MockSes.getMockElementspace("S0").m_Labels.Add("eleven");
            Assert.False(el.check_setLabel("eleven"));

            Assert.True(E.check_setLabel("three"));
            // T0 is emptied locally before the run, and the failing run must not put "three" back.
            bs.empty();

            // now open and run procedure
            IProcedure p = m_Session.openProcedure("proc");
            Assert.NotNull(p);

            proc.m_ErrorSetter.setDefaultError();

            try
            {
                p.run();
                Assert.Fail("run with error did not throw!");
            }
            catch (BravozaException e)
            {
                // OK
            }


            Assert.True(el.check_setLabel("eleven"));

            Assert.False(E.check_setLabel("three"));

            p.close();
        }

        /// <summary>
        /// Builds the three argument mocks on top of the 3D domain sets; initDomainSets3D must run
        /// first because the set argument lives on T1.
        /// </summary>
        private void setUpArgs()
        {
            if (logger.IsInfoEnabled) logger.Info("setUpArgs");

            initDomainSets3D();

            // Element numbers of T1 for the set argument: 3*4 = 12 and 3*6 = 18.
            int[] nn = { 3 * 4, 3 * 6 };

            // Multi-dimensional double argument named "proc.argPar"; testErrorRunSessionClose
            // later writes the value 7.14 into it.
            m_argPar = new MockMultiDim(Session.RemoteDataType.rtMDDouble, 0, m_MockSes, "proc.argPar", 1, false);
            m_argSet = new MockSet(m_MockSes, "proc.argSet", "T1", nn, false);
            // Scalar argument holding 42; testArguments expects it to have dimension 0.
            m_argScal = new MockScalar("proc.argSet", m_MockSes, 42, false);
        }

        /// <summary>
        /// Checks that run enforces the registered argument count exactly. Too few or too many
        /// objects throw BravozaInvalidUseException, and the exact count is accepted.
        /// </summary>
        [Test]
        public void testRunWithArgs()
        {
            if (logger.IsInfoEnabled) logger.Info("testRunWithArgs");

            MockObject obj1 = new MockObject("aap");
            MockObject obj2 = new MockObject("noot");
            
            // Only the first argument is registered; run with anything other than exactly one
            // object must raise BravozaInvalidUseException before anything reaches the server.
            setUpArgs();
            // The first procedure has exactly one registered argument.
            getMockProcedure().addArg(m_argPar);
            IProcedure p = m_Session.openProcedure("proc");
            Assert.NotNull(p);

            try
            {
                p.run();
                Assert.Fail("no arguments; 1 required!");
            }
            catch (BravozaInvalidUseException e)
            {
            }
            // Exactly one object is accepted, even though MockObject throws on most members.
            p.run(obj1);

            try
            {
                p.run(obj1, obj2);
                Assert.Fail("two arguments; 1 required!");
            }
            catch (BravozaInvalidUseException e)
            {
            }
            p.close();

            // The reopened procedure has the set argument and the multi-dimensional argument
            // registered, so two objects are now required.
            MockProcedure mockProc = getMockProcedure();
            mockProc.addArg(m_argSet);
            mockProc.addArg(m_argPar);
            p = m_Session.openProcedure("proc");
            Assert.NotNull(p);
            try
            {
                p.run();
                Assert.Fail("no arguments; 2 required!");
            }
            catch (BravozaInvalidUseException e)
            {
            }
            try
            {
                p.run(obj1);
                Assert.Fail("1 argument; 2 required!");
            }
            catch (BravozaInvalidUseException e)
            {
            }
            // Two objects match the two registered arguments, so this call must not throw.
            p.run(obj1, obj2);

            p.close();
        }

        /// <summary>
        /// Checks a run that times out under the ignore-error mode. It must return -1 and put
        /// exactly one AM_Communication message in m_MockCB.
        /// </summary>
        [Test]
        public void testTimeOut()
        {
            if (logger.IsInfoEnabled) logger.Info("testTimeOut");

            userIgnoreError();
            // 
            // set up procedure with nannner time
            //
            getMockProcedure();
            // reset before the run and activate after it release the mock's run only after the
            // timed-out call with timeout 1 has returned.
            m_RunThreadState.reset();

            IProcedure p = m_Session.openProcedure("proc");
            Assert.NotNull(p);

            //
            // run procedure
            //
            int res = p.run(1);
            m_RunThreadState.activate();

            //
            // We expect this returns an error code!
            //
            Assert.AreEqual(-1, res);
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_Communication, m_MockCB.m_Messages[0].Code);
            // The message text is prefixed with the procedure name and a colon.
            Assert.AreEqual("proc: Time out while waiting for procedure to finish.", m_MockCB.m_Messages[0].Message);
            
            p.close();
        }

        /// <summary>
        /// Same timeout as testTimeOut but with no user error mode chosen.
        /// </summary>
        [Test]
        public void testTimeOutThrow()
        {
            if (logger.IsInfoEnabled) logger.Info("testTimeOut");

            //
            // set up procedure with nannner time
            //
            getMockProcedure();
            m_RunThreadState.reset();

            IProcedure p = m_Session.openProcedure("proc");
            Assert.NotNull(p);

            //
            // run procedure
            //
            try
            {
                // Without a user error handler the timeout surfaces as
                // BravozaCommunicationException, and no callback is expected afterwards.
                p.run(1);
            }
            catch (BravozaCommunicationException e) { }
            // Releases the mock's run after the timeout so it can end.
            m_RunThreadState.activate();

            //
            // No callback must be called anymore
            //

            p.close();
        }

        /// <summary>
        /// Checks a timeout under the close-session mode. It must return -1, send one
        /// AM_Communication message to the close-session callback and stop the mock procedure.
        /// </summary>
        [Test]
        public void testTimeOutSessionClose()
        {
            if (logger.IsInfoEnabled) logger.Info("testTimeOutSessionClose");

            userCloseSessionOnError();
            // 
            // set up procedure with nannner time
            //
            MockProcedure proc = getMockProcedure(10);
            m_RunThreadState.reset();

            IProcedure p = m_Session.openProcedure("proc");
            Assert.NotNull(p);

            //
            // run procedure
            //
            int res = p.run(1);
            m_RunThreadState.activate();

            //
            // We expect this returns an error code!
            //
            Assert.AreEqual(-1, res);
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_Communication, m_MockCallBackSessionClose.m_Messages[0].Code);
            // The close-session handling must also stop the procedure that is still running on the
            // mock.
            Assert.AreEqual(true, proc.procedureWasStopped());
        }

        /// <summary>
        /// Checks argument access on an open procedure and how arguments behave when it is closed.
        /// The scalar comes first with dimension 0 and the set second with dimension 1.
        /// </summary>
        [Test]
        public void testArguments()
        {
            if (logger.IsInfoEnabled) logger.Info("testArguments");
            setUpArgs();
            MockProcedure proc = getMockProcedure();

            //
            // stop interesting arguments
            //
            proc.addArg(m_argScal);
            proc.addArg(m_argSet);

            IProcedure p = m_Session.openProcedure("proc");
            Assert.AreEqual(2, p.getNumberOfArguments());

            //
            // Check if this is OBTAINED BY NAME
            //
            IData arg0 = p.getArgument(0);
            string arg0Name = arg0.Name;
            Assert.AreEqual(0, arg0.Dimension);
            // Asking for the same index again must give an equal object.
            Assert.AreEqual(p.getArgument(0), arg0);
            p.close();  // closing argument must be OK

            // After the procedure is closed its argument must no longer be found by name in the
            // session.
            Assert.IsNull(m_Session.findProcedureArgument(arg0Name));

            p = m_Session.openProcedure("proc");
            IData arg1 = p.getArgument(1);
            Assert.AreEqual(1, arg1.Dimension);
            // Closing an argument on its own and then the procedure must both work.
            arg1.close();
            p.close();
        }

        /// <summary>
        /// A run that fails under the close-session mode must not throw. Instead exactly one
        /// message goes to the close-session callback.
        /// </summary>
        [Test]
        public void testErrorRunSessionClose()
        {
            if (logger.IsInfoEnabled) logger.Info("testErrorRunSessionClose");

            userCloseSessionOnError();
            setUpArgs();
            MockProcedure proc = getMockProcedure();
            proc.addArg(m_argPar);

            IProcedure p = m_Session.openProcedure("proc");

            // The only registered argument is multi-dimensional, so the cast to IMultiDimData
            // holds.
            IMultiDimData data = (IMultiDimData)p.getArgument(0);
            ITuple tuple = data.createTuple();
            ((BaseTuple)tuple).internalGetElement(0).ElementNr = 5;
            // Sets 7.14 at element number 5 of the first tuple position, written directly through
            // BaseTuple.
            data.setValue(tuple, 7.14);

            proc.m_ErrorSetter.setDefaultError();

            int i = p.run(data);

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /// <summary>
        /// Like testErrorRunSessionClose, but the argument is reached through IDataView and run is
        /// called without passing it. Exactly one close-session message is still expected.
        /// </summary>
        [Test]
        public void testErrorArgsSessionClose()
        {
            if (logger.IsInfoEnabled) logger.Info("testErrorArgsSessionClose");

            userCloseSessionOnError();
            setUpArgs();
            MockProcedure proc = getMockProcedure();
            proc.addArg(m_argPar);

            IProcedure p = m_Session.openProcedure("proc");

            IDataView data = (IDataView)(IMultiDimData)p.getArgument(0);
            ITuple tuple = data.createTuple();
            ((BaseTuple)tuple).internalGetElement(0).ElementNr = 5;
            data.setValue(tuple, 7.14);

            proc.m_ErrorSetter.setDefaultError();

            int i = p.run();

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }
        
        /// <summary>
        /// The error is set after opening, so fetching the argument fails instead. It must return
        /// null and report one close-session message.
        /// </summary>
        [Test]
        public void testErrorGetArgSessionClose()
        {
            if (logger.IsInfoEnabled) logger.Info("testErrorGetArgSessionClose"); 

            userCloseSessionOnError();
            setUpArgs();
            MockProcedure proc = getMockProcedure();
            proc.addArg(m_argPar);
            IProcedure p = m_Session.openProcedure("proc");
            proc.m_ErrorSetter.setDefaultError();
            Assert.IsNull(p.getArgument(0));
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /// <summary>
        /// Under the ignore-error mode a failing run gives one m_MockCB message. Its text is the
        /// mock's default error text prefixed with "proc: ".
        /// </summary>
        [Test]
        public void testErrorRunIgnore()
        {
            if (logger.IsInfoEnabled) logger.Info("testErrorRunIgnore");

            userIgnoreError();
            setUpArgs();
            MockProcedure proc = getMockProcedure();
            proc.addArg(m_argPar);

            IProcedure p = m_Session.openProcedure("proc");

            IMultiDimData data = (IMultiDimData)p.getArgument(0);
            ITuple tuple = data.createTuple();
            ((BaseTuple)tuple).internalGetElement(0).ElementNr = 5;
            data.setValue(tuple, 7.14);

            proc.m_ErrorSetter.setDefaultError();

            int i = p.run(data);

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual("proc: muhahahahahaha", m_MockCB.m_Messages[0].Message);
        }

        /// <summary>
        /// A failing getArgument under the ignore-error mode returns null and reports the error
        /// once, with the procedure name prefix.
        /// </summary>
        [Test]
        public void testErrorGetArgIgnore()
        {
            if (logger.IsInfoEnabled) logger.Info("testErrorGetArgIgnore"); 

            userIgnoreError();
            setUpArgs();
            MockProcedure proc = getMockProcedure();
            proc.addArg(m_argPar);
            IProcedure p = m_Session.openProcedure("proc");
            proc.m_ErrorSetter.setDefaultError();
            Assert.IsNull(p.getArgument(0));
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual("proc: muhahahahahaha", m_MockCB.m_Messages[0].Message);
        }

        /// <summary>
        /// Checks that a run after a timeout returns the procedure's result and adds no message.
        /// The first run(1) times out and returns -1 with one message, and the later run without a
        /// timeout must give the new m_Result of 42.
        /// </summary>
        [Test]
        public void testRunNr()
        {
            if (logger.IsInfoEnabled) logger.Info("testRunNr");

            // setup
            initSparse3D();
            userIgnoreError();
            MockProcedure proc = getMockProcedure(40);
            IProcedure p = m_Session.openProcedure("proc");

            // touch
            m_Session.openSet("T1");
            // Both sets are opened so that the changes marked on them concern data that is open
            // locally.
            m_Session.openSet("T0");

            // dirty
            m_MockSes.setChanged("T0");
            
            // check timed out
            int rv = p.run(1);

            Assert.AreEqual(-1, rv);
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual("proc: Time out while waiting for procedure to finish.", m_MockCB.m_Messages[0].Message);
            
            // The result is changed after the timed-out call, so the second run must report the
            // value read then.
            proc.m_Result = 42;

            // touch again
            m_MockSes.setChanged("T1");

            // rerun to complete old result
            rv = p.run();
            // The message count stays at 1, so the completing run adds no message.
            Assert.AreEqual(proc.m_Result, rv);
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }

        /// <summary>
        /// Runs the procedure on a second thread and aborts it from this one. abort must return
        /// true while the run is in progress, and the run must report one AM_Aborted message.
        /// </summary>
        [Test]
        public void testAbort()
        {
            getMockProcedure(2000);
            IProcedure proc = m_Session.openProcedure("proc");

            userIgnoreError();

            //
            // run procedure in separate thread
            //
            Thread thr = new Thread(
                delegate()
                    {
                        proc.run();
                    }
            );
            // The run blocks the thread, so abort can only be tested from outside it.
            thr.Start();
            
            // give the thread some time to get going
            // note that this is an ugly spin lock thingy
            Thread.Sleep(10);
            
            //
            // Abort the procedure with indef timeout
            //
            Assert.AreEqual(true, proc.abort());

            // Join so the message is checked only after the run thread has finished.
            thr.Join();

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_Aborted, m_MockCB.m_Messages[0].Code);
        }

        /// <summary>
        /// abort on a procedure that was never run must return false.
        /// </summary>
        [Test]
        public void testAbortWhileNotRunning()
        {
            getMockProcedure(10);
            IProcedure proc = m_Session.openProcedure("proc");

            //
            // Abort the procedure with indef timeout
            //
            Assert.AreEqual(false, proc.abort());
        }

        /// <summary>
        /// Aborts with a timeout of 1 while the mock does not end on its own. abort must still
        /// return true and report AM_Aborted.
        /// </summary>
        [Test]
        public void testAbortTimeout()
        {
            // simulate procedure termination, do not wake up thread
            getMockProcedure(20, false);
            IProcedure proc = m_Session.openProcedure("proc");

            userIgnoreError();
            // reset here and activate at the end keep the mock's run held until the test has
            // finished its checks.
            m_RunThreadState.reset();
            
            Thread thr = new Thread(
                delegate()
                    {
                        proc.run();
                    }
            );
            thr.Start();

            // give the thread some time to get going
            // note that this is an ugly spin lock thingy
            Thread.Sleep(2);
            //
            // Abort the procedure with a timeout of 1
            //
            Assert.AreEqual(true, proc.abort(1));

            thr.Join();

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_Aborted, m_MockCB.m_Messages[0].Code);

            m_RunThreadState.activate();        // cleanup: exit thread
            proc.close();
        }

        /// <summary>
        /// After an abort, the same procedure must run again normally: once the old messages are
        /// cleared, the second run adds none.
        /// </summary>
        [Test]
        // "Timeout cancelled procedure gives error"
        public void testRunAfterAbortShouldBeOK()
        {
            getMockProcedure(20);
            IProcedure proc = m_Session.openProcedure("proc");

            userIgnoreError();
            Thread thr = new Thread(
                delegate()
                    {
                        proc.run();
                    }
            );
            thr.Start();
            
            Thread.Sleep(2);
            //
            // Abort the procedure with indef timeout
            //
            Assert.AreEqual(true, proc.abort());

            thr.Join();
      
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_Aborted, m_MockCB.m_Messages[0].Code);
            // Clears the abort message so the next check sees only what the second run reports.
            m_MockCB.m_Messages.Clear();

            proc.run();
            Assert.AreEqual(0, m_MockCB.m_Messages.Count);
        }
    }

}
