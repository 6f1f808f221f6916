/*
 * Exercises label sets opened through a session, both the root set (S0) and its subsets (T0, U0,
 * SubT), against a mock session whose data and element spaces can be made to fail on demand. Each
 * test builds its fixture through helpers inherited from UnitBaseTest, opens sets by name with
 * m_Session.openSet, then checks lookups, cardinalities, writability and error reporting. Errors
 * are routed by the policy chosen beforehand. With userCloseSessionOnError a failure fires the
 * session-close callback, with userIgnoreError it adds an entry to m_MockCB.m_Messages, and with
 * neither it throws a BravozaException. Mock faults are armed with m_ErrorSetter.setDefaultError
 * and cleared with resetErrors, so the order of arming, policy choice and the triggering call
 * decides which path a test exercises.
 */
using System;
using System.Threading;

using NUnit.Framework;
using log4net;

namespace Bravoza.core.tests
{
    [TestFixture]
    internal class LabelRootSetTest : UnitBaseTest
    {
        /// <summary>
        /// Class-wide logger; every test guards its entry log with IsInfoEnabled so the string is
        /// only built when info logging is on.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs before every test so each one starts from the shared base fixture rather than from
        /// state left by an earlier test.
        /// </summary>
        [SetUp]
        public void setUp()
        {
            setUpTest();
        }

        /// <summary>
        /// Paired with setUp; releases whatever setUpTest and the test itself created on the base
        /// fixture.
        /// </summary>
        [TearDown]
        public void tearDown()
        {
            tearDownTest();
        }

        /// <summary>
        /// Opens the root set and checks that it comes back as a LabelRootSet whose DataType is
        /// tSet; the Timeout attribute lets NUnit abort it if opening hangs.
        /// </summary>
        [Test]
        [Timeout(100000)]
        public void testruction()
        {
            if (logger.IsInfoEnabled) logger.Info("testruction");
            // The opened set is cast straight to LabelRootSet, so an open that yielded any other
            // set class would fail with an InvalidCastException before the asserts run.
            initSparse1D(false, false);
            LabelRootSet set = (LabelRootSet)m_Session.openSet("S0");
            Assert.IsNotNull(set);
            Assert.AreEqual(DataType.tSet, set.DataType);
            set.close();
        }

        [Test]
        public void testGetIterator()
        {
            if (logger.IsInfoEnabled) logger.Info("testGetIterator");
            initElementSpace1D();
            initThreadedRootSet("S0", false);
            ISetData set = m_Session.openSet("S0");
            Assert.IsNotNull(set.createIterator());
            set.close();
        }

        [Test]
        public void testCreateElement()
        {
            if (logger.IsInfoEnabled) logger.Info("testCreateElement");
            //read the set
            initSparse1D(false, false);
            ISetData set = m_Session.openSet("S0");
            IElement el = set.createElement();
            Assert.IsTrue(el is Element);
            Element thisone = (Element)el;
            // AreEqual on the set and the element's getSet() ties the element to its owning set;
            // later tests rely on elements resolving labels through that set.
            Assert.AreEqual(set, thisone.getSet());
        }

        [Test]
        public void testFind()
        {
            if (logger.IsInfoEnabled) logger.Info("testFind");
            //read the set
            initSparse1D(false, false);
            ISetData set = m_Session.openSet("S0");

            //test the find(IElement)
            IElement el = set.createElement();
            //with right el and right set
            el.nocheck_setLabel("three");
            Assert.IsTrue(set.contains(el));

            //with unknown el and right set
            el.nocheck_setLabel("six");
            // The assertion expects true for "six" as well as "three", so both labels resolve in
            // T0 as loaded by initSparse1D.
            Assert.IsTrue(set.contains(el));
            el.close();

            //test the find(string)
            Assert.IsTrue(set.contains("one"));
            // A label absent from the set gives false rather than an exception; only the integer
            // overload below is treated as invalid use.
            Assert.IsFalse(set.contains("xyz"));

            // contains(3) on a label set must raise BravozaInvalidUseException; Assert.Fail only
            // runs if no throw happened, and the empty catch is the passing path.
            try
            {
                set.contains(3);
                Assert.Fail("expected a throw...");
            }
            catch (BravozaInvalidUseException)
            {
            }
        }

        [Test]
        public void testEmpty()
        {
            if (logger.IsInfoEnabled) logger.Info("testEmpty");
            initSparse1D(false, false);
            // Adds subset U0 under T0 on top of the sparse fixture; the last argument is false
            // here, as in the other writable-subset tests.
            initThreadedSet("U0", "T0", false);
            LabelSubSet set = (LabelSubSet)m_Session.openSet("T0");
            LabelSubSet setU = null;
            //test this is a virtual not...
            try
            {
                // ordToElNr is called inside a try that fails the test on InternalException, so
                // the test first proves both subsets can map ordinals before it changes them.
                set.ordToElNr(2);
                setU = (LabelSubSet)m_Session.openSet("U0");
                setU.ordToElNr(1);
            }
            catch (InternalException)
            {
                Assert.Fail("Did not expect an internal exception now...");
            }
            // "nine" is added to U0 so that the membership check below starts out true and the
            // effect of empty() can be seen.
            setU.add("nine");

            IElement ele = set.createElement();
            // check_setLabel validates the label, so this returning true both before and after
            // empty() shows that emptying U0 leaves "nine" a valid label for the element.
            Assert.IsTrue(ele.check_setLabel("nine"));
            Assert.IsTrue(setU.contains(ele));

            setU.empty();

            Assert.IsTrue(ele.check_setLabel("nine"));
            // After empty(), the same element with the same label is no longer a member of U0.
            Assert.IsFalse(setU.contains(ele));
            setU.close();
            set.close();
        }

        [Test]
        public void testWriteRead()
        {
            if (logger.IsInfoEnabled) logger.Info("testWriteRead");
            initSparse1D(false, false);
            LabelSubSet set = (LabelSubSet)m_Session.openSet("T0");
            int oldCardinality = set.Cardinality;
            set.add("new");

            // The shared run state is reset before a new ThreadDelay is started; ThreadDelay gets
            // the same m_RunThreadState object the mock data was registered with, plus a delay of
            // 100.
            m_RunThreadState.reset();
            Thread runThread = new Thread(new ThreadDelay(m_RunThreadState, 100).run);
            runThread.Start();
            //test this is a virtual not...
            try
            {
                set.ordToElNr(1);
            }
            catch (InternalException)
            {
                Assert.Fail("Did not expect an internal exception now...");
            }
            //testWriteRead
            try
            {
                // Join makes the test wait for the helper thread before Cardinality is read; a
                // ThreadInterruptedException during the wait is absorbed.
                runThread.Join();
            }
            catch (ThreadInterruptedException)
            {
            }
            int newCard = set.Cardinality;
            // Example: if T0 held 10 elements before add("new"), Cardinality must now read 11, so
            // the difference is 1.
            Assert.AreEqual(1, newCard - oldCardinality);
            set.close();
        }

        [Test]
        public void testThrowEmpty()
        {
            if (logger.IsInfoEnabled) logger.Info("testThrowEmpty");
            initSparse1D(false, false);
            //read and write
            int[] ordMap = new int[] { 12, 18 };
            // The last MockSet argument is true here, where the writable subsets in other tests
            // pass false; the asserts below expect empty() on U0 to be rejected.
            MockSet mockSetU0 = new MockSet(m_MockSes, "U0", "T0", ordMap, true);
            m_MockSes.addData(mockSetU0, m_RunThreadState);

            //access not-writable set
            LabelSubSet setU = (LabelSubSet)m_Session.openSet("T0");
            LabelSubSet set = (LabelSubSet)m_Session.openSet("U0");

            try
            {
                // Each empty() must raise BravozaInvalidUseException; reaching Assert.Fail means
                // the call was accepted.
                set.empty();
                Assert.Fail("expected a throw because set is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }

            try
            {
                setU.empty();
                Assert.Fail("expected a throw because childset is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }
            set.close();
            setU.close();
        }

        [Test]
        public void testThrowEmpty2()
        {
            if (logger.IsInfoEnabled) logger.Info("testThrowEmpty2");
            initSparse1D(false, true);     //read only
            initThreadedSet("U0", "T0", false);
            ISetData set0 = m_Session.openSet("S0");
            ISetData set = m_Session.openSet("T0");
            ISetData setU = m_Session.openSet("U0");

            try
            {
                // Only the root is expected to reject empty(); the two subset calls below run
                // outside any try, so any exception from them fails the test.
                set0.empty();
                Assert.Fail("expected a throw because set is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }
            set.empty();
            setU.empty();
        }

        [Test]
        [Ignore("enable when readonly domains are enabled again")]
        public void testThrowAdd()
        {
            if (logger.IsInfoEnabled) logger.Info("testThrowAdd");
            initSparse1D(true, false);     //read only
            initThreadedSet("U0", "T0", false);
            LabelSubSet setU = (LabelSubSet)m_Session.openSet("T0");
            LabelSubSet set = (LabelSubSet)m_Session.openSet("U0");
            try
            {
                setU.ordToElNr(2);
                set.ordToElNr(2);
            }
            catch (InternalException)
            {
                Assert.Fail("did not expect an internalException now");
            }
            // Both fields are pointed at the T0 subset, so T0 is the domain the two add calls
            // below are checked against.
            setU.m_ReadOnlyDomain = setU;
            set.m_ReadOnlyDomain = setU;
            //test to write to not-writable root's subset
            try
            {
                set.add("xxx");
                Assert.Fail("expected a throw because parentset is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }
            try
            {
                set.add("two");
                Assert.Fail("expected a throw because parentset is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }
            set.add("three");
        }

        [Test]
        public void testThrowDelete()
        {
            if (logger.IsInfoEnabled) logger.Info("testThrowDelete");
            initSparse1D(false, true);     //read only
            initThreadedSet("U0", "T0", true);
            LabelRootSet setS = (LabelRootSet)m_Session.openSet("S0");
            LabelSubSet setU = (LabelSubSet)m_Session.openSet("T0");
            LabelSubSet set = (LabelSubSet)m_Session.openSet("U0");
            //test to write to not-writable root's subset
            try
            {
                // The ordinal lookups run first so that an InternalException while loading is
                // reported as a test failure instead of being mistaken for the expected throw.
                setU.ordToElNr(2);
                set.ordToElNr(2);
            }
            catch (InternalException)
            {
                Assert.Fail("did not expect an internalException now");
            }

            //test to write to not-writable root's subset
            setU.remove("three");
            setU.remove("twelve");
            try
            {
                set.remove("three");
                Assert.Fail("expected a throw because set is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }

            //test to write to not-writable root's
            try
            {
                // Removing from the root S0 in this fixture must also raise
                // BravozaInvalidUseException.
                setS.remove("three");
                Assert.Fail("expected a throw because set is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }
        }

        /**
         * test with close all flush error on set CloseSessionFlushAll.
         * the handling of the error is already taken from the other tests_
         */
        public void setUpFlushAllErrorLabelforClose()
        {
            // Helper without a Test attribute, called by the two add-label flush tests. It sets
            // the close-on-error policy, leaves a pending removal of "two" on S0 and then installs
            // the error set, so that the next write commit fails.
            if (logger.IsInfoEnabled) logger.Info("setUpFlushAllErrorLabelforClose");
            // The policy is set before the fixture is built, so the later failing commit is routed
            // to the session-close callback instead of throwing.
            userCloseSessionOnError();
            //read the set with missing index 3
            initSparse1D(false, false);
            //block as readonly set, because readonlydomain causes throw
            //remove an element labelwise from tree set
            m_Session.openSet("S0").remove("two");
            //insert the error set so it will fail on the first change commit
            faec_insertSetErrorSet();
        }

        [Test]
        public void testCloseFlushAllError_checkInSetForWrite()
        {
            if (logger.IsInfoEnabled) logger.Info("testCloseFlushAllError_checkInSetForWrite");
            userCloseSessionOnError();
            //read the set with missing index 3
            initSparse1D(false, false);
            // T0 is opened before the removal and before the error set is installed, so the
            // failure only shows up on the add("nine") below.
            ISetData set = m_Session.openSet("T0");
            m_Session.openSet("S0").remove("three");
            //insert the error set so it will fail on the first change commit
            faec_insertSetErrorSet();
            //Access to a writeable node is used to trigger the flush all error.
            set.add("nine");
            //has closed the session?
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testCloseFlushAllError_getIterator()
        {
            if (logger.IsInfoEnabled) logger.Info("testCloseFlushAllError_getIterator");
            userCloseSessionOnError();
            //read the set with missing index 3
            initSparse1D(false, false);
            ISetData set = m_Session.openSet("T0");
            m_Session.openSet("S0").remove("three");
            //insert the error set so it will fail on the first change commit
            faec_insertSetErrorSet();
            //Access to a writeable node is used to trigger the flush all error.
            Assert.IsNull(set.createIterator());
            //has closed the session?
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testCloseFlushAllError_getRootIterator()
        {
            if (logger.IsInfoEnabled) logger.Info("testCloseFlushAllError_getRootIterator");
            userCloseSessionOnError();
            //read the set with missing index 3
            initSparse1D(false, false);
            ISetData set = m_Session.openSet("S0");
            set.remove("three");
            //insert the error set so it will fail on the first change commit
            faec_insertSetErrorSet();
            //Access to a writeable node is used to trigger the flush all error.
            set.createIterator();
            //has closed the session?
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testCloseFlushAllError_findLabel()
        {
            if (logger.IsInfoEnabled) logger.Info("testCloseFlushAllError_findLabel");
            initSparse1D(false, false);
            ISetData set = m_Session.openSet("T0");
            userCloseSessionOnError();
            m_Session.openSet("S0").remove("two");
            //insert the error set so it will fail on the first change commit
            faec_insertSetErrorSet();
            //Access to a writeable node is used to trigger the flush all error.
            IElement ele = set.createElement();
            // nocheck_setLabel avoids a lookup, so the first session access after the error set is
            // installed is the contains call below.
            ele.nocheck_setLabel("one");
            Assert.IsFalse(set.contains(ele));
            //has closed the session?
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testCloseFlushAllError_addLabel()
        {
            if (logger.IsInfoEnabled) logger.Info("testCloseFlushAllError_addLabel");
            setUpFlushAllErrorLabelforClose();
            //Access to a writeable node is used to trigger the flush all error.
            m_Session.openSet("T0").add("nine");
            //has closed the session?
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testCloseFlushAllError_addRootLabel()
        {
            if (logger.IsInfoEnabled) logger.Info("testCloseFlushAllError_addRootLabel");
            setUpFlushAllErrorLabelforClose();
            //Access to a writeable node is used to trigger the flush all error.
            m_Session.openSet("S0").add("two");
            //has closed the session?
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testInternalException_addRootLabel()
        {
            if (logger.IsInfoEnabled) logger.Info("testInternalException_addRootLabel");
            userIgnoreError();
            //read the set with missing index 3
            initSparse1D(false, false);
            //insert the error set so it will fail on the first change commit
            faec_insertSetErrorSet();

            ISetData set = m_Session.openSet("S0");
            string labelnbr = "lab";
            // The label grows by "_a" on each pass ("lab_a", then "lab_a_a", and so on), so every
            // add is a new label. The loop ends only when m_MockCB receives its first message.
            while (m_MockCB.m_Messages.Count == 0)
            {
                labelnbr += "_a";
                set.add(labelnbr);
            }

            // clearBuffers is called after the failure has been reported, so the test ends with
            // the session's buffers cleared.
            m_Session.clearBuffers();
        }

        [Test]
        public void testInternalException_deleteRootLabel()
        {
            if (logger.IsInfoEnabled) logger.Info("testInternalException_deleteRootLabel");
            userIgnoreError();
            //read the set with missing index 3
            initSparse1D(false, false);
            //insert the error set so it will fail on the first change commit
            faec_insertSetErrorSet();

            ISetData set = m_Session.openSet("S0");
            ISetIterator iter = set.createIterator();
            IElement ele = iter.createElement();
            try
            {
                // reserveBuffer(8100) is wrapped so that an InternalException fails the test
                // outright instead of being counted as the awaited error.
                m_Session.reserveBuffer(8100);
            }
            catch (InternalException)
            {
                Assert.Fail("did not expect an internalException now");
            }
            // Each pass moves the iterator on, reads the current element's label and removes it
            // from S0. The assert message notes that if the iterator runs out before a message
            // arrives, the buffer did not fill as this test needs.
            while (m_MockCB.m_Messages.Count == 0)
            {
                Assert.True(iter.next(), "this test fails for the wrong reasons, make sure we run out of buffer mem");
                iter.getElement(ele);
                string labelnbr = ele.Label;
                set.remove(labelnbr);
            }
        }

        [Test]
        public void testInternalSetNotCommunicated()
        {
            if (logger.IsInfoEnabled) logger.Info("testInternalSetNotCommunicated");
            initSparse1D(false, false);
            userIgnoreError();
            ISetData set = m_Session.openSet("T0");
            set.add("twentyone");
            m_MockSes.setChanged("S0");

            System.Collections.Generic.List<IData> list = new System.Collections.Generic.List<IData>();
            // updateData fills the passed list; the second argument is -1 here, and the asserts
            // below expect exactly one entry.
            m_Session.updateData(list, -1);
            Assert.AreEqual(1, list.Count);
            // AreSame demands the very instance openSet returned, not just an equal set.
            Assert.AreSame(set, list[0]);
        }

        /**
         * test with parametersetting in callback sessionException
         */
        [Test]
        public void testInitError_Close()
        {
            // The close policy is set before the fixture is built; the mock fault is then armed on
            // T0 so that opening it fails during initialisation.
            userCloseSessionOnError();
            if (logger.IsInfoEnabled) logger.Info("testInitError_Close");
            initSparse1D(false, false);
            m_MockSes.getMockData("T0").m_ErrorSetter.setDefaultError();
            // The return value of openSet is not used; the test only checks that the close
            // callback fired once.
            m_Session.openSet("T0");
            //test if close has been called properly         
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testInitRootError_Close()
        {
            if (logger.IsInfoEnabled) logger.Info("testInitRootError_Close");
            userCloseSessionOnError();
            initSparse1D(false, false);
            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            m_Session.openSet("T0");
            //test if close has been called properly         
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testInitRoot_noElspace_Close()
        {
            if (logger.IsInfoEnabled) logger.Info("testInitRoot_noElspace_Close");
            userCloseSessionOnError();
            // No addElementSpace call comes before this, unlike the tests that build S0 from a
            // label list.
            m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
            //let thread on error state
            m_Session.openSet("S0");
            //test if close has been called properly         
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /**
         * test with parametersetting in callback sessionException = false
         * initrootset cannot thow an bravoza exception (which is expected)
         */
        [Test]
        public void testInitError_Ignore()
        {
            // Under the ignore policy, an init failure on T0 yields exactly one callback message
            // whose text begins with the session prefix.
            if (logger.IsInfoEnabled) logger.Info("testInitError_Ignore");
            userIgnoreError();
            initSparse1D(false, false);
            m_MockSes.getMockData("T0").m_ErrorSetter.setDefaultError();
            m_Session.openSet("T0");
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            // The expected text begins with "Session: " rather than a set name, unlike the
            // set-level messages checked elsewhere in this class.
            Assert.AreEqual("Session: muhahahahahaha", m_MockCB.m_Messages[0].Message);
        }

        [Test]
        public void testInitRootError_Ignore()
        {
            // Root-side counterpart: the fault is armed on S0 and T0 is opened, and the single
            // message still carries the "Session: " prefix.
            if (logger.IsInfoEnabled) logger.Info("testInitRootError_Ignore");
            userIgnoreError();
            initSparse1D(false, false);
            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            m_Session.openSet("T0");
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual("Session: muhahahahahaha", m_MockCB.m_Messages[0].Message);
        }

        [Test]
        public void testInitRoot_noElspace_Ignore()
        {
            // Ignore-policy counterpart of the missing-element-space case; exactly one callback
            // message is expected.
            if (logger.IsInfoEnabled) logger.Info("testInitRoot_noElspace_Ignore");
            userIgnoreError();
            m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
            //let thread on error state
            m_Session.openSet("S0");
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }

        /**
         * test with parametersetting in callback sessionException = true
         */
        [Test]
        public void testInitError_Throw()
        {
            // When no error policy is set, an init error on the root surfaces as an
            // BravozaException from openSet.
            if (logger.IsInfoEnabled) logger.Info("testInitError_Throw");
            // The fault is armed on S0 although T0 is opened, so the expected throw comes from
            // loading the root behind the subset.
            initSparse1D(false, false);
            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            // With no policy call, openSet must throw BravozaException; the empty catch is the
            // passing path.
            try
            {
                m_Session.openSet("T0");
                Assert.Fail("expected a throw...");
            }
            catch (BravozaException)
            {
            }
        }

        [Test]
        public void testInitRootError_Throw()
        {
            if (logger.IsInfoEnabled) logger.Info("testInitRootError_Throw");
            initSparse1D(false, false);
            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            try
            {
                m_Session.openSet("T0");
                Assert.Fail("expected a throw...");
            }
            catch (BravozaException)
            {
            }
        }

        [Test]
        public void testInitRoot_noElspace_Throw()
        {
            // Opens S0 without an element space and no error policy; any BravozaException is
            // absorbed, and no assertion follows.
            if (logger.IsInfoEnabled) logger.Info("testInitRoot_noElspace_Throw");
            m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
            //let thread on error state
            try
            {
                m_Session.openSet("S0");
            }
            catch (BravozaException)
            {
            }
        }

        [Test]
        public void testAddDeleteInt()
        {
            if (logger.IsInfoEnabled) logger.Info("testAddDeleteInt");
            userIgnoreError();
            initSparse1D(false, false);
            ISetData set = m_Session.openSet("T0");
            set.add(5);

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_InvalidUse, m_MockCB.m_Messages[0].Code);
            // The message is prefixed with the set name "T0: ", unlike the init-time messages,
            // which use the "Session: " prefix.
            Assert.AreEqual("T0: Set is not a subset of Integers.", m_MockCB.m_Messages[0].Message);

            set.remove(5);

            // remove(5) adds the second message, so the count goes from 1 to 2.
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);
        }

        [Test]
        public void testIgnore_Readonly()
        {
            if (logger.IsInfoEnabled) logger.Info("testIgnore_Readonly");
            userIgnoreError();
            initSparse1D(true, true);// => read only subsets
            ISetData set = m_Session.openSet("S0");
            Assert.IsTrue(set is LabelRootSet);
            IElement el = set.createElement();
            // Assigning through the Label property, rather than nocheck_setLabel, gives the
            // element a label that has been looked up.
            el.Label = "two";
            set.contains(el);
            // These reads discard their results; they only exist to show that none of them reports
            // an error, which the zero count below checks.
            set.Cardinality.ToString();
            set.Dimension.ToString();
            set.createIterator();
            set.Name.ToString();
            set.DataType.ToString();
            set.ValueType.ToString();
            set.elementCompatible(el);
            set.close();

            Assert.AreEqual(0, m_MockCB.m_Messages.Count);

            // S0 is opened again after close() on the first handle, and the write attempts below
            // go through this new handle.
            ISetData subSet = m_Session.openSet("S0");
            subSet.remove("ten");

            // Each write raises the count by one: remove gives 1, add of a label 2, add of an
            // element 3 and empty 4, all with the read-only message on the first.
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_InvalidUse, m_MockCB.m_Messages[0].Code);
            Assert.AreEqual("S0: Write attempt on read only data.", m_MockCB.m_Messages[0].Message);

            subSet.add("eleven");
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);
            subSet.add(el);
            Assert.AreEqual(3, m_MockCB.m_Messages.Count);
            subSet.empty();
            Assert.AreEqual(4, m_MockCB.m_Messages.Count);
        }

        [Test]
        public void testIgnore_NotExisting()
        {
            if (logger.IsInfoEnabled) logger.Info("testIgnore_NotExisting");
            userIgnoreError();
            initSparse1D(false, false);
            ISetData set = m_Session.openSet("T0");
            set.remove("hundred");

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_Runtime, m_MockCB.m_Messages[0].Code);
            Assert.AreEqual("T0: The label 'hundred' does not exist in the root set.", m_MockCB.m_Messages[0].Message);
        }

        [Test]
        public void testAddTempElement()
        {
            if (logger.IsInfoEnabled) logger.Info("testAddTempElement");
            initSparse1D(false, false);
            ISetData setRoot = m_Session.openSet("S0");
            ISetData set = m_Session.openSet("T0");
            IElement el = setRoot.createElement();
            // Unlike the Label setter, add is called on the element itself with a label the
            // fixture does not contain.
            el.add("hundred");
            set.add(el);
        }

        [Test]
        public void testReboundError()
        {
            if (logger.IsInfoEnabled) logger.Info("testReboundError");
            userIgnoreError();

            string[] labels = new string[] {"zero", "one", "two", "three", "four", "five", "six", "seven",
              "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen",
                    "seventeen", "", "nineteen", "twenty"};

            m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels));
            initRootSets1D(false);

            // These are positions in the labels array; for example, ordinal 8 is "eight", so T0
            // contains "eight" and the remove below is valid.
            int[] femaleOrds = new int[] { 3, 4, 6, 7, 8, 10, 12, 17, 19, 20 };
            String kind = "T0";
            m_MockSes.addData(new MockSet(m_MockSes, kind, "S0", femaleOrds, false),
                    m_RunThreadState);
            ISetData set = (ISetData)m_Session.openSet("T0");
            set.remove("eight");
            // The fault is armed on the element space, not on the set, and S0 is added to
            // m_changedElementSpaces, so the next access reloads it and fails.
            m_MockSes.getMockElementspace("S0").m_ErrorSetter.setDefaultError();
            m_MockSes.m_changedElementSpaces.Add("S0");

            set.add("eleven");

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            // The message carries the element-space name "S0", even though the failing call was
            // made on T0.
            Assert.AreEqual("S0: muhahahahahaha", m_MockCB.m_Messages[0].Message);
        }

        [Test]
        [Ignore("test requires a more detailed level of the mock implementation")]
        public void testReboundNew()
        {
            if (logger.IsInfoEnabled) logger.Info("testReboundNew");
            string[] labels = new string[] {"zero", "one", "two", "three", "four", "five", "six", "seven",
              "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen",
                    "seventeen", "", "nineteen", "twenty"};

            m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels));
            initRootSets1D(false);

            int[] ordMap = new int[] { 3, 4, 6, 7, 8, 10, 12, 17, 19, 20 };
            String setName = "T0";
            m_MockSes.addData(new MockSet(m_MockSes, setName, "S0", ordMap, false), m_RunThreadState);
            LabelSubSet set = (LabelSubSet)m_Session.openSet("T0");
            set.remove("eight");
            m_MockSes.m_changedElementSpaces.Add("S0");
            // "eight" was removed two lines earlier, so this add goes back in after the element
            // space was marked changed; exactly one temporary insert is expected.
            set.add("eight");
            Assert.AreEqual(1, set.m_TempInserts.Count);
        }

        [Test]
        public void testAddElement()
        {
            if (logger.IsInfoEnabled) logger.Info("testAddElement");
            initSparse1D(false, false);
            LabelSubSet set = (LabelSubSet)m_Session.openSet("T0");
            Assert.AreEqual(0, set.m_RealInserts.Count);
            // Adding "six" leaves the count at 0, so the fixture's T0 already contains "six";
            // "nine" then raises it to 1, and the repeat of "nine" keeps it at 1.
            set.add("six");
            Assert.AreEqual(0, set.m_RealInserts.Count);
            set.add("nine");
            Assert.AreEqual(1, set.m_RealInserts.Count);
            set.add("nine");
            Assert.AreEqual(1, set.m_RealInserts.Count);
        }

        [Test]
        [Ignore("This test is too timing dependent and can fail when the test machine is running too slow")]
        public void testRequestNr()
        {
            if (logger.IsInfoEnabled) logger.Info("testRequestNr");
            userIgnoreError();
            initSparse1D(false, false);
            m_RunThreadState.reset();
            ISetData set = m_Session.openSet("T0");
            ISetData setS = m_Session.openSet("S0");
            // The created element is not kept; only assigning its Label goes through S0 before the
            // timeout is shortened.
            setS.createElement().Label = "three";
            m_Session.Timeout = 1;
            setS.close();
            int delay = 20;
            Thread runThread = new Thread(new ThreadDelay(m_RunThreadState, delay).run);
            runThread.Start();

            set.add("nine");

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_Communication, m_MockCB.m_Messages[0].Code);
            Assert.AreEqual("T0: Timeout while waiting for set data.", m_MockCB.m_Messages[0].Message);

            set.empty();

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);

            m_Session.Timeout = 1000;

            // With Timeout back at 1000, next() returning false shows that T0 holds no elements
            // after the empty() above.
            Assert.IsFalse(set.createIterator().next());
            try
            {
                runThread.Join();
            }
            catch (ThreadInterruptedException)
            {
            }
        }

        /**
         * Test to to see which errors are shown in what situation
         */
        [Test]
        public void testErrorWhileGettingElements()
        {
            // Arms and clears a fault on T0 around add and createIterator. Each armed call must
            // add exactly one message, and after the reset the iterator must come back.
            if (logger.IsInfoEnabled) logger.Info("testErrorWhileGettingElements");
            initSparse1D(false, false);

            string kind = "T0";

            ISetData set = (ISetData)m_Session.openSet(kind);

            int card1 = set.Cardinality;
            // The sparse fixture gives T0 ten elements; testChildInSub relies on the same count.
            Assert.AreEqual(10, card1);
            // The policy is set only after the first cardinality read, so the fault below is the
            // first thing reported to m_MockCB.
            userIgnoreError();

            m_MockSes.getMockData(kind).m_ErrorSetter.setDefaultError();
            set.add("eleven");
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            m_MockSes.getMockData(kind).m_ErrorSetter.resetErrors();
            set.add("eleven");
            // updateData after the clean add pushes the write through before the fault is armed
            // again, so the next message comes from createIterator alone.
            m_Session.updateData();
            m_MockSes.getMockData(kind).m_ErrorSetter.setDefaultError();
            set.createIterator();
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);
            m_MockSes.getMockData(kind).m_ErrorSetter.resetErrors();
            // Once resetErrors has run, the same set can build an iterator again, so a single
            // failure does not leave T0 unusable.
            Assert.IsNotNull(set.createIterator());
        }

        [Test]
        public void testErrorWhileGettingElementsviaElement()
        {
            // Uses the 3-D fixture to check that label and ordinal lookups made through standalone
            // Elements report mock faults on their owning set and then recover.
            if (logger.IsInfoEnabled) logger.Info("testErrorWhileGettingElementsviaElement");
            initSparse3D();

            userIgnoreError();

            string nameset0 = "T0";
            string nameset1 = "T1";
            string nameset2 = "T2";

            // getBaseSet comes from the base class; each Element is built directly on one of T0,
            // T1 and T2 rather than through createElement.
            BaseSet set0 = getBaseSet(nameset0);
            BaseSet set1 = getBaseSet(nameset1);
            BaseSet set2 = getBaseSet(nameset2);

            Element ele0 = new Element(set0);
            Element ele1 = new Element(set1);
            Element ele2 = new Element(set2);

            int[] femaleOrds = new int[] { 6, 8, 10, 12 };
            m_MockSes.addData(new MockSet(
                        m_MockSes, "SubT", "T0", femaleOrds, false),
                    m_RunThreadState);

            //trigger an update.
            m_Session.openSet("SubT").add("eleven");
            m_MockSes.setChanged(nameset0);
            ele0.Label = "eight";
            m_MockSes.getMockData(nameset0).m_ErrorSetter.setDefaultError();
            // Reading Ordinal under the fault returns OrdinalUndefined and adds one message
            // instead of throwing.
            int ordNr = ele0.Ordinal;
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(Element.OrdinalUndefined, ordNr);

            m_MockSes.getMockData(nameset1).m_ErrorSetter.setDefaultError();
            // Setting an ordinal under a fault is reported the same way, raising the count to 2.
            ele1.Ordinal = 5;
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);

            m_MockSes.getMockData(nameset2).m_ErrorSetter.setDefaultError();
            // The Label setter fails while the T2 fault is armed (count 3), and the same
            // assignment succeeds once errors are reset.
            ele2.Label = "aotta";
            Assert.AreEqual(3, m_MockCB.m_Messages.Count);
            m_MockSes.getMockData(nameset2).m_ErrorSetter.resetErrors();

            ele2.Label = "aotta";
            ordNr = ele2.Ordinal;
            // In the T2 fixture "aotta" resolves to ordinal 2; a label set through
            // nocheck_setLabel that the set does not hold gives OrdinalUndefined.
            Assert.AreEqual(2, ordNr);
            ele2.nocheck_setLabel("femton");
            ordNr = ele2.Ordinal;
            Assert.AreEqual(Element.OrdinalUndefined, ordNr);

        }

        [Test]
        public void testFlushWhileReserving()
        {
            if (logger.IsInfoEnabled) logger.Info("testFlushWhileReserving");
            initSparse1D(false, false);
            ISetData set = (ISetData)m_Session.openSet("T0");
            ISetData setS = (ISetData)m_Session.openSet("S0");
            // maxSize is a running label counter shared across all three reservations, so no label
            // is reused; it starts at 1.
            int maxSize = 1;
            for (int tmpSize = 0; tmpSize < 300; tmpSize += 100)
            {

                try
                {
                    m_Session.reserveBuffer(tmpSize);
                }
                catch (InternalException)
                {
                    Assert.Fail("did not expect an internalException now");
                }

                int size;
                // size takes the BufferSize value from the start of each pass, so the loop stops
                // the first time the adds leave BufferSize below that value.
                for (size = tmpSize; m_Session.BufferSize >= size; )
                {
                    size = m_Session.BufferSize;
                    // Each pass uses two numbers. For example, on the first pass "element1" goes
                    // to S0 and T0, and "element2" goes to T0 only.
                    int i = maxSize++;
                    var theLabel = "element" + i.ToString();
                    setS.add(theLabel);
                    set.add(theLabel);
                    i = maxSize++;
                    set.add("element" + i.ToString());
                }

                // updateData runs after each reservation cycle, before the next, larger
                // reservation is made.
                m_Session.updateData();

            }


        }

        [Test]
        public void testChildInSub()
        {
            if (logger.IsInfoEnabled) logger.Info("testChildInSub");
            initSparse1D(false, false); // read the set with missing index 3.
            int[] ordMap = new int[] { 6, 8, 10, 12 };
            String setName = "SubT";
            m_MockSes.addData(new MockSet(
                        m_MockSes, setName, "T0", ordMap, false),
                    m_RunThreadState);
            ISetData set = (ISetData)m_Session.openSet(setName);
            set.add("twentyone");
            set.add("twentytwo");
            set.add("twentythree");

            ISetData parentSet = (ISetData)m_Session.openSet("T0");
            
            // Example: 4 mapped ordinals plus 3 added labels give 7 in SubT, and T0's 10 plus the
            // same 3 labels give 13.
            Assert.AreEqual(7, set.Cardinality);
            Assert.AreEqual(13, parentSet.Cardinality);
            set.empty();
            Assert.AreEqual(0, set.Cardinality);
            // After SubT.empty() the parent keeps all 13 elements, so emptying a child does not
            // remove anything from the parent.
            Assert.AreEqual(13, parentSet.Cardinality);
        }

        [Test]
        public void testOrdElemRoot()
        {
            if (logger.IsInfoEnabled) logger.Info("testOrdElemRoot");
            initElementSpace1D();
            initRootSets1D(false); // read only root allows 20 elements
            //20 obviously exists
            LabelRootSet set = (LabelRootSet)m_Session.openSet("S0");
            Assert.IsNotNull(set);
            Element ele = new Element(set);
            ele.ElementNr = 4;
            int i = ele.Ordinal;
            Assert.AreEqual(4, i);
            ele.Ordinal = 7;
            int ordinal = ele.ElementNr;
            Assert.AreEqual(7, ordinal);
            // The policy is set only now, so the earlier in-range assignments are checked without
            // any callback routing.
            userIgnoreError();
            // 30 is beyond the number of elements in S0, so the error names that ordinal.
            ele.Ordinal = 30;
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_Runtime, m_MockCB.m_Messages[0].Code);
            Assert.AreEqual("S0: Set contains less than 30 elements.", m_MockCB.m_Messages[0].Message);
        }

        [Test]
        public void testRootEmpty()
        {
            if (logger.IsInfoEnabled) logger.Info("testRootEmpty");
            initSparse1D(false, false);
            LabelRootSet set = (LabelRootSet)m_Session.openSet("S0");
            Assert.IsNotNull(set);
            ISetData setSub = (ISetData)m_Session.openSet("T0");
            set.empty();
            int i = set.Cardinality;
            Assert.AreEqual(0, i);
            i = setSub.Cardinality;
            Assert.AreEqual(0, i);
        }

        [Test]
        public void testgetRootIteratorError()
        {
            if (logger.IsInfoEnabled) logger.Info("testgetRootIteratorError");
            initSparse1D(false, false);
            LabelRootSet set = (LabelRootSet)m_Session.openSet("S0");
            Assert.IsNotNull(set);
            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            userIgnoreError();
            set.createIterator();
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }

        /**
         * set up the Domains
         * S0 is the string root domain, T0 is a subdomain of the first 10 elements of S0
         *
         * - set up the error condition getIterator
         *
         * @@pre: none
         * @@post: S0 is stored in local mirror and in mocksession
         *         T0 is stored in local mirror and in mocksession
         *
         */
        public void setUpElementSpaceErrorforInternalException()
        {
            // The error is armed on the element space before the sets are registered, so the first
            // load of S0 will fail.
            if (logger.IsInfoEnabled) logger.Info("setUpElementSpaceErrorforInternalException");
            string[] labels = new string[] {"zero", "one", "two", "three", "four", "five", "six", "seven",
              "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen",
                    "seventeen", "eighteen", "nineteen", "twenty"};
            m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels));

            //mark it as erroneous
            m_MockSes.getMockElementspace("S0").m_ErrorSetter.setDefaultError();

            // T0's ordinals index the labels list, so for example 5 is "five" and 20 is "twenty".
            int[] ordMap = new int[] { 0, 5, 7, 9, 10, 12, 13, 14, 18, 20 };
            m_MockSes.addData(new MockSet(m_MockSes, "S0", false),
                    m_RunThreadState);
            m_MockSes.addData(new MockSet(m_MockSes, "T0", "S0", ordMap, false),
                    m_RunThreadState);
            //prevent log4net from printing errors in the console
            userIgnoreError();
        }

        [Test]
        public void testInternalException_find()
        {
            if (logger.IsInfoEnabled) logger.Info("testInternalException_find");
            setUpElementSpaceErrorforInternalException();

            ISetData set = m_Session.openSet("S0");

            // The cast to Element is needed because ElementNr is set on the concrete class, not
            // through IElement.
            Element itt = (Element)set.createElement();
            itt.ElementNr = 2;
            Assert.IsFalse(set.contains(itt));
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }

        [Test]
        public void testAppendLabels()
        {
            initDomainSets3D();
            var s0 = m_Session.openSet("S0");
            Assert.AreEqual(19, s0.Cardinality);
            s0.appendLabels(new string[] { "twentyone", "twentytwo", "twentythree", "twentyfour", "twentyfive", "twentysix" });
            Assert.AreEqual(25, s0.Cardinality);
            Assert.True(s0.contains("twentythree"));
        }
        [Test]
        public void testSetLabels()
        {
            initDomainSets3D();
            var s0 = m_Session.openSet("S0");
            Assert.AreEqual(19, s0.Cardinality);
            s0.setLabels(new string[] { "twentyone", "twentytwo", "twentythree", "twentyfour", "twentyfive", "twentysix" });
            Assert.AreEqual(6, s0.Cardinality);
            Assert.True(s0.contains("twentythree"));
            Assert.False(s0.contains("seven"));
        }

        /**
         * Test if large sets can be added.
         */
        [Test]
        public void testSetLabelsBufSize()
        {
            // Transmit and buffer limits are lowered to 6000 before the fixture is built, so the
            // 500-label call below runs under these limits.
            m_Session.m_Config.MaxTransmitSize = 6000;
            m_Session.m_Config.MaxBufferSize = 6000;

            var labels = new string[500];
            for (var i = 0; i < 500; i++) labels[i] = "label" + i;
            // Two entries are overwritten with labels that already appear at positions 5 and 48,
            // so the 500 entries contain only 498 distinct labels.
            labels[10] = "label5";
            labels[280] = "label48";

            initDomainSets3D();
            var s0 = m_Session.openSet("S0");
            Assert.AreEqual(19, s0.Cardinality);
            s0.setLabels(labels);
            // 498 shows that the duplicates are merged and all the old labels are replaced.
            Assert.AreEqual(498, s0.Cardinality);
            Assert.False(s0.contains("seven"));

        }

        /**
         * Test if large sets can be added.
         */
        [Test]
        public void testAppendLabelsBufSize()
        {
            // The same reduced limits as in testSetLabelsBufSize, so both bulk paths are checked
            // under identical settings.
            m_Session.m_Config.MaxTransmitSize = 6000;
            m_Session.m_Config.MaxBufferSize = 6000;

            var labels = new string[500];
            for (var i = 0; i < 500; i++) labels[i] = "label" + i;
            // These overwrites again leave 498 distinct labels out of 500, as in
            // testSetLabelsBufSize.
            labels[10] = "label5";
            labels[280] = "label48";

            initDomainSets3D();
            var s0 = m_Session.openSet("S0");
            Assert.AreEqual(19, s0.Cardinality);
            s0.appendLabels(labels);
            // Example: the 19 existing labels plus 498 distinct new ones give 517, and "seven" is
            // still present because appendLabels keeps the old labels.
            Assert.AreEqual(517, s0.Cardinality);
            Assert.True(s0.contains("seven"));

        }
    }
}
