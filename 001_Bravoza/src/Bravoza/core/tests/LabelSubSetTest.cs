/*
 * Tests the label-subset set type against a mock-backed session. Each test builds its fixture with
 * base-class helpers, opens sets by name through m_Session, and then checks membership,
 * cardinality, write permissions, buffering and flushing, and error reporting. How an error shows
 * up depends on the chosen policy. After userCloseSessionOnError, failures are counted on
 * m_MockCallBackSessionClose. After userIgnoreError, they are counted on m_MockCB. With neither
 * call, as in testInitError_Throw, the test expects an exception. Order matters in most tests: set
 * the error policy, arm mock errors, open the sets, and only then run the operation whose flush or
 * lookup should hit the armed error.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using log4net;
using NUnit.Framework;

using ThreadState = System.Threading.ThreadState;


namespace Bravoza.core.tests
{
    [TestFixture]
    internal class LabelSubSetTest : UnitBaseTest
    {
        /// <summary>
        /// Named after the declaring type. Used only to log the method name at info level when a
        /// test starts.
        /// </summary>
        private static readonly ILog logger =
            LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        [SetUp]
        public void setUp()
        {
            // Every test starts from the shared base-class state, which fills m_Session,
            // m_MockSes, m_MockCB and the other fields used below.
            setUpTest();
        }

        [TearDown]
        public void tearDown()
        {
            // Pairs with setUpTest so each test leaves no open session state behind for the next
            // one.
            tearDownTest();
        }

        [Test]
        public void testConstruction()
        {
            // Builds the one-dimensional sparse fixture that most tests here use: root set S0 and
            // subset T0. testIgnore_Readonly passes true as the first flag and then expects writes
            // to T0 to be reported as read-only writes.
            initSparse1D(false, false);
            // The cast checks that opening T0 yields the label-subset implementation. A different
            // concrete type would make the test fail with an InvalidCastException before any
            // assertion runs.
            LabelSubSet labSub = (LabelSubSet) m_Session.openSet("T0");
            
            Assert.NotNull(labSub);
            Assert.AreEqual(DataType.tSet, labSub.DataType);

            // Closes the handle opened by openSet.
            labSub.close();
        }

        [Test]
        public void testGetIterator()
        {
            // No assertions. The test passes as long as a threaded root set S0 can be opened and
            // an iterator created and closed without an exception.
            initElementSpace1D();
            initThreadedRootSet("S0", false);

            ISetData set = m_Session.openSet("S0");
            set.createIterator().close();
            set.close();
        }

        [Test]
        public void testCreateElement()
        {
            initSparse1D(false, false);
            // getBaseSet returns the concrete BaseSet so the test can compare it directly with the
            // set the new element reports.
            BaseSet set = getBaseSet("T0");
            // createElement ties the element to its set. The assertion below checks that link
            // through getSet.
            Element element = (Element) set.createElement();

            Assert.AreEqual(set, element.getSet());
        }

        [Test]
        public void testFind()
        {
            if (logger.IsInfoEnabled) { 
                logger.Info(MethodInfo.GetCurrentMethod().Name); 
            }
            initSparse1D(false, false);
            ISetData s = m_Session.openSet("T0");
            Element element = (Element) s.createElement();

            // Membership by element number in the sparse fixture: 3 and 6 are in T0, while 9 and
            // 25 are not.
            element.ElementNr = 3;
            Assert.True(s.contains(element));
            element.ElementNr = 9;
            Assert.False(s.contains(element));
            element.ElementNr = 6;
            Assert.True(s.contains(element));
            element.ElementNr = 25;
            Assert.False(s.contains(element));

            // The element is closed before the label-based lookups, which need no element.
            element.close();

            // The same check by label: "three" is a member, "one" and "xyz" are not.
            Assert.False(s.contains("one"));
            Assert.True(s.contains("three"));
            Assert.False(s.contains("xyz"));

            try
            {
                // An integer argument is rejected with BravozaInvalidUseException because T0 holds
                // labels. testAddDeleteInt shows the matching ignore-mode message about T0 not
                // being a subset of Integers.
                s.contains(3);
                Assert.Fail("expected a throw...");
            }
            catch (BravozaInvalidUseException)
            {
                // expected..
            }
        }

        [Test]
        public void testEmpty()
        {
            initSparse1D(false, false);
            // Adds U0 as a writable child subset of T0. Compare testThrowEmpty, where the child is
            // registered with true and emptying fails.
            initThreadedSet("U0", "T0", false);

            ISetData parentSet = m_Session.openSet("T0");
            ISetData childSet = m_Session.openSet("U0");
            Element element = (Element) childSet.createElement();

            // Element number 9 is absent from both the parent and the child before "nine" is added
            // through the child.
            element.ElementNr = 9;
            Assert.False(parentSet.contains(element));
            Assert.False(childSet.contains(element));

            childSet.add("nine");
            Assert.NotNull(parentSet.contains(element));
            Assert.NotNull(childSet.contains(element));
            // Empties only the child. The parent is still used after this and is closed last.
            childSet.empty();
            Assert.NotNull(parentSet.contains(element));
            Assert.NotNull(!childSet.contains(element));

            childSet.close();
            parentSet.close();
        }

        [Test]
        public void testWriteRead()
        {
            initSparse1D(false, false);
            ISetData s = m_Session.openSet("T0");
            // Cardinality is read before the add so the later difference isolates the single new
            // label.
            int origCard = s.Cardinality;

            s.add("new");

            // m_RunThreadState is reset before a ThreadDelay using it is started. updateData runs
            // while that thread is active, and the thread is joined afterwards.
            m_RunThreadState.reset();
            ThreadDelay thDelay = new ThreadDelay(m_RunThreadState, 100);
            thDelay.start();

            m_Session.updateData();

            try
            {
                thDelay.join();
            }
            catch (ThreadInterruptedException)
            {
                // we never interrupt...
            }

            int newCard = s.Cardinality;
            // After the update, exactly one label has been added: newCard - origCard == 1, even
            // though "new" was queued before the update.
            Assert.AreEqual(1, newCard - origCard);

            s.close();
        }

        [Test]
        public void testThrowEmpty()
        {
            initSparse1D(false, false);
            int[] nrs = new int[] { 12, 18 };
            // Registers U0 directly as a mock subset of T0 holding element numbers 12 and 18, with
            // the final flag true.
            MockSet subSet = new MockSet(m_MockSes, "U0", "T0", nrs, true);
            m_MockSes.addData(subSet, m_RunThreadState);

            // Both sets are opened after the mock child is registered so the session knows about
            // U0.
            ISetData parentSet = m_Session.openSet("T0");
            ISetData childSet = m_Session.openSet("U0");

            try
            {
                childSet.empty();
                Assert.Fail("expected a throw because set is not writable");
            }
            catch (BravozaInvalidUseException)
            {
                // expected
            }

            try
            {
                // Emptying the parent is expected to fail too while this child is registered. In
                // testThrowEmpty2 the child is registered with false, and emptying T0 and U0
                // succeeds.
                parentSet.empty();
                Assert.Fail("expected a throw because childset is not writable");
            }
            catch (BravozaInvalidUseException)
            {
                // expected
            }
            childSet.close();
            parentSet.close();
        }

        [Test]
        public void testThrowEmpty2()
        {
            // The second flag is true here. This test then expects S0 to reject empty while T0 and
            // its writable child U0 accept it.
            initSparse1D(false, true);
            initThreadedSet("U0", "T0", false);

            ISetData parentCalc = m_Session.openSet("S0");
            ISetData parentSet = m_Session.openSet("T0");
            ISetData childSet = m_Session.openSet("U0");

            try
            {
                parentCalc.empty();
                Assert.Fail("expected a throw because set is not writable");
            }
            catch (BravozaInvalidUseException)
            {
                // expected
            }

            // These two calls must not throw. They are the positive half of the test.
            parentSet.empty();
            childSet.empty();
        }

        [Test]
        [Ignore("enable when readonly domains are enabled again")]
        public void testThrowAdd()
        {
            // Read-only fixture with a writable child U0. This test is ignored, so the
            // expectations below are not currently run.
            initSparse1D(true, false);
            initThreadedSet("U0", "T0", false);

            ISetData parentSet = m_Session.openSet("T0");
            ISetData childSet = m_Session.openSet("U0");

            Element element = (Element) childSet.createElement();
            element.ElementNr = 5;

            // The results are discarded. These calls only touch the child and parent before the
            // write attempts.
            childSet.contains(element);
            parentSet.contains(element);

            try
            {
                childSet.add("xxx");
                Assert.Fail("expected a throw because parentset is not writable");
            }
            catch (BravozaInvalidUseException)
            {
                // expected..
            }

            try
            {
                childSet.add("two");
                Assert.Fail("expected a throw because parentset is not writable");
            }
            catch (BravozaInvalidUseException)
            {
                // expected..
            }

            // After the two expected failures, adding "three" through the child is expected to
            // succeed.
            childSet.add("three");
        }

        [Test]
        public void testThrowDelete()
        {
            if (logger.IsInfoEnabled) { 
                logger.Info(MethodInfo.GetCurrentMethod().Name); 
            }
            // Same flags as testThrowEmpty2, but U0 is registered with true, so the child rejects
            // writes here.
            initSparse1D(false, true);
            initThreadedSet("U0", "T0", true);

            ISetData parent = m_Session.openSet("S0");
            ISetData parentSet = m_Session.openSet("T0");
            ISetData childSet = m_Session.openSet("U0");

            Element element = (Element) childSet.createElement();
            element.ElementNr = 5;

            // The results are discarded. These lookups touch both sets before the removals.
            childSet.contains(element);
            parentSet.contains(element);

            // should work..
            parentSet.remove("three");
            parentSet.remove("twelve");

            // should throw..
            try
            {
                childSet.remove("three");
                Assert.Fail("expected a throw because set is not writable");
            }
            catch (BravozaInvalidUseException)
            {
                // expected
            }

            try
            {
                // S0, opened as parent, is also expected to reject removals under this fixture.
                parent.remove("three");
                Assert.Fail("expected a throw because set is not writable");
            }
            catch (BravozaInvalidUseException)
            {
                // expected
            }
        }

        /// <summary>
        /// Shared setup for the session-close flush tests. It queues a removal of "two" on S0 and
        /// then calls faec_insertSetErrorSet. A later operation that flushes that queue is expected
        /// to close the session exactly once.
        /// </summary>
        private void setUpFlushAllErrorLabelforClose()
        {
            // The error policy is set before the fixture is built, so any failure during the rest
            // of the test is routed to m_MockCallBackSessionClose.
            userCloseSessionOnError();
            initSparse1D(false, false);
            m_Session.openSet("S0").remove("two");
            faec_insertSetErrorSet();
        }

        [Test]
        public void testCloseFlushAllError_checkInSetForWrite()
        {
            userCloseSessionOnError();
            initSparse1D(false, false);
            // T0 is opened before the removal on S0 is queued. The add on T0 then has to flush the
            // pending S0 change first.
            ISetData set = m_Session.openSet("T0");
            m_Session.openSet("S0").remove("three");
            faec_insertSetErrorSet();
            //expect error on flush automatically closes the session
            set.add("nine");

            // Exactly one close message is expected. A second error after the session closed would
            // raise this count.
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testCloseFlushAllError_getIterator()
        {
            userCloseSessionOnError();
            initSparse1D(false, false);
            // Same arrangement as the previous test, but the flush is triggered by creating an
            // iterator instead of by a write.
            ISetData set = m_Session.openSet("T0");
            m_Session.openSet("S0").remove("three");
            faec_insertSetErrorSet();

            //expect error on flush automatically closes the session
            set.createIterator();

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testCloseFlushAllError_findLabel()
        {
            setUpFlushAllErrorLabelforClose();
            // The lookup of element number 5 is the operation that forces the queued change to be
            // flushed.
            ISetData set = m_Session.openSet("T0");
            Element anElement = (Element) set.createElement();
            anElement.ElementNr = 5;

            //expect error on flush automatically closes the session
            Assert.NotNull(!set.contains(anElement));

            // The check is on the close callback alone. The result of contains above does not
            // matter for this test.
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testCloseFlushAllError_addLabel()
        {
            setUpFlushAllErrorLabelforClose();
            // A plain add of "nine" is enough to trigger the flush of the pending removal.
            m_Session.openSet("T0").add("nine");

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /// <summary>
        /// Shared setup for the internal-exception tests. It opens S0 and T0 and checks that a
        /// direct inSet(5) lookup does not raise InternalException before the error policy is
        /// switched to ignore and faec_insertSetErrorSet is called.
        /// </summary>
        private void setUpFlushAllErrorLabelforInternalException()
        {
            initSparse1D(false, false);
            m_Session.openSet("S0");
            ISetData set = m_Session.openSet("T0");
            try
            {
                ((BaseSet) set).inSet(5);
            }
            catch (InternalException)
            {
                Assert.Fail("not supposed to happen!");
            }

            // Set after the inSet probe, so only errors from the later operations are recorded on
            // m_MockCB.
            userIgnoreError();
            faec_insertSetErrorSet();
        }

        [Test]
        public void testInternalException_addLabel()
        {
            setUpFlushAllErrorLabelforInternalException();
            ISetData base_set_0 = m_Session.openSet("T0");
            string label = "lab";

            // Keeps queueing adds until the first message appears. Each pass appends "_a", so the
            // labels are always new and grow longer: "lab_a", then "lab_a_a", and so on.
            while (m_MockCB.m_Messages.Count == 0)
            {
                label += "_a";
                base_set_0.add(label);
            }
            //clean up buffer to avoid later error on close
            m_Session.clearBuffers();
        }

        [Test]
        public void testInternalException_addElement()
        {
            setUpFlushAllErrorLabelforInternalException();
            ISetData set_0 = m_Session.openSet("T0");
            // Iterates S0 so that every added element comes from the root set and is valid for T0.
            ISetIterator itoOuterLoop = m_Session.openSet("S0").createIterator();
            IElement anElement = itoOuterLoop.createElement();

            try
            {
                // Reserving 8100 must succeed. If it raised InternalException, the loop below
                // would never be reached.
                m_Session.reserveBuffer(8100); //should be enough for this one
            }
            catch (InternalException)
            {
                Assert.Fail("Catched the internal exception!");
            }

            while (m_MockCB.m_Messages.Count == 0)
            {
                // Each pass must find another S0 element. If the iterator runs out before any
                // message is recorded, the test fails with the given text instead of looping.
                Assert.True(itoOuterLoop.next(),
                            "this test fails for the wrong reasons, make sure we run out of buffer mem");
                // Reuses a single element object, refilled from the iterator on each pass.
                itoOuterLoop.getElement(anElement);
                set_0.add(anElement);
            }
            //clean up buffer to avoid later error on close
            m_Session.clearBuffers();
        }

        [Test]
        public void testInternalException_deleteLabel()
        {
            setUpFlushAllErrorLabelforInternalException();
            ISetData set_0 = m_Session.openSet("T0");
            // The iterator walks T0 itself, and each pass removes the label it just read from that
            // same set.
            ISetIterator itoOuterLoop = set_0.createIterator();
            IElement anElement = itoOuterLoop.createElement();

            try
            {
                m_Session.reserveBuffer(8100); //should be enough for this one
            }
            catch (InternalException)
            {
                Assert.Fail("Catched the internal exception!");
            }

            while (m_MockCB.m_Messages.Count == 0)
            {
                Assert.True(itoOuterLoop.next(),
                            "this test fails for the wrong reasons, make sure we run out of buffer mem");
                itoOuterLoop.getElement(anElement);
                string lab = anElement.Label;
                // Removal by label. The next test runs the same loop but removes by element.
                set_0.remove(lab);
            }
        }

        [Test]
        public void testInternalException_deleteElement()
        {
            setUpFlushAllErrorLabelforInternalException();
            ISetData set_0 = m_Session.openSet("T0");
            ISetIterator itoOuterLoop = set_0.createIterator();
            IElement anElement = itoOuterLoop.createElement();

            try
            {
                m_Session.reserveBuffer(8100); //should be enough for this one
            }
            catch (InternalException)
            {
                Assert.Fail("Catched the internal exception!");
            }

            while (m_MockCB.m_Messages.Count == 0)
            {
                Assert.True(itoOuterLoop.next(),
                            "this test fails for the wrong reasons, make sure we run out of buffer mem");
                itoOuterLoop.getElement(anElement);

                // Removal by the reused element object rather than by its label string.
                set_0.remove(anElement);
            }
        }

        [Test]
        public void testInternalSetNotCommunicated()
        {
            initSparse1D(false, false);
            userIgnoreError();

            ISetData s = m_Session.openSet("T0");
            // Queues an add on T0. This is the only set opened in this test.
            s.add("twentyone");

            // now mess around..
            m_MockSes.setChanged("S0");

            List<IData> nlist = new List<IData>();
            // The list is filled with the data objects touched by the update. The test expects
            // exactly one entry, and that entry is the T0 handle s.
            m_Session.updateData(nlist, -1);
            Assert.AreEqual(1, nlist.Count);
            Assert.AreEqual(s, nlist[0]);
        }

        [Test]
        public void testInitError_Close()
        {
            userCloseSessionOnError();
            initSparse1D(false, false);

            // Arms the default mock error on T0's data before it is opened, so openSet itself runs
            // into it.
            m_MockSes.getMockData("T0").m_ErrorSetter.setDefaultError();

            m_Session.openSet("T0");

            // With the close-session policy, the failed open produces one close notification.
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testInitError_Ignore()
        {
            userIgnoreError();
            initSparse1D(false, false);

            m_MockSes.getMockData("T0").m_ErrorSetter.setDefaultError();

            m_Session.openSet("T0");

            // With the ignore policy, the same failure is recorded as one message on m_MockCB. Its
            // text starts with "Session:" rather than with a set name.
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual("Session: muhahahahahaha", m_MockCB.m_Messages[0].Message);
        }

        [Test]
        public void testInitError_Throw()
        {
            initSparse1D(false, false);

            m_MockSes.getMockData("T0").m_ErrorSetter.setDefaultError();

            try
            {
                // With no policy helper called, the failed open is expected to throw a
                // BravozaException.
                m_Session.openSet("T0");
                Assert.Fail("expected a throw...");
            }
            catch (BravozaException)
            {
                // expected..
            }
        }

        [Test]
        public void testAddDeleteInt()
        {
            userIgnoreError();
            initSparse1D(false, false);
            ISetData s = m_Session.openSet("T0");
            // Adding an integer to a label set is an invalid use. Under the ignore policy it is
            // recorded as AM_InvalidUse with a message naming T0.
            s.add(5);

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_InvalidUse, m_MockCB.m_Messages[0].Code);
            Assert.AreEqual("T0: Set is not a subset of Integers.",
                            m_MockCB.m_Messages[0].Message);

            // The matching remove with an integer is rejected the same way and raises the count to
            // 2.
            s.remove(5);
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);
        }

        [Test]
        public void testIgnore_Readonly()
        {
            userIgnoreError();
            initSparse1D(true, false);
            // In the read-only fixture, the whole block of reads up to close must record no
            // messages at all.
            ISetData s = m_Session.openSet("T0");
            ISetData sourceSet = m_Session.openSet("S0");
            IElement e = s.createElement();

            e.Label = "three";
            s.contains(e);
            int c = s.Cardinality;
            int dim = s.Dimension;
            s.createIterator();
            string n = s.Name;
            DataType dt = s.DataType;
            var vt = s.ValueType;
            bool tf = s.elementCompatible(e);

            s.close();

            // Confirms that none of the read-side members above reported anything on a read-only
            // set.
            Assert.IsEmpty(m_MockCB.m_Messages);

            s = m_Session.openSet("T0");

            // Every write attempt from here on adds exactly one message. Remove, add "eleven", add
            // "nine", empty on T0 and empty on S0 take the count from 1 to 5.
            s.remove("ten");
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_InvalidUse, m_MockCB.m_Messages[0].Code);
            Assert.AreEqual("T0: Write attempt on read only data.", m_MockCB.m_Messages[0].Message);

            s.add("eleven");
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);

            s.add("nine");
            Assert.AreEqual(3, m_MockCB.m_Messages.Count);

            s.empty();
            Assert.AreEqual(4, m_MockCB.m_Messages.Count);

            // Emptying S0 is refused in this fixture as well, which gives the fifth message.
            sourceSet.empty();
            Assert.AreEqual(5, m_MockCB.m_Messages.Count);
        }

        [Test]
        public void testIgnore_NotExisting()
        {
            userIgnoreError();
            initSparse1D(false, false);

            ISetData s = m_Session.openSet("T0");
            // Removing a label that is unknown to the root set is a runtime error, AM_Runtime, not
            // an invalid use.
            s.remove("hundred");

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(BravozaMessageCode.AM_Runtime, m_MockCB.m_Messages[0].Code);
            Assert.AreEqual("T0: The label 'hundred' does not exist in the root set.",
                            m_MockCB.m_Messages[0].Message);
        }


        [Test]
        public void testAddTempElement()
        {
            initSparse1D(false, false);
            ISetData parent = m_Session.openSet("S0");
            ISetData child = m_Session.openSet("T0");

            // The true flag creates a free-standing element on S0. Adding "hundred" gives it a
            // label that neither set has yet.
            Element element = new Element((BaseSet)parent, true);
            element.add("hundred");

            // The same temporary element is added first to the root S0 and then to the subset T0.
            // The test passes if neither call throws.
            parent.add(element);
            child.add(element);
        }

        [Test]
        public void testReboundError()
        {
            if (logger.IsInfoEnabled) { 
                logger.Info(MethodInfo.GetCurrentMethod().Name); 
            }
            userIgnoreError();
            string[] sts = new string[]
                               {
                                   "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine",
                                   "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen",
                                   "", "nineteen", "twenty"
                               };
            // Registers the element space S0 first, then the root sets. T0 is built from element
            // numbers into sts, for example 8 maps to "eight" and 20 to "twenty".
            m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", sts));

            initRootSets1D(false);
            int[] nrs = new int[] { 3, 4, 6, 7, 8, 10, 12, 17, 19, 20 };
            string name = "T0";
            m_MockSes.addData(new MockSet(m_MockSes, name, "S0", nrs, false), m_RunThreadState);

            // should be sufficient to trigger a rebind..
            ISetData base_set_0 = m_Session.openSet("T0");
            // "eight" (element number 8) is a member of T0, so this removal changes the set.
            base_set_0.remove("eight");

            // The error is armed on the element space, not on the set. It only surfaces when the
            // space is read again.
            m_MockSes.getMockElementspace("S0").m_ErrorSetter.setDefaultError();

            // Marking S0 as a changed element space makes the next operation rebind to it, and
            // that read hits the armed error.
            m_MockSes.m_changedElementSpaces.Add("S0");

            base_set_0.add("eleven");

            // The single message comes from S0, the element space, rather than from T0.
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual("S0: muhahahahahaha", m_MockCB.m_Messages[0].Message);
        }

        [Test]
        public void testReboundNew()
        {
            string[] sts = new string[]
                               {
                                   "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine",
                                   "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen",
                                   "", "nineteen", "twenty"
                               };
            m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", sts));

            initRootSets1D(false);
            int[] nrs = new int[] { 3, 4, 6, 7, 8, 10, 12, 17, 19, 20 };
            string name = "T0";
            m_MockSes.addData(new MockSet(m_MockSes, name, "S0", nrs, false), m_RunThreadState);

            // should be sufficient to trigger a rebind..
            ISetData base_set_0 = m_Session.openSet("T0");
            base_set_0.remove("eight");

            m_MockSes.m_changedElementSpaces.Add("S0");

            // Same arrangement as testReboundError without an armed error. Re-adding the removed
            // "eight" after the rebind is expected to work without a throw.
            base_set_0.add("eight");
        }

        [Test]
        public void testAddElement()
        {
            if (logger.IsInfoEnabled) { 
                logger.Info(MethodInfo.GetCurrentMethod().Name); 
            }
            initSparse1D(false, false);

            BaseSet s = getBaseSet("T0");
            // m_RealInserts counts only labels that were not already members.
            Assert.IsEmpty(s.m_RealInserts);

            // "six" is already in T0 (element number 6, as testFind shows), so nothing is
            // recorded.
            s.add("six");
            Assert.IsEmpty(s.m_RealInserts);

            // "nine" is new, so the count goes from 0 to 1. Adding it a second time leaves the
            // count at 1.
            s.add("nine");
            Assert.AreEqual(1, s.m_RealInserts.Count);

            s.add("nine");
            Assert.AreEqual(1, s.m_RealInserts.Count);
        }

        [Test]
        public void testRequestNr()
        {
            if (logger.IsInfoEnabled) { 
                logger.Info(MethodInfo.GetCurrentMethod().Name); 
            }
            userIgnoreError();
            initSparse1D(false, false);

            m_RunThreadState.reset();
            // A 1100 delay combined with a Timeout of 1 is meant to make the next request time out
            // while the delay thread is running.
            ThreadDelay thDelay = new ThreadDelay(m_RunThreadState, 1100);
            m_Session.Timeout = 1;

            ISetData s = m_Session.openSet("T0");

            thDelay.start();

            // The add is expected to fail with AM_Communication. The assertion text notes that
            // this depends on timing.
            s.add("nine");

            Assert.AreEqual(1, m_MockCB.m_Messages.Count, "this test may Fail when it is running too slow");
            Assert.AreEqual(BravozaMessageCode.AM_Communication, m_MockCB.m_Messages[0].Code);

            // Under the ignore policy this empty does not add a second message; the count is still
            // 1.
            s.empty();

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);

            m_Session.Timeout = 1000;
            // With a normal timeout restored, the set iterates as empty, so the empty above took
            // effect.
            Assert.False(s.createIterator().next());

            try
            {
                thDelay.join();
            }
            catch (ThreadInterruptedException)
            {
                // The delay thread is joined so that m_RunThreadState is not left running into the
                // next test.
                Assert.Fail("waited for delay...");
            }
        }

        [Test]
        public void testErrorWhileGettingElements()
        {
            initSparse1D(false, false);

            string name = "T0";
            ISetData s = m_Session.openSet(name);

            int ci = s.Cardinality;
            // The sparse fixture's T0 starts with 10 members.
            Assert.AreEqual(10, ci);

            userIgnoreError();
            m_MockSes.getMockData(name).m_ErrorSetter.setDefaultError();

            // With the data error armed, the add records one message under the ignore policy.
            s.add("eleven");
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);

            m_MockSes.getMockData(name).m_ErrorSetter.resetErrors();
            // After the reset the same add goes through, and updateData flushes it before the
            // error is armed again.
            s.add("eleven");

            List<IData> l = new List<IData>();
            m_Session.updateData(l, -1);

            m_MockSes.getMockData(name).m_ErrorSetter.setDefaultError();
            // Creating an iterator also reads the set's data, so the armed error records a second
            // message.
            s.createIterator();
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);

            m_MockSes.getMockData(name).m_ErrorSetter.resetErrors();
            // Once the errors are reset, the iterator can be created and closed normally.
            s.createIterator().close();
        }

        [Test]
        public void testErrorWhileGettingElementsviaElement()
        {
            initSparse3D();
            userIgnoreError();

            string name0 = "T0";
            string name1 = "T1";
            string name2 = "T2";

            BaseSet s0 = getBaseSet(name0);
            BaseSet s1 = getBaseSet(name1);
            BaseSet s2 = getBaseSet(name2);

            Element e0 = new Element(s0);
            Element e1 = new Element(s1);
            Element e2 = new Element(s2);


            int[] nrs = new int[] { 6, 8, 10, 12 };
            // A subset of T0 with numbers 6, 8, 10 and 12. Adding "eleven" to it and marking T0
            // changed makes T0's cached data stale.
            m_MockSes.addData(new MockSet(m_MockSes, "SubT", "T0", nrs, false), m_RunThreadState);
            m_Session.openSet("SubT").add("eleven");
            m_MockSes.setChanged(name0);

            // set cached value..
            e0.ElementNr = 8;
            m_MockSes.getMockData(name0).m_ErrorSetter.setDefaultError();
            // With T0's data failing, the ordinal lookup for element number 8 returns
            // OrdinalUndefined and records the first message.
            int o = e0.Ordinal;
            Assert.AreEqual(Element.OrdinalUndefined, o);
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);

            m_MockSes.getMockData(name1).m_ErrorSetter.setDefaultError();
            // Setting an ordinal on T1 with its error armed records the second message.
            e1.Ordinal = 5;
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);

            m_MockSes.getMockData(name2).m_ErrorSetter.setDefaultError();
            // Setting a label on T2 with its error armed records the third. The error is then
            // reset, so the lookups below succeed.
            e2.Label = "aotta";
            Assert.AreEqual(3, m_MockCB.m_Messages.Count);
            m_MockSes.getMockData(name2).m_ErrorSetter.resetErrors();

            //second string for third domain is "aotta"
            e2.ElementNr = 8;
            o = e2.Ordinal;
            // Element number 8 in T2 has ordinal 2.
            Assert.AreEqual(2, o);


            e2.ElementNr = 15;
            o = e2.Ordinal;
            // Element number 15 is not in T2, so its ordinal is OrdinalUndefined.
            Assert.AreEqual(Element.OrdinalUndefined, o);
        }

        [Test]
        public void testFlushWhileReserving()
        {
            initSparse1D(false, false);

            ISetData parent = m_Session.openSet("T0");
            // A temporary element on S0. It is reused and gets a fresh label on every pass.
            Element e = new Element((BaseSet)m_Session.openSet("S0"), true);

            int count = 1;
            // Runs three rounds with reservations of 0, 100 and 200.
            for (int i = 0; i < 300; i += 100)
            {
                try
                {
                    m_Session.reserveBuffer(i);
                }
                catch (InternalException)
                {
                    Assert.Fail("Catched the Internal Exception");
                }

                int loopcnt = i;
                // Keeps adding while BufferSize does not drop below the last observed value. A
                // flush during an add shrinks the buffer and ends the round. Each pass adds two
                // new labels, one through e and one directly, so count rises by 2.
                while (m_Session.BufferSize >= loopcnt)
                {
                    loopcnt = m_Session.BufferSize;
                    e.add("element" + count++);
                    parent.add(e);

                    parent.add("element" + count++);
                }
                // Flushes what is left before the next, larger reservation.
                m_Session.updateData();
            }
        }

        [Test]
        public void testChildInSub()
        {
            initSparse1D(false, false);

            int[] nrs = new int[] { 6, 8, 10, 12 };
            m_MockSes.addData(new MockSet(m_MockSes, "SubT", "T0", nrs, false), m_RunThreadState);
            ISetData subT = m_Session.openSet("SubT");

            // Add (not inSet) inSub, error gets reported
            BaseSet existingParent = getBaseSet("T0");
            // A temporary element on T0, used to push labels into SubT through an element instead
            // of by label.
            Element existingElement = new Element(existingParent, true);

            existingElement.add("seven");
            subT.add(existingElement);

            existingElement.add("nine");
            subT.add(existingElement);

            existingElement.add("eleven");
            subT.add(existingElement);

            subT.add("twentyone");
            subT.add("twentytwo");
            subT.add("twentythree");

            // SubT goes from 4 to 10 members with six new labels. T0 goes from 10 to 15, so one of
            // those six labels was already in T0 and the other five were added to the parent as
            // well.
            Assert.AreEqual(10, subT.Cardinality);
            Assert.AreEqual(15, existingParent.Cardinality);

            subT.empty();

            Assert.AreEqual(0, subT.Cardinality);
            // Emptying the child removes only its own members. The labels it added to T0 stay
            // there, so T0 remains at 15.
            Assert.AreEqual(15, existingParent.Cardinality);
        }

        /// <summary>
        /// Registers element space S0 with its default error already armed, then root set S0 and
        /// subset T0 with the given numbers, and sets the ignore policy.
        /// </summary>
        private void setUpElementSpaceErrorforInternalException()
        {
            string[] sts = new string[]
                               {
                                   "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine",
                                   "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen",
                                   "eighteen", "nineteen", "twenty"
                               };
            m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", sts));
            m_MockSes.getMockElementspace("S0").m_ErrorSetter.setDefaultError();

            int[] nrs = new int[] { 0, 5, 7, 9, 10, 12, 13, 14, 18, 20 };
            m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
            m_MockSes.addData(new MockSet(m_MockSes, "T0", "S0", nrs, false), m_RunThreadState);
            userIgnoreError();
        }

        [Test]
        public void testAppendLabels()
        {
            initDomainSets3D();
            ISetData set = m_Session.openSet("T0");
            // The 3D domain fixture's T0 starts with 10 members.
            Assert.AreEqual(10, set.Cardinality);
            // Appending six labels that are all new gives 10 + 6 = 16 members.
            set.appendLabels(new string[]
                                {
                                    "twentyone", "twentytwo", "twentythree", "twentyfour", "twentyfive",
                                    "twentysix"
                                });
            Assert.AreEqual(16, set.Cardinality);
            Assert.True(set.contains("twentythree"));
        }

        [Test]
        public void testSetLabels()
        {
            initDomainSets3D();
            ISetData set = m_Session.openSet("T0");
            Assert.AreEqual(10, set.Cardinality);
            // setLabels replaces the contents, so only the six given labels remain and "seven" is
            // gone.
            set.setLabels(new string[]
                               {
                                   "twentyone", "twentytwo", "twentythree", "twentyfour", "twentyfive",
                                   "twentysix"
                               });
            Assert.AreEqual(6, set.Cardinality);

            Assert.True(set.contains("twentythree"));
            Assert.False(set.contains("seven"));
        }

        [Test]
        public void testSetLabelsBufSize()
        {
            // The limits are set before the fixture is built, so the 500-label replacement has to
            // be sent in several parts.
            m_Session.m_Config.MaxTransmitSize = 6000;
            m_Session.m_Config.MaxBufferSize = 6000;
            string[] labels = new string[500];
            for (int i = 0; i < 500; i++)
            {
                labels[i] = "label" + i;
            }
            // Two duplicates make 498 distinct labels, which is the cardinality expected after the
            // replacement.
            labels[10] = "label5"; //set doens't replace double entries
            labels[280] = "label48"; //set doens't replace double entries
            initDomainSets3D();

            ISetData set = m_Session.openSet("T0");
            Assert.AreEqual(10, set.Cardinality);
            set.setLabels(labels);
            Assert.AreEqual(498, set.Cardinality);

            Assert.False(set.contains("seven"));
        }

        [Test]
        public void testAppendLabelsBufSize()
        {
            // Same 6000 limits and the same 500 labels with two duplicates, but appended this
            // time.
            m_Session.m_Config.MaxTransmitSize = 6000;
            m_Session.m_Config.MaxBufferSize = 6000;
            string[] labels = new string[500];
            for (int i = 0; i < 500; i++)
            {
                labels[i] = "label" + i;
            }
            labels[10] = "label5";
            labels[280] = "label48";
            initDomainSets3D();
            ISetData set = m_Session.openSet("T0");
            Assert.AreEqual(10, set.Cardinality);
            set.appendLabels(labels);
            // 10 original members plus 498 distinct new labels gives 508. None of the "labelN"
            // names were already in T0, and "seven" is kept.
            Assert.AreEqual(508, set.Cardinality);
            Assert.True(set.contains("seven"));
        }

        [Test]
        public void testMultipleFlush()
        {
            m_Session.m_Config.MaxTransmitSize = 6000;
            m_Session.m_Config.MaxBufferSize = 32768;

            initSparse1D(false, false);

            // A remote subset of T0 whose m_FlushCount shows how many flushes reach it.
            MockSet subset = new MockSet(m_MockSes, "subT", "T0", false, Session.RemoteDataType.rtSubSet);
            m_MockSes.addData(subset, m_RunThreadState);

            ISetData parentSet = m_Session.openSet("T0");
            string[] toadd = new string[1600];
            for (int i = 0; i < 1600; i++)
            {
                toadd[i] = "label" + i;
            }
            // The 1600 labels are first added to the parent and flushed, so that the child adds
            // below are all valid members of T0.
            parentSet.appendLabels(toadd);
            m_Session.updateData();

            ISetData childSet = m_Session.openSet("subT");
            for (int i = 0; i < 1600; i++)
            {
                childSet.add(toadd[i]);
            }


            // The 1600 queued adds have not been flushed to the child yet.
            Assert.AreEqual(0, subset.m_FlushCount);
            m_Session.updateData();
            // One updateData raises the child's flush count by two under these size limits.
            Assert.AreEqual(2, subset.m_FlushCount);
            for (int i = 0; i < 1600; i++)
            {
                childSet.remove(toadd[i]);
            }
            // Removals are queued the same way and do not flush on their own. The next update adds
            // two more flushes, for a total of 4.
            Assert.AreEqual(2, subset.m_FlushCount);
            m_Session.updateData();
            Assert.AreEqual(4, subset.m_FlushCount);
        }
    }
}
