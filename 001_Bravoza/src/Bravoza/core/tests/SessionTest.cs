/*
 * Exercises Session against the mock session, mock data and callbacks that the UnitBaseTest base
 * class provides. Each test builds a scenario through base class helpers and m_MockSes, opens data
 * through m_Session, then checks return values, thrown exceptions or the messages collected by
 * m_MockCB and m_MockCallBackSessionClose. Writes are buffered in the session and reach the mocks
 * through flush, flushAll or updateData. RunThreadState objects are reset to hold mock calls and
 * activated to let them proceed, which is how timeouts and the MaxFlush bound are provoked. Error
 * tests come in pairs: the _throw variants expect a BravozaException, and the _close variants
 * first call userCloseSessionOnError and count messages instead.
 */
using log4net;
using NUnit.Framework;
using rapi4net.RAPI;
using System.Collections.Generic;
using System.Threading;

namespace Bravoza.core.tests
{
    /// <summary>
    /// The fixture keeps no state of its own besides the logger; m_Session, m_MockSes,
    /// m_RunThreadState and the mock callbacks all come from UnitBaseTest.
    /// </summary>
    [TestFixture]
    class SessionTest : UnitBaseTest
    {
        /// <summary>
        /// Logger named after the declaring type; most tests log their own name at Info level,
        /// guarded by IsInfoEnabled so nothing is formatted when Info is off.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs the base class setup before every test, which is what supplies the session and
        /// mocks used below.
        /// </summary>
        [SetUp]
        public void setUp()
        {
            setUpTest();
        }

        /// <summary>
        /// Runs the base class teardown after every test; tests that close m_Session themselves set
        /// m_sorrykilledSession before they end.
        /// </summary>
        [TearDown]
        public void tearDown()
        {
            tearDownTest();
        }

        [Test]
        public void testOpenProject()
        {
            //smoke test that openproject works
            if (logger.IsInfoEnabled)
                logger.Info("testOpenProject");
            string projectFile = "testProj";
            // Smoke test: it passes as long as openProject does not throw for this name.
            m_Session.openProject(projectFile);
        }

        [Test]
        public void testClose()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testClose");
            //smoke test that close works
            m_sorrykilledSession = true;
            // m_sorrykilledSession was set just above because this test closes m_Session itself;
            // the test passes if close does not throw.
            m_Session.close();
        }

        [Test]
        public void testGetOptions()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetOptions");
            // Per the assertions below, Session.Timeout equals 1000 times Config.Timeout, so a
            // Config timeout of 1 reads back as 1000 from the session.
            Config opt = new Config();
            opt.Timeout = 1;

            // Each session in this test gets its own core from createInstance, while both share
            // the same default ARMI config.
            armi4net.IConfig aconf = armi4net.ARMI.createDefaultConfig();
            armi4net.ICore core = armi4net.ARMI.createInstance(armi4net.ARMI.createDefaultResourceResolver(), aconf);

            Session optsession = new Session(opt, core, null);
            // opt is changed to 2 right after construction, yet the session must still report 1,
            // so the test requires Session to keep the value it had when it was built.
            opt.Timeout = 2;
            Assert.AreEqual(1, optsession.getConfig().Timeout);
            Assert.AreEqual(optsession.Timeout, 1000 * optsession.getConfig().Timeout);
            optsession.close();

            // Second round: opt already holds 2, so the new session reports 2 (2000 through
            // Session.Timeout) and ignores the later change to 3.
            core = armi4net.ARMI.createInstance(armi4net.ARMI.createDefaultResourceResolver(), aconf);
            optsession = new Session(opt, core, null);
            opt.Timeout = 3;
            Assert.AreEqual(2, optsession.getConfig().Timeout);
            Assert.AreEqual(optsession.Timeout, 1000 * optsession.getConfig().Timeout);
            optsession.close();
        }

        [Test]
        public void testBoundedFlibUndelayed()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testBoundedFlibUndelayed");

            try
            {
                // The MaxFlush setter validates its input: -1 here and 0 below must both raise
                // BravozaInvalidUseException with exactly this message.
                m_Session.m_Config.MaxFlush = -1;
                Assert.Fail("Expected an exception since the amount is too small"); 
            }
            catch (BravozaInvalidUseException e)
            {
                Assert.AreEqual("Maximum number of flushes in background must be positive.", e.Message);
            }
            try
            {
                m_Session.m_Config.MaxFlush = 0;
                Assert.Fail("Expected an exception since the amount is too small"); 
            }
            catch (BravozaInvalidUseException e)
            {
                Assert.AreEqual("Maximum number of flushes in background must be positive.", e.Message);
            }
            // 1 is the smallest value the setter accepts, so at most one flush may be in the
            // background from here on.
            m_Session.m_Config.MaxFlush = 1;
            // Element spaces must exist before data is opened; testErrorGetElementSpace_throw
            // shows that opening fails without them.
            initDomainSets3D();

            MockBaseData p1 = getMockData2D("P1");
            m_MockSes.addData(p1, m_RunThreadState);
            IMultiDimData p1d = m_Session.openMultiDim("P1");
            MockBaseData p2 = getMockData2D("P2");
            m_MockSes.addData(p2, m_RunThreadState);
            IMultiDimData p2d = m_Session.openMultiDim("P2");

            // The same tuple is written to both P1 and P2, so two data objects hold buffered
            // writes while MaxFlush is 1, and the flush of P1 must still succeed.
            Bravoza.Tuple t = new Bravoza.Tuple("one", "dos");

            p1d.setValue(t, 4.0);
            p2d.setValue(t, 4.0);

            //test flush works 
            p1d.flush();
        }


        [Test]
        public void testBoundedFlibDelayed()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testBoundedFlibDelayed");
            initDomainSets3D();

            MockMultiDim p1 = getMockData2D("A");
            MockMultiDim p2 = getMockData2D("B");
            MockMultiDim p3 = getMockData2D("C");
            // All three mocks share p1rs; reset puts it into the waiting state so their flushes
            // stay pending until activate is called.
            RunThreadState  p1rs = new RunThreadState("testBoundedFlibDelayed");
            p1rs.reset();
            m_MockSes.addData(p1, p1rs);
            m_MockSes.addData(p2, p1rs);
            m_MockSes.addData(p3, p1rs);
            IMultiDimData p1d = m_Session.openMultiDim("A");
            IMultiDimData p2d = m_Session.openMultiDim("B");
            IMultiDimData p3d = m_Session.openMultiDim("C");

            Bravoza.Tuple t = new Bravoza.Tuple("one", "dos");

            p1d.setValue(t, 3.0);
            p2d.setValue(t, 3.0);
            p3d.setValue(t, 3.0);

            // MaxFlush is raised to 2 and Session.Timeout set to 50 after the writes; the first
            // two flushes take both background slots and stay blocked on p1rs.
            m_Session.m_Config.MaxFlush = 2;
            m_Session.Timeout = 50;
            //test flush works 
            p1d.flush();
            p2d.flush();
            // With both slots busy, the third flush must wait and is expected to end in
            // BravozaCommunicationException once the 50 timeout runs out.
            try
            {
                p3d.flush();        // one will fail because of the max flushes
                Assert.Fail("waits for one of the others to finish since MaxFlushInBackground == 2");
            }
            catch (BravozaCommunicationException)
            { }

            // Releasing p1rs lets the pending flushes complete; updateData collects them, and each
            // mock, p3 included, is then expected to report exactly one flush.
            p1rs.activate();  // will allow flush on p1 or p2 to succeed

            m_Session.updateData();   //will receive succeed flushes
            Assert.AreEqual(1, p1.m_FlushCount);
            Assert.AreEqual(1, p2.m_FlushCount);
            Assert.AreEqual(1, p3.m_FlushCount);
            // Reset again so the second round starts with flushes blocked.
            p1rs.reset();

            p1d.setValue(t, 4.0);
            p2d.setValue(t, 4.0);
            p3d.setValue(t, 4.0);

            // With MaxFlush 3 all three flushes fit at once, so none of them is rejected; the test
            // expects updateData to return with every mock at two flushes.
            m_Session.m_Config.MaxFlush = 3;
            p1d.flush();
            p2d.flush();
            p3d.flush();
            // The ThreadDelay on p1rs with 10 is started before updateData, as in the other tests
            // that wait on a reset state.
            ThreadDelay delay = new ThreadDelay(p1rs, 10);
            delay.start();

            m_Session.updateData();
            Assert.AreEqual(2, p1.m_FlushCount);
            Assert.AreEqual(2, p2.m_FlushCount);
            Assert.AreEqual(2, p3.m_FlushCount);
        }

        [Test]
        public void testMaxBufferSize()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testMaxBufferSize");
            try
            {
                // The setter compares against MaxTransmitSize and must reject a buffer smaller
                // than one transmission; any other exception type fails the test.
                m_Session.m_Config.MaxBufferSize = 500; //less than max TransmitSize
                Assert.Fail("Expected an exception since the amount is smaller than the max Transmit amount");
            }
            catch (BravozaInvalidUseException)
            { }
        }

        [Test]
        public void testMaxBufferSize2()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testMaxBufferSize2");

            // Transmit size and buffer size are both 6000, so the buffer is no larger than one
            // transmission; MaxTransmitSize is set first so the buffer size passes the check shown
            // in testMaxBufferSize.
            m_Session.m_Config.MaxTransmitSize = 6000;
            m_Session.m_Config.MaxBufferSize = 6000;
            initDomainSets3D();

            MockBaseData p3 = getMockData3D("P", false);
            m_MockSes.addData(p3, m_RunThreadState);
            IMultiDimData p3d = m_Session.openMultiDim("P");
            ITuple t;

            t = p3d.createTuple();
            IIterator iterator;

            // An iterator with 1000 and a single next() give the first tuple, which is reused as
            // the key for every write in the loop.
            iterator = p3d.createIterator(1000);

            iterator.reset();
            iterator.next();            // == "one", "uno", cat1 "one"
            iterator.getTuple(t);
            // From here the mock session fails its calls, so the first flush forced by a full
            // buffer surfaces as a BravozaException.
            m_MockSes.m_ErrorSetter.setDefaultError();

            // i is declared outside the loop so the catch can see how far the writes got: the
            // failure is expected at i == 1008 (tolerance 0.01), meaning writes for i = 1 to 1007
            // were buffered before it.
            double i = 0;
            try
            {
                for (i = 1; i < 1500; i++)
                    p3d.setValue(t, i);     // == "one", "dos", cat1 "two"
            }
            catch (BravozaException)
            {
                Assert.AreEqual(1008, i, 0.01);
            }

            // Errors are cleared before the test ends, as in the other tests that set them.
            m_MockSes.m_ErrorSetter.resetErrors();

        }

        [Test]
        public void testTimeOut()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testTimeOut");

            // With userIgnoreError the failure is reported to m_MockCB as a message rather than
            // thrown, which is why the add below is checked through the message list and not a
            // catch.
            userIgnoreError();
            initSparse1D(false, false);

            // m_RunThreadState is reset before the ThreadDelay starts, and Session.Timeout is 1
            // against a delay of 20, so the add on T0 is expected to time out with exactly one
            // AM_Communication message.
            m_RunThreadState.reset(); //let delay thread wait

            ThreadDelay delay = new ThreadDelay(m_RunThreadState, 20);
            m_Session.Timeout = 1;
            ISetData set = m_Session.openSet("T0");
            delay.start();
            set.add("nine");
            Assert.AreEqual(1, m_MockCB.m_Messages.Count, "this test may Fail if it is running too slow");
            Assert.AreEqual(BravozaMessageCode.AM_Communication, m_MockCB.m_Messages[0].Code);
            try
            {
                // Joining keeps the delay thread from outliving the test; an interrupt while
                // joining fails the test.
                delay.join();
            }
            catch (ThreadInterruptedException e)
            {
                Assert.Fail("Catched an InterruptedException: " + e.Message);
            } 
        }

        [Test]
        public void testUpdateDataTimeOut()
        {
            initSparse1D(false, false);
            // Mock calls are held for 1500 while updateData gets a timeout of 2, so the update is
            // expected to give up and report one AM_Communication message.
            int delayTime = 1500 ;
            int timeout = 2;
            //setup mock objects
            RunThreadState dataState = new RunThreadState("dataState");
            ThreadDelay dataDelay = new ThreadDelay(dataState, delayTime);
            // P runs on its own dataState, so its flush is blocked independently of the set T0,
            // which uses m_RunThreadState.
            m_MockSes.addData(new MockMultiDim(Session.RemoteDataType.rtMDDouble, 1, m_MockSes, "P", 1, false), dataState);
            IMultiDimData p = m_Session.openMultiDim("P");
            ISetData t = m_Session.openSet("T0");
            
            //fill the buffers
            t.add("nine");
            // Both T0 and P get one buffered write, so updateData has pending work on two
            // different states.
            p.setValue(new Bravoza.Tuple("nine"), 9.0);
            // ChainedThreadDelay is built on m_RunThreadState and handed dataDelay; both states
            // are reset just before it starts so every pending mock call waits.
            ChainedThreadDelay delay = new ChainedThreadDelay(m_RunThreadState, delayTime, dataDelay);
            m_RunThreadState.reset();
            dataState.reset();
            userIgnoreError();
            delay.start();
            // This overload takes the timeout explicitly (2) instead of using Session.Timeout.
            m_Session.updateData(timeout);
            try
            {
                // Both delay threads are joined before the messages are checked, so the count is
                // read only after both have finished.
                delay.join();
                dataDelay.join();
            }
            catch (ThreadInterruptedException)
            {
                Assert.Fail("Catched the internal exception");
            } 
            
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_Communication, m_MockCB.m_Messages[0].Code);

        }

        [Test]
        public void testGetSameData()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetSameData");
            initDomainSets3D();

            string name = "id2d";
            MockBaseData m = getMockData2D(name);
            m_MockSes.addData(m, m_RunThreadState);

            //open the mockdata and look at the values
            IData idata = m_Session.openData(name);  //==> next RAPI-Call
            Assert.AreEqual(idata.Name, name);
            Assert.AreEqual(idata.DataType, DataType.tMultiDimensional);

            // A second open of the same name must return an object equal to the first without
            // another remote call.
            IData idata2 = m_Session.openData(name); //===> no next RAPI-Call
            Assert.AreEqual(idata2.Name, name);
            Assert.AreEqual(idata2.DataType, DataType.tMultiDimensional);

            Assert.AreEqual(idata2, idata);

            // idata2 equals idata, so this single close covers the object both opens returned.
            idata2.close();                 //does a ClosreData
        }

        [Test]
        public void testCaseInsensitiveDataRetrieval()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testCaseInsensitiveDataRetrieval");
            initSparse3D();
            // The registered names use mixed case (MultIdim, ScaLar) while every lookup below
            // spells them differently.
            m_MockSes.addData(getMockData3D("MultIdim", false), m_RunThreadState);
            m_MockSes.addData(new MockScalar("ScaLar", m_MockSes, 8, false), m_RunThreadState);

            // Each pair compares a generic openData with the matching typed open under different
            // casing; equal results show name lookup ignores case for multidimensional data, sets
            // and scalars alike.
            IData mui = m_Session.openData("MultiDim");
            IData mul = m_Session.openMultiDim("multidim");
            Assert.AreEqual(mui, mul);
            IData s0ui = m_Session.openData("s0");
            IData s0s = m_Session.openSet("S0");
            Assert.AreEqual(s0ui, s0s);

            IData sui = m_Session.openData("scalar");
            IData sis = m_Session.openScalar("SCALAR");
            Assert.AreEqual(sui, sis);
        }

        [Test]
        public void testGetSet()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetSet");
            initElementSpace3D();
            string name = "S1";
            // initThreadedRootSet registers S1 as a set after the element space exists; the typed
            // and generic opens must both report tSet and return equal objects.
            initThreadedRootSet(name, false);

            ISetData s = m_Session.openSet(name);
            Assert.AreEqual(DataType.tSet, s.DataType);

            IData d = m_Session.openData(name);
            Assert.AreEqual(DataType.tSet, d.DataType);
            Assert.AreEqual(d, s);

            d.close();
        }

        [Test]
        public void testGetProcedure()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetProcedure");
            MockProcedure proc = getMockProcedure();
            // The session mock hands out this procedure; Name must come back as the name passed to
            // openProcedure.
            m_MockSes.m_Proc = proc;

            string name = "proc";
            IProcedure procred = m_Session.openProcedure(name);
            Assert.NotNull(procred);
            Assert.AreEqual(procred.Name, name);

            procred.close();
        }

        [Test]
        public void testErrorGetData_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorGetData_throw");
            initDomainSets3D();

            string name = "id2d";
            MockBaseData m = getMockData2D(name);
            m_MockSes.addData(m, m_RunThreadState);

            // The error is set on the session mock m_MockSes; testErrorInitData_throw sets it on
            // the data mock instead.
            m_MockSes.m_ErrorSetter.setDefaultError();

            try
            {
                m_Session.openData(name);
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            { }

            // After the error is cleared the same name must open and close normally, so a failed
            // open does not block a retry.
            m_MockSes.m_ErrorSetter.resetErrors();
            m_Session.openData(name).close();
        }

        [Test]
        public void testErrorInitData_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorInitData_throw");
            initDomainSets3D();

            string name = "id2d";
            MockBaseData m = getMockData2D(name);
            m_MockSes.addData(m, m_RunThreadState);

            // Here the error sits on the data mock m itself rather than on the session mock.
            m.m_ErrorSetter.setDefaultError();
            try
            {
                m_Session.openData(name);
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            { }

            m.m_ErrorSetter.resetErrors();
            m_Session.openData(name).close();

        }

        [Test]
        public void testErrorInitScalar_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorInitData_throw");

            string name = "id2d";
            MockBaseData m = new MockScalar(name, m_MockSes, 5.0, false);
            m_MockSes.addData(m, m_RunThreadState);

            // Same pattern as testErrorInitData_throw, but through openScalar on a MockScalar and
            // without any element spaces set up.
            m.m_ErrorSetter.setDefaultError();
            try
            {
                m_Session.openScalar(name);
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            { }

            m.m_ErrorSetter.resetErrors();
            m_Session.openScalar(name).close();

        }

        [Test]
        public void testErrorInitSet_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorInitSet_throw");

            string setname = "S0";
            initSparse1D(false, false);


            // The error is placed on the mock behind S0, which initSparse1D registered.
            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();

            try
            {
                m_Session.openSet(setname);
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            {
            }

            m_MockSes.getMockData("S0").m_ErrorSetter.resetErrors();
            m_Session.openSet(setname).close();
        }

        [Test]
        public void testErrorGetProcedure_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorGetProcedure_throw");
            MockProcedure proc = getMockProcedure();
            m_MockSes.m_Proc = proc;

            string name = "proc";

            // The session mock fails while the procedure mock is healthy;
            // testErrorInitProcedure_throw does the reverse.
            m_MockSes.m_ErrorSetter.setDefaultError();

            try
            {
                m_Session.openProcedure(name);
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            { }

            m_MockSes.m_ErrorSetter.resetErrors();
            // After reset the procedure must open again, which shows the failed attempt left
            // nothing in the way.
            Assert.NotNull(m_Session.openProcedure(name));
        }

        [Test]
        public void testErrorInitProcedure_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorInitProcedure_throw");
            MockProcedure proc = getMockProcedure();
            m_MockSes.m_Proc = proc;

            string name = "proc";

            // The error is armed on the procedure mock, so the session mock still answers
            // normally.
            proc.m_ErrorSetter.setDefaultError();

            try
            {
                m_Session.openProcedure(name);
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            { }

            proc.m_ErrorSetter.resetErrors();
            Assert.NotNull(m_Session.openProcedure(name));

        }

        [Test]
        public void testErrorGetElementSpace_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorGetElementSpace_throw");

            //we wont set the elementspace
            string name = "id2d";
            MockBaseData m = getMockData2D(name);
            m_MockSes.addData(m, m_RunThreadState);

            // initDomainSets3D has not run yet, so opening the data is expected to fail for lack
            // of an element space; after the call below the same open succeeds.
            try
            {
                m_Session.openData(name);
                Assert.Fail("expected a throw because there ain't no elementspace!");
            }
            catch (BravozaException)
            { }

            initDomainSets3D();
            m_Session.openData(name).close();

        }

        [Test]
        public void testErrorClose_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorClose_throw");

            // With the session mock failing, close must throw; the test then marks the session as
            // closed by setting m_sorrykilledSession.
            m_MockSes.m_ErrorSetter.setDefaultError();

            try
            {
                m_Session.close();
                Assert.Fail("expected a throw because there ain't no elementspace!");
            }
            catch (BravozaException)
            { }

            m_MockSes.m_ErrorSetter.resetErrors();

            m_sorrykilledSession = true;
        }

        [Test]
        public void testGetSetNotSet_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetSetNotSet_throw");

            initSparse3D();
            string setname = "d2Data";
            m_MockSes.addData(getMockData2D(setname), m_RunThreadState);
            // d2Data is first opened as generic data and closed; asking for it as a set must then
            // raise BravozaInvalidUseException, and a generic open afterwards must still work.
            m_Session.openData(setname).close();

            try
            {
                m_Session.openSet(setname);
                Assert.Fail("expected a throw because d2Data ain't no set!");
            }
            catch (BravozaInvalidUseException)
            {
            }

            m_Session.openData(setname).close();

        }

        [Test]
        public void testGetScalarNotScalar_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetSetNotSet_throw");

            initSparse3D();
            string setname = "d2Data";
            m_MockSes.addData(getMockData2D(setname), m_RunThreadState);
            // Same sequence as testGetSetNotSet_throw, but the wrong-type request is openScalar.
            m_Session.openData(setname).close();

            try
            {
                m_Session.openScalar(setname);
                Assert.Fail("expected a throw because d2Data ain't no scalar!");
            }
            catch (BravozaInvalidUseException)
            {
            }

            m_Session.openData(setname).close();

        }

        [Test]
        public void testGetMultiDimNotMultiDim_throw()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetMultiDimNotMultiDim_throw");

            initSparse3D();
            try
            {
                // S0 from initSparse3D is a set, so requesting it as multidimensional data must be
                // rejected with BravozaInvalidUseException.
                m_Session.openMultiDim("S0");
                Assert.Fail("expected a throw because d2Data ain't no scalar!");
            }
            catch (BravozaInvalidUseException)
            {
            }

            m_Session.openData("S0").close();
        }

        [Test]
        public void testErrorGetData_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorGetData_close");
            // userCloseSessionOnError is called before the scenario is built; this test only
            // checks that openData with a failing session mock returns without throwing.
            userCloseSessionOnError();
            initElementSpace3D();

            string name = "id2d";
            MockBaseData m = getMockData2D(name);
            m_MockSes.addData(m, m_RunThreadState);

            m_MockSes.m_ErrorSetter.setDefaultError();
            m_Session.openData(name);
        }

        [Test]
        public void testErrorInitData_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorInitData_close");
            userCloseSessionOnError();
            initElementSpace3D();

            string name = "id2d";
            MockBaseData m = getMockData2D(name);
            m_MockSes.addData(m, m_RunThreadState);

            m.m_ErrorSetter.setDefaultError();
            m_Session.openData(name);
            // The failed init is expected to produce exactly one message on the close callback.
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testErrorInitScalar_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorInitData_close");
            userCloseSessionOnError();

            string name = "id2d";
            MockBaseData m = new MockScalar(name, m_MockSes, 5.0, false);
            m_MockSes.addData(m, m_RunThreadState);

            m.m_ErrorSetter.setDefaultError();
            m_Session.openScalar(name);
            // Same as testErrorInitData_close, through openScalar on a MockScalar.
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testErrorInitSet_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorInitData_close");
            userCloseSessionOnError();

            string setname = "S0";
            initSparse1D(false, false);

            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();

            m_Session.openSet(setname);
            // The failing mock behind S0 must produce one close message when the set is opened.
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testErrorGetProcedure_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorGetProcedure_close");
            userCloseSessionOnError();
            MockProcedure proc = getMockProcedure();
            m_MockSes.m_Proc = proc;

            string name = "proc";

            m_MockSes.m_ErrorSetter.setDefaultError();

            m_Session.openProcedure(name);
            // Unlike the other _close tests, a session-level error during openProcedure is
            // expected to produce two messages.
            Assert.AreEqual(2, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testErrorInitProcedure_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorInitProcedure_close");
            userCloseSessionOnError();
            MockProcedure proc = getMockProcedure();
            m_MockSes.m_Proc = proc;

            string name = "proc";

            proc.m_ErrorSetter.setDefaultError();

            m_Session.openProcedure(name);
            // A failing procedure mock gives a single close message.
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testErrorGetElementSpace_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorGetElementSpace_close");
            userCloseSessionOnError();
            //we wont set the elementspace
            string name = "id2d";
            MockBaseData m = getMockData2D(name);
            m_MockSes.addData(m, m_RunThreadState);

            // No element space is set up, so openData fails and one message is expected.
            m_Session.openData(name);
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testErrorClose_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testErrorClose_close");

            // This test does not call userCloseSessionOnError, so close is expected to throw just
            // as in testErrorClose_throw.
            m_MockSes.m_ErrorSetter.setDefaultError();

            try
            {
                m_Session.close();
                Assert.Fail("expected a throw due to the error!");
            }
            catch (BravozaException)
            { }

            m_MockSes.m_ErrorSetter.resetErrors();

            m_sorrykilledSession = true;

        }

        [Test]
        public void testGetSetNotSet_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetSetNotSet_close");
            userCloseSessionOnError();

            initSparse3D();
            string setname = "d2Data";
            m_MockSes.addData(getMockData2D(setname), m_RunThreadState);
            m_Session.openData(setname).close();

            // With close-on-error handling the wrong-type open reports one message instead of
            // throwing BravozaInvalidUseException.
            m_Session.openSet(setname);
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testGetScalarNotScalar_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetScalarNotScalar_close");
            userCloseSessionOnError();

            initSparse3D();
            string setname = "d2Data";
            m_MockSes.addData(getMockData2D(setname), m_RunThreadState);
            m_Session.openData(setname).close();

            // Same as testGetSetNotSet_close, with openScalar as the wrong-type request.
            m_Session.openScalar(setname);
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);

        }

        [Test]
        public void testGetMultiDimNotMultiDim_close()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetMultiDimNotMultiDim_close");
            userCloseSessionOnError();

            initSparse3D();
            // Requesting the set S0 as multidimensional data yields one close message.
            m_Session.openMultiDim("S0");
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testGetChanges()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testGetChanges");
            // userIgnoreError is set first so the write to labels seven, siete and en is dropped
            // without an exception.
            userIgnoreError();
            initDomainSets3D();
            m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
            IMultiDimData p = m_Session.openMultiDim("P");
            ITuple t;

            t = p.createTuple();
            t[0].Label = "seven";
            t[1].Label = "siete";
            t[2].Label = "en";

            p.setValue(t, 3.14);    // will be ignored

            m_MockSes.addData(getMockData3D("Q", false), m_RunThreadState);
            IMultiDimData q = m_Session.openMultiDim("Q");
            m_MockSes.addData(getMockData3D("R", false), m_RunThreadState);
            m_Session.openMultiDim("R");
            m_MockSes.addData(getMockData3D("S", false), m_RunThreadState);
            IData s = m_Session.openData("S");

            // Only Q is marked changed on the mock side; R and S are open but untouched.
            m_MockSes.setChanged("Q");

            IList<IData> changes = new List<IData>();

            // updateData fills the supplied list; the test expects exactly P, from its own write,
            // followed by Q, and neither R nor S.
            m_Session.updateData(changes, -1);

            //check results
            Assert.AreEqual(2, changes.Count);
            IData result0 = changes[0];
            IData result1 = changes[1];
            Assert.AreEqual(p, result0);
            Assert.AreEqual(q, result1);
        }

        [Test]
        public void testSetWrites()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testSetWrites");
            // requestedtemporarynumber stays 0; temporary element numbers are counted downward
            // from it, so the first is -1.
            int requestedtemporarynumber = 0;
            Assert.AreEqual(0, requestedtemporarynumber);

            m_Session.FlushRequest = 8;     //no doFlush when setWrites == calledflush
            // temporaryElementNr hands out -1, then -2; renumbered with the current request number
            // and a count of 2 restarts the sequence, so the next three calls give -1, -2 and -3
            // again.
            int num1 = m_Session.temporaryElementNr();
            int num2 = m_Session.temporaryElementNr();

            Assert.AreEqual(requestedtemporarynumber - 1, num1);   
            Assert.AreEqual(requestedtemporarynumber - 2, num2);
            m_Session.renumbered(m_Session.getCurrentRequestNr(), 2);


            int num3 = m_Session.temporaryElementNr();
            int num4 = m_Session.temporaryElementNr();
            int num5 = m_Session.temporaryElementNr();
            Assert.AreEqual(requestedtemporarynumber - 1, num3);
            Assert.AreEqual(requestedtemporarynumber - 2, num4);
            Assert.AreEqual(requestedtemporarynumber - 3, num5);
            // The three numbers just drawn are released the same way before the element spaces are
            // used.
            m_Session.renumbered(m_Session.getCurrentRequestNr(), 3);

            initDomainSets3D();
            try
            {
                // Element spaces S0, S1 and S2 are created through the session; each obtainElement
                // result is read back with the base class getStoredElement.
                ElementSpace e0 = m_Session.getCreateElementSpace("S0");
                ElementSpace e1 = m_Session.getCreateElementSpace("S1");
                ElementSpace e2 = m_Session.getCreateElementSpace("S2");

                m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
                BaseTuple t1 = (BaseTuple)m_Session.openMultiDim("P").createTuple();

                m_MockSes.addData(getMockElementData2D("EP", false, "T2"), m_RunThreadState);
                Element e1e = (Element)m_Session.openMultiDim("EP").createElementValue();

                e0.obtainElement("aap");
                Assert.AreEqual(getStoredElement(), requestedtemporarynumber - 1);
                // The first element of P's tuple takes aap's temporary number, so the flush below
                // can be checked to have renumbered it in place.
                t1.internalGetElement(0).ElementNr = getStoredElement();

                e1.obtainElement("noot");
                // A label that is new to an element space gets a negative temporary number.
                Assert.Less(getStoredElement(), 0, "noot1 is new element");

                // getStoredElement is called once more and its value discarded before e2 looks up
                // noot.
                getStoredElement();
                e2.obtainElement("noot");
                int inoot = getStoredElement();
                // Setting noot on EP's element value must give the number e2 just issued, while e1
                // then gives noot a different number.
                e1e.nocheck_setLabel("noot");
                Assert.AreEqual(inoot, e1e.ElementNr);
                e1.obtainElement("noot");
                int inoote2 = getStoredElement();
                Assert.Less(inoot, 0, "noot2 is new element");
                Assert.AreNotEqual(inoot, inoote2);


                // noot now also exists in S0; its number must differ from the ones it has in S1
                // and S2.
                e0.obtainElement("noot");
                int noote1 = getStoredElement();
                e1.obtainElement("noot");
                inoote2 = getStoredElement();
                e2.obtainElement("noot");
                inoot = getStoredElement();
                Assert.Less(noote1, 0, "noot is new element");
                Assert.AreNotEqual(noote1, inoote2);
                Assert.AreNotEqual(noote1, inoot);

                try
                {
                    // flushAll(true, -1) sends the buffered labels; any InternalException here
                    // fails the test outright.
                    m_Session.flushAll(true, -1);
                } 
                catch (InternalException)
                {
                    Assert.Fail("This is not what this test is about!");
                }

                e0.obtainElement("aap");
                int a0 = getStoredElement();
                e0.obtainElement("noot");
                int n0 = getStoredElement();
                e1.obtainElement("noot");
                int n1n2 = getStoredElement();
                e2.obtainElement("noot");
                int n2 = getStoredElement();
                int t1noot = t1.internalGetElement(0).ElementNr;
                int eplength = e1e.ElementNr;
                // After the flush the test expects real numbers: aap 21 and noot 22 in S0, noot 21
                // in S1 and S2, and the tuple and EP's element value updated to 21 in place.
                Assert.AreEqual(21, a0);
                Assert.AreEqual(22, n0);
                Assert.AreEqual(21, t1noot);
                Assert.AreEqual(21, n1n2);
                Assert.AreEqual(21, n2);
                Assert.AreEqual(21, eplength);
                e0.obtainElement("mies");
                int mies = getStoredElement();
                // mies is new after the flush and is expected to get -1 again, so the temporary
                // sequence restarts once numbers are assigned.
                Assert.AreEqual(requestedtemporarynumber - 1, mies);

            }
            catch (InternalException)
            {
                Assert.Fail("Catched an InternalException");
            }
        }

        [Test]
        public void testFlushInReserve()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testFlushInReserve");
            m_RunThreadState.reset();
            string name = "S0";
            string[] labels = new string[0];
            // S0 starts with no labels; T0 is built on it, and Par is registered on
            // m_RunThreadState like the sets.
            m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, name, labels, 0, 0));
            initThreadedRootSet(name, false);

            string setname = "T0";
            initThreadedSet(setname, name, false);

            m_Session.openSet(setname);
            m_MockSes.addData(new MockMultiDim(Session.RemoteDataType.rtMDDouble, 0, m_MockSes, "Par", 1, false), m_RunThreadState);
            IMultiDimData p = m_Session.openMultiDim("Par");

            // The state is activated before writing so the mock calls made for these writes do not
            // wait.
            m_RunThreadState.activate();

            ITuple t = p.createTuple();
            string[] em = { "alt", "bee", "cog", "dol", "foo", "gal", "jug", "kid", "lux", "mow", "pax", "tag", "use", "vet", "war", "yet", "zoo" };
            // Each pass adds one of the 17 labels to the tuple's first element and writes x; the
            // test passes if the buffering, and any flush it triggers, raises no exception.
            for (int x = 0; x < 17; x++)
            {
                t[0].add(em[x]);
                p.setValue(t, x);
            }
            // just intantiated it didn't throw
        }

        [Test]
        public void testRefreshDataError_close_1()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testRefreshDataError_close_1");
            userCloseSessionOnError();
            // faec_dirtyScalarErrorSession prepares the failing refresh; updateData is expected to
            // report two close messages.
            faec_dirtyScalarErrorSession();
            m_Session.updateData();
            Assert.AreEqual(2, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testRefreshDataError_close_3()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testRefreshDataError_close_3");
            userCloseSessionOnError();
            // The element space variant also expects two close messages from one updateData.
            faec_newLabelErrorElementSpace();
            m_Session.updateData();
            Assert.AreEqual(2, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testRefreshDataError_close_4()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testRefreshDataError_close_4");
            userCloseSessionOnError();
            // The set insert variant expects a single close message.
            faec_insertSetErrorSet();
            m_Session.updateData();
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testRefreshDataError_close_5()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testRefreshDataError_close_5");
            userCloseSessionOnError();
            // The set delete variant expects a single close message.
            faec_deleteSetErrorSet();
            m_Session.updateData();
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testRefreshDataError_close_6()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testRefreshDataError_close_6");
            userCloseSessionOnError();
            // Same setup and expectation as testRefreshDataError_close_4.
            faec_insertSetErrorSet();
            m_Session.updateData();
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testRefreshData_MultipleError()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testRefreshData_MultipleError");
            userCloseSessionOnError();
            initSparse3D();

            // T0, T1 and T2 each get one buffered add before their mock is set to fail, so
            // updateData meets three failing flushes and must report each one: three messages.
            m_Session.openSet("T0").add("sixteen");
            m_MockSes.getMockData("T0").m_ErrorSetter.setDefaultError();
            m_Session.openSet("T1").add("dieciseis");
            m_MockSes.getMockData("T1").m_ErrorSetter.setDefaultError();
            m_Session.openSet("T2").add("sexton");
            m_MockSes.getMockData("T2").m_ErrorSetter.setDefaultError();

            m_Session.updateData();
            Assert.AreEqual(3, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testClearBuffers()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testClearBuffers");
            //initthe test
            initDomainSets3D();
            // theSize holds the last BufferSize seen; every buffered operation below must leave
            // BufferSize equal to or larger than it.
            int theSize = 0;

            m_Session.m_Config.MaxBufferSize = 8192 ; //enough space to put all entries in
            m_MockSes.addData(getMockElementData2D("elem", false, "T2"), m_RunThreadState);
            IDataView elem = (IDataView)m_Session.openMultiDim("elem");
            ISetData t2 = m_Session.openSet("T2");
            ITuple t = elem.createTuple();
            IElement element = elem.createElementValue();

            t[0].add("twentyone");
            Assert.True(m_Session.BufferSize >= theSize);
            theSize = m_Session.BufferSize;

            t[1].add("veintiuno");
            Assert.True(m_Session.BufferSize >= theSize);
            theSize = m_Session.BufferSize;

            element.add("tjugoett");
            Assert.True(m_Session.BufferSize >= theSize);
            theSize = m_Session.BufferSize;

            elem.setValue(t, element);
            Assert.True(m_Session.BufferSize >= theSize);
            theSize = m_Session.BufferSize;

            t2.remove("tjugoett");      //will not actually remove it.  must do an updateData
            Assert.True(m_Session.BufferSize >= theSize);
            theSize = m_Session.BufferSize;

            // Failing T2 makes the update's flush fail while the writes are still buffered.
            m_MockSes.getMockData("T2").m_ErrorSetter.setDefaultError();
            try
            {
                m_Session.updateData();
                Assert.Fail("expected the flushAll to Fail!");
            }
            catch (BravozaException)
            { }

            // clearBuffers must empty m_BufferStore and set BufferSize back to 0 even after the
            // failed flush.
            m_Session.clearBuffers();
            Assert.AreEqual(0, m_Session.m_BufferStore.Count);
            Assert.AreEqual(0, m_Session.BufferSize);

            // The session is closed here, hence the flag set right after.
            m_Session.close();
            m_sorrykilledSession = true;
        }

        [Test]
        public void testCloseWhileLabelsComeIn()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testCloseWhileLabelsComeIn");

            //tests that this has not been our problem in the past
            //while the labels were requested from the communication layer,
            //but were not done yet, the closing of the session did almost always result
            // in a crash of the dll since the objects were destroyed
            //this worked the in the cloeSession
            string[] labels = { "bas", "ble", "bar", "bak", "brr", "baf", "bok", "boo", "bam", "bit"
                              , "bos", "bin", "", "bus", "bor", "bis", "bro", "bli"};
            // Five rounds, each with its own core, Config and Session on the shared m_MockSes; Bs
            // is added with i as its last argument, and the session is closed right after
            // getCreateElementSpace.
            for (int i = 0; i < 5; i++)
            {
                armi4net.IConfig aconf = armi4net.ARMI.createDefaultConfig();
                armi4net.ICore core = armi4net.ARMI.createInstance(armi4net.ARMI.createDefaultResourceResolver(), aconf);
                Config opt = new Config();  //config not shared over sessions :) be carefull with setting it in the sessions

                // openSession is called on the mock before each new Session is built on it.
                m_MockSes.openSession();
                Session session = new Session(opt, core, m_MockSes);

                m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "Bs", labels, 4, i));

                try
                {
                    session.getCreateElementSpace("Bs");
                }
                catch (InternalException)
                {
                    Assert.Fail("This is not what this test is about!");
                }
                session.close();
            }
        }

        [Test]
        [Ignore("This test is too timing dependent and can fail when the test machine is running too slow")]
        public void testRequestNr_ElementData()
        {
           // Each ignored variant blocks a different data object in testRequestNrData.
           testRequestNrData("elementdata");
        }
        [Test]
        [Ignore("This test is too timing dependent and can fail when the test machine is running too slow")]
        public void testRequestNr_StringData()
        {
            testRequestNrData("stringdata");
        }
        [Test]
        [Ignore("This test is too timing dependent and can fail when the test machine is running too slow")]
        public void testRequestNr_DoubleData()
        {
            testRequestNrData("doubledata");
        }
        [Test]
        [Ignore("This test is too timing dependent and can fail when the test machine is running too slow")]
        public void testRequestNr_IntData()
        {
            testRequestNrData("intdata");
        }
        [Test]
        [Ignore("This test is too timing dependent and can fail when the test machine is running too slow")]
        public void testRequestNr_Set()
        {
            testRequestNrData("T0");
        }
        [Test]
        [Ignore("This test is too timing dependent and can fail when the test machine is running too slow")]
        public void testRequestNr_IntSet()
        {
            testRequestNrData("SubInt");
        }
        [Test]
        public void testRequestNr_renumber()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testRequestNr_renumber");
            setUpForRequestNrTest();

            userIgnoreError();
            fillBuffersForRequestNrTest();
            // Timeout 5 against a delay of 25 on element space S0: requesting element numbers is
            // expected to time out with one message of exactly this text.
            m_Session.Timeout = 5;
            m_MockSes.getMockElementspace("S0").m_delay = 25; //8+timeout's produce two communication calls
            m_Session.updateData();
            
            
            Assert.AreEqual(1, m_MockCB.m_Messages.Count,"this test may Fail when it is running too slow");
            Assert.AreEqual("Session: Timeout while waiting for new elementnumbers.", m_MockCB.m_Messages[0].Message);

            // Second pass with cleared buffers, Timeout 50 and no delay must succeed, so the
            // message count stays at 1.
            m_Session.clearBuffers();
            m_Session.Timeout = 50;
            m_MockSes.getMockElementspace("S0").m_delay = 0;
            fillBuffersForRequestNrTest();
            m_Session.updateData();
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }
        private void testRequestNrData(string data)
        {
            if (logger.IsInfoEnabled)
                logger.InfoFormat("testRequestNrData {0}", data);
            setUpForRequestNrTest ();
            
            // The named data gets its own dataState, reset before updateData, with a ThreadDelay
            // of 100 against Session.Timeout 10, so waiting for its flush times out with one
            // message.
            RunThreadState dataState = new RunThreadState("testRequestNrData");
            ThreadDelay dataDelay = new ThreadDelay(dataState, 100);
            
            dataState.reset();
            fillBuffersForRequestNrTest();
            m_Session.Timeout = 10;
            // Swapping m_State on the mock moves only this data onto dataState; every other object
            // stays on m_RunThreadState.
            m_MockSes.getMockData (data).m_State = dataState;
            userIgnoreError();
            dataDelay.start();
            m_Session.updateData();
            Assert.AreEqual(1, m_MockCB.m_Messages.Count, "this test may fail when it is running too slow");
            Assert.AreEqual("Session: Timeout while waiting for flushes to return.", m_MockCB.m_Messages[0].Message);
            
            // Retry with Timeout 1000 after clearBuffers; no further message is expected, so the
            // count stays 1.
            m_Session.clearBuffers();
            m_Session.Timeout = 1000;
            fillBuffersForRequestNrTest();
            m_Session.updateData();
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            try
            {
                // The delay thread is joined so it finishes before the test ends.
                dataDelay.join();
            }
            catch (ThreadInterruptedException)
            {
                Assert.Fail("Catched the internal exception");
            }
        }

        /// <summary>
        /// Puts one pending write into each data object that setUpForRequestNrTest registers;
        /// eleven is not among S0's labels, so it also needs a new element number.
        /// </summary>
        private void fillBuffersForRequestNrTest()
        {
            if (logger.IsInfoEnabled)
                logger.Info("fillBuffersForRequestNrTest");
            m_Session.openSet("SubInt").add(10);    //tests that the setWrites were done
            m_Session.openSet("T0").add("eleven");
            IMultiDimData doubledata = m_Session.openMultiDim ("doubledata");
            IMultiDimData intdata = m_Session.openMultiDim ("intdata");
            IMultiDimData stringdata = m_Session.openMultiDim ("stringdata");
            IDataView elementdata = (IDataView) m_Session.openMultiDim ("elementdata");
            ITuple tuple = doubledata.createTuple();
            IElement element = elementdata.createElementValue();
            element.IntLabel = 10;
            tuple[0].Label = "eleven";
            // All four multidimensional writes share one tuple, so they all refer to the same
            // label eleven.
            doubledata.setValue (tuple, 1.8);   //fill op the buffers!!! Put the nrs in some buffers)
            intdata.setValue (tuple, 6);
            stringdata.setValue (tuple, "stringsix");
            elementdata.setValue (tuple, element);
            
        }

        /// <summary>
        /// Registers S0 with labels zero to ten, the subsets T0 and SubInt, and four
        /// multidimensional data over elements 3, 4 and 7 whose value arrays line up one-to-one
        /// with elem.
        /// </summary>
        private void setUpForRequestNrTest()
        {
            if (logger.IsInfoEnabled)
                logger.Info("setUpForRequestNrTest");
            //the see: 
            //step 1-3 will be done at once and are numbers 0-15
            //step 4 is done in the producer and returns the elementspaces with 
            
            string[] labels = { "zero", "one"
                              , "two",  "three"
                              , "four", "five"
                              , "six",  "seven"
                              , "eight", "nine"
                              , "ten"};
            m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels, 4, 0)); //0..10
            m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState); // 0..10
            //DO NOT add this element data because there are two datasets (T0) and (subint) that return this initdata

            int[] indices = { 2, 3, 4, 7, 10};
            m_MockSes.addData(new MockSet(m_MockSes, "T0", "S0", indices, false), m_RunThreadState); //0..10
            //DO NOT add this element data because there are two datasets (T0) and (subint) that return this initdata
            int[] indices2 = { 2, 4, 6, 8, 10, 12};
            // SubInt is built over Integers with rtIntSet rather than over S0.
            m_MockSes.addData(new MockSet(m_MockSes, "SubInt", "Integers", indices2, false, Session.RemoteDataType.rtIntSet), m_RunThreadState); //0..10
            //DO NOT add this element data because there are two datasets (T0) and (subint) that return this initdata
            int[] elem = { 3, 4, 7};
            double[] data = { 2, 3.7, 5.8 };
            m_MockSes.addData(new MockMultiDim(m_MockSes, "doubledata", elem, data, false), m_RunThreadState);
            int[] data2 = { 2, 3, 5 };
            m_MockSes.addData(new MockMultiDim(m_MockSes, "intdata", elem, data2, false), m_RunThreadState);
            string[] data3 = { "stringtwo", "stringthree", "stringfive" };
            m_MockSes.addData(new MockMultiDim(m_MockSes, "stringdata", elem, data3, false), m_RunThreadState);

            int[] data4 = { 4, 8, 6 };
            // elementdata takes its element values from SubInt; MaxBufferSize is set to 1048576
            // after all data is registered.
            m_MockSes.addData(new MockMultiDim(m_MockSes, "elementdata", "SubInt", elem, data4, false), m_RunThreadState);
            m_Session.m_Config.MaxBufferSize = 1048576;
        }

        [Test]
        [Ignore("This test is too timing dependent and can fail when the test machine is running too slow")]
        public void testFlibAll()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testFlibAll");
            RunThreadState dataState = new RunThreadState("testFlibAll");
            dataState.reset();

            initSparse3D();
            m_MockSes.addData(getMockData2D("P"), dataState);
            IMultiDimData p = m_Session.openMultiDim("P");
            ISetData s = m_Session.openSet("T0");
            m_Session.m_Config.MaxTransmitSize = 6000;
            m_Session.m_Config.MaxBufferSize = 6000;

            // 5250 of the 6000 buffer is reserved before the writes, with the data state reset so
            // P's flush is held.
            m_Session.reserveBuffer(5250);     
            m_Session.Timeout = 20;
            p.insert(new Bravoza.Tuple("four", "tres"), 3.14);

            string snew = "new";
            try
            {
                for (int i = 0; i < 20; i++)
                    s.add(snew + i.ToString());
            }
            catch (BravozaException e)
            {
                // dataState is activated before Assert.Fail so held mock calls are released even
                // when the test fails.
                dataState.activate();
                Assert.Fail(e.Message);
            }

            // The assertion expects all writes to have gone out in a single flush of P.
            Assert.AreEqual(1, ((MultiDimAdmin)p).m_Shared.m_FlushCount); //all flibs fit in the first flush

            dataState.activate(); // allow the flush to return
            m_Session.updateData(); //to submit all the new elements
            p.insert(new Bravoza.Tuple("new2", "tres"), 3.14);
            try
            {
                // Reserving 5700 leaves less room, and dataState is reset below, so the 20 removes
                // are expected to force a flush that times out at Timeout 20.
                m_Session.reserveBuffer(5700);
            }
            catch (InternalException)
            {
                Assert.Fail("this is not what this test is about!");
            }
            dataState.reset();

            try
            {
                for (int i = 0; i < 20; i++)
                    s.remove(snew + i.ToString());

                dataState.activate();
                Assert.Fail("expected a time out");
            }
            catch (BravozaCommunicationException)
            {
                dataState.activate(); // to enable the CloseSession
            }
        }

        [Test]
        public void testCloseAllData()
        {
            if (logger.IsInfoEnabled)
                logger.Info("testCloseAllData");

            initSparse3D();
            m_MockSes.addData(getMockData2D("P2"), m_RunThreadState);   //0 0 2 0  ==> [cat0, cat2]
            getMockProcedure();
            m_Session.openSet("T0");        // { "seven", "eight" }
            m_Session.openData("P2");
            IDataView p = (IDataView)m_Session.openMultiDim("P2");
            IIterator iter = p.createIterator();
            ITuple tuple = p.createTuple();
            iter.next();
            iter.getTuple(tuple);
            m_Session.openSet("T0");
            IProcedure procedure = m_Session.openProcedure("proc");

            // Before closing, six retrieved data and three element spaces are expected;
            // closeAllData must leave one of each, and the procedure opened earlier must still
            // run.
            Assert.AreEqual(6, m_Session.m_RetrievedData.Count);
            Assert.AreEqual(3, m_Session.m_ElementSpaces.Count);

            m_Session.closeAllData();
            
            Assert.AreEqual(1, m_Session.m_RetrievedData.Count);
            Assert.AreEqual(1, m_Session.m_ElementSpaces.Count);
            procedure.run(new IData[0]);
        }

        [Test]
        public void testFlushAndOtherErrorCombi()
        {
            logger.Info("testMultipleStoredErrors");
            initDomainSets3D();
            m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
            m_MockSes.addData(getMockData3D("Q", false), m_RunThreadState);

            IMultiDimData p = m_Session.openMultiDim("P");
            p.setValue(new Bravoza.Tuple("two", "dos", "tvao"), 2.0); //to be flushed
            // P's error is armed after its write is buffered, so it can only show up when P is
            // flushed.
            m_MockSes.getMockData("P").m_ErrorSetter.setCustomError(BravozaMessageCode.AM_Runtime, "Error in flushing P");
            userIgnoreError();
            p.flush();  // will set 1 error, and create 1 callback
            
            m_MockSes.getMockData("Q").m_ErrorSetter.setCustomError(BravozaMessageCode.AM_Runtime, "Error in Q");

            // Q's failing open returns null and reports its error at once with the Session prefix;
            // P's flush error is held back, since only one message exists so far.
            Assert.IsNull(m_Session.openMultiDim("Q")); // will set 1 new error
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual( "Session: Error in Q",m_MockCB.m_Messages[0].Message);

            // P's error is cleared so the next call on P does not add a fresh error.
            m_MockSes.getMockData("P").m_ErrorSetter.resetErrors();      //so we are protected against giving ought next error

            // Reading Cardinality on P delivers the stored flush error as the second message,
            // prefixed with P's name.
            int a = (int)p.Cardinality; //will retrieve 2 errors
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);
            Assert.AreEqual("P: Error in flushing P", m_MockCB.m_Messages[1].Message);
        }

        [Test]
        public void testMutipleFlushError()
        {
            logger.Info("testMultipleStoredErrors");
            initDomainSets3D();
            m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
            m_MockSes.addData(getMockData3D("Q", false), m_RunThreadState);

            userIgnoreError();
            IMultiDimData p = m_Session.openMultiDim("P");
            p.setValue(new Bravoza.Tuple("two", "dos", "tvao"), 2.0); //to be flushed
            m_MockSes.getMockData("P").m_ErrorSetter.setCustomError(BravozaMessageCode.AM_Runtime, "Error in flushing P");

            IMultiDimData q = m_Session.openMultiDim("Q");
            q.setValue(new Bravoza.Tuple("two", "dos", "tvao"), 2.0); //to be flushed
            m_MockSes.getMockData("Q").m_ErrorSetter.setCustomError(BravozaMessageCode.AM_Runtime, "Error in flusing Q");

            // P and Q each hold a buffered write with a failing mock; a single updateData must
            // report both flush errors.
            m_Session.updateData();
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);
        }
    }
}
