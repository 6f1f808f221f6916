/*
 * Tests the set layer of a session against mock data. Each test builds mock sets with the
 * base-class init helpers, opens them through m_Session, and then adds, removes, looks up, reads
 * cardinality or closes. It then checks the result, the mock's per-set m_FlushCount, or the
 * message lists of the callbacks. The setUp and tearDown methods run the base setUpTest and
 * tearDownTest around every test, so each test starts with a new session and mock. The error tests
 * arm a set's error setter with setDefaultError and check one of three outcomes, chosen by policy:
 * close the session through a callback, report to a callback and return -1, or throw.
 */
using System;
using NUnit.Framework;
using NUnit.Framework.Constraints;
using Bravoza;
using log4net;
using System.Threading;

namespace Bravoza.core.tests
{
    [NUnit.Framework.TestFixture]
    internal class BaseSetTest : UnitBaseTest
    {
        /// <summary>
        /// The logger is named after the declaring type, found by reflection, so log lines from
        /// these tests carry this fixture's name.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase
                .GetCurrentMethod().DeclaringType);

        [NUnit.Framework.SetUp]
        public void setUp()
        {
            base.setUpTest();
        }

        [NUnit.Framework.TearDown]
        public void tearDown()
        {
            tearDownTest();
        }

        //==========================================================================================

        [Test]
        public void testCompatibleElement()
        {
            // Loads the 3D domain sets and the integer sets. The assertions below expect S0 and T0
            // to accept each other's elements, and Integers and SubInt to accept each other's.
            // Elements from S1 or T1, and elements from the other family, are refused.
            initDomainSets3D();
            initInt1D(true);
            ISetData s = m_Session.openSet("S0");
            ISetData tset = m_Session.openSet("T0");
            ISetData s1 = m_Session.openSet("S1");
            ISetData t1 = m_Session.openSet("T1");
            ISetData integers = m_Session.openSet("Integers");
            ISetData subInt = m_Session.openSet("SubInt");

            IElement se = s.createElement();
            IElement te = tset.createElement();
            IElement s1e = s1.createElement();
            IElement t1e = t1.createElement();
            IElement integersE = integers.createElement();
            IElement subIntE = subInt.createElement();

            Assert.True(s.elementCompatible(se));
            Assert.True(tset.elementCompatible(te));
            Assert.True(s.elementCompatible(te));
            Assert.True(tset.elementCompatible(se));
            Assert.True(integers.elementCompatible(integersE));
            Assert.True(subInt.elementCompatible(subIntE));
            Assert.True(integers.elementCompatible(subIntE));
            Assert.True(subInt.elementCompatible(integersE));

            Assert.False(s.elementCompatible(s1e));
            Assert.False(tset.elementCompatible(t1e));
            Assert.False(s.elementCompatible(t1e));
            Assert.False(tset.elementCompatible(s1e));
            Assert.False(integers.elementCompatible(s1e));
            Assert.False(subInt.elementCompatible(t1e));
            Assert.False(integers.elementCompatible(t1e));
            Assert.False(subInt.elementCompatible(s1e));

            Assert.False(s.elementCompatible(integersE));
            Assert.False(tset.elementCompatible(subIntE));
            Assert.False(s.elementCompatible(subIntE));
            Assert.False(tset.elementCompatible(integersE));

            // Iterators follow the same rules as their sets. itCompTset iterates T1, not T0, so it
            // accepts an S1 element and refuses a SubInt one.
            ISetIterator itCompS = s.createIterator();
            ISetIterator itCompTset = t1.createIterator();
            ISetIterator itCompInt = integers.createIterator();
            ISetIterator itCompSubInt = subInt.createIterator();

            Assert.True(itCompS.elementCompatible(se));
            Assert.True(itCompTset.elementCompatible(s1e));
            Assert.False(itCompS.elementCompatible(integersE));
            Assert.False(itCompTset.elementCompatible(subIntE));
            Assert.True(itCompInt.elementCompatible(subIntE));
            Assert.True(itCompSubInt.elementCompatible(integersE));
            Assert.False(itCompInt.elementCompatible(t1e));
            Assert.False(itCompSubInt.elementCompatible(s1e));
        }

        //==========================================================================================

        [Test]
        public void testAdd()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("testAdd");
            }

            // Loads the sparse 3D and sub-sub 2D sets. MaxBufferSize is set to 8192 before any
            // add, so every change below runs under that limit.
            this.initSparse3D();
            this.initSubSub2D();

            m_Session.m_Config.MaxBufferSize = 8192;

            BaseSet tset = this.getBaseSet("T0");
            BaseSet tset1 = this.getBaseSet("T1");
            BaseSet sset = this.getBaseSet("S0");
            BaseSet u = this.getBaseSet("U0");
            BaseSet u1 = this.getBaseSet("U1");

            sset.add("new0");
            u.add("new0");
            tset.add("new0");

            tset1.add("new1");
            u1.add("new1");

            try
            {
                // flushAll(true, -1) writes every pending change. An InternalException here fails
                // the test at once, because only the flush counts below are under test.
                m_Session.flushAll(true, -1);
            }
            catch (InternalException)
            {
                Assert.Fail("This is not what this test is about!");
            }

            // Every set got one add, but after flushAll only U0 and U1 show a flush. S0, T0 and T1
            // stay at zero.
            Assert.AreEqual(this.m_MockSes.getMockData("S0").m_FlushCount, 0);
            Assert.AreEqual(this.m_MockSes.getMockData("T0").m_FlushCount, 0);
            Assert.AreEqual(this.m_MockSes.getMockData("U0").m_FlushCount, 1);
            Assert.AreEqual(this.m_MockSes.getMockData("T1").m_FlushCount, 0);
            Assert.AreEqual(this.m_MockSes.getMockData("U1").m_FlushCount, 1);
        }

        [Test]
        public void testDelete()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("testDelete");
            }

            this.initSparse3D();
            this.initSubSub2D();

            BaseSet t0 = this.getBaseSet("T0");
            BaseSet u0 = this.getBaseSet("U0");
            BaseSet u1 = this.getBaseSet("U1");

            // Builds elements directly on S0 and S1 and sets their labels afterwards. The S0
            // element is then removed from T0 and U0, and the S1 element from U1.
            Element sg = new Element(this.getBaseSet("S0"), true);
            Element sg1 = new Element(this.getBaseSet("S1"), true);

            sg.Label = "twelve";
            t0.remove(sg);
            u0.remove(sg);

            sg1.Label = "quince";
            u1.remove(sg1);

            // Resets the run-thread state, then starts a ThreadDelay with argument 100 so that it
            // runs during flushAll. It is joined afterwards, and an interrupt while joining fails
            // the test. The state is reset again so that later code starts from a clean state.
            m_RunThreadState.reset();
            ThreadDelay delay = new ThreadDelay(m_RunThreadState, 100);
            delay.start();
            try
            {
                m_Session.flushAll(true, -1);
            }
            catch (InternalException)
            {
                Assert.Fail("This is not what this test is about!");
            }
            try
            {
                delay.join();
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                Assert.Fail();
            }
            m_RunThreadState.reset();

            // Only T0 and U0 show one flush each. U1 stays at zero even though it had a pending
            // removal, and S0, S1 and T1 are untouched.
            Assert.AreEqual(0, m_MockSes.getMockData("S0").m_FlushCount, "Flushcount S0");
            Assert.AreEqual(1, m_MockSes.getMockData("T0").m_FlushCount, "Flushcount T0");
            Assert.AreEqual(1, m_MockSes.getMockData("U0").m_FlushCount, "Flushcount U0");
            Assert.AreEqual(0, m_MockSes.getMockData("S1").m_FlushCount, "Flushcount S1");
            Assert.AreEqual(0, m_MockSes.getMockData("T1").m_FlushCount, "Flushcount T1");
            Assert.AreEqual(0, m_MockSes.getMockData("U1").m_FlushCount, "Flushcount U1");
        }

        [Test]
        public void testFlush()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("testFlush");
            }

            this.initSparse3D();
            this.initSubSub2D();

            BaseSet t0 = this.getBaseSet("T0");
            BaseSet u0 = this.getBaseSet("U0");
            // No flushAll is called here, so the counts move only as a result of the edits. Two
            // adds and a remove on U0 leave its count at 0. The next add raises it to 2, and a
            // further add leaves it at 2.
            u0.add("new");
            u0.add("one");
            u0.remove("twelve");
            Assert.AreEqual(0, m_MockSes.getMockData("U0").m_FlushCount, "1st Flushcount U0");
            u0.add("new2");
            Assert.AreEqual(2, m_MockSes.getMockData("U0").m_FlushCount, "2nd Flushcount U0");
            u0.add("two");
            Assert.AreEqual(2, m_MockSes.getMockData("U0").m_FlushCount, "3rd Flushcount U0");

            // A remove and an add on T0 raise T0's count to 1 and also U0's count to 3. After
            // that, a remove on U0 and a repeated add of "three" on T0 leave T0 at 1 and take U0
            // to 4.
            t0.remove("twelve");
            t0.add("three");
            Assert.AreEqual(1, m_MockSes.getMockData("T0").m_FlushCount, "1st Flushcount T0");
            Assert.AreEqual(3, m_MockSes.getMockData("U0").m_FlushCount, "4th Flushcount U0");

            u0.remove("one");
            t0.add("three");
            Assert.AreEqual(1, m_MockSes.getMockData("T0").m_FlushCount, "2nd Flushcount T0");
            Assert.AreEqual(4, m_MockSes.getMockData("U0").m_FlushCount, "5nd Flushcount U0");
        }

        [Test]
        public void testFind()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("testFind");
            }
            // With these arguments T0 has a boolean value type. The lookups expect element numbers
            // 3 and 6 to be present and 9 and 25 to be absent.
            this.initSparse1D(false, false);

            ISetData tset = m_Session.openSet("T0");

            Assert.AreEqual(ValueType.vtBool, tset.ValueType);

            // A single element is reused for every lookup by changing only its ElementNr, and it
            // is closed once at the end.
            Element elt = (Element)tset.createElement();
            elt.ElementNr = 3;
            Assert.True(tset.contains(elt));
            elt.ElementNr = 9;
            Assert.False(tset.contains(elt));
            elt.ElementNr = 6;
            Assert.True(tset.contains(elt));
            elt.ElementNr = 25;
            Assert.False(tset.contains(elt));

            elt.close();
        }

        [Test]
        public void testRefCount()
        {
            this.initSparse1D(false, false);
            // Registers two extra mock sets, U and V, each built with "T0" as the third
            // constructor argument and sharing the same intlabels array. It also registers a mock
            // multidim P whose labels are 3 and 10.
            int[] intlabels = { 3, 4, 7, 10, 12, 20 };
            MockBaseData anotherUser = new MockSet(this.m_MockSes, "U", "T0", intlabels, false);
            m_MockSes.addData(anotherUser, m_RunThreadState);
            anotherUser = new MockSet(this.m_MockSes, "V", "T0", intlabels, false);
            m_MockSes.addData(anotherUser, m_RunThreadState);

            int[] domainintlabels = { 3, 10 };
            double[] data = { 7.0, 11.8 };
            MockMultiDim p = new MockMultiDim(this.m_MockSes, "P", domainintlabels, data, false);

            m_MockSes.addData(p, m_RunThreadState);

            MultiDimAdmin multidimadmin = (MultiDimAdmin)m_Session.openMultiDim("P");
            Assert.NotNull(multidimadmin);

            Assert.NotNull((BaseSet)m_Session.openSet("U"));

            BaseSet univ = (BaseSet)m_Session.openSet("V");
            Assert.NotNull(univ);

            ITuple tup = multidimadmin.createTuple();

            BaseSet baseset = (BaseSet)m_Session.openSet("T0");
            Assert.NotNull(baseset);

            // Five holders were opened above: P, U, V, the tuple and the direct T0 handle.
            // Together they give a count of 5. Closing P, the T0 handle, the tuple and V each
            // removes one, which leaves 1 for U, which is never closed.
            Assert.AreEqual(5, baseset.m_RefCount);
            multidimadmin.close();
            Assert.AreEqual(4, baseset.m_RefCount);
            baseset.close();
            Assert.AreEqual(3, baseset.m_RefCount);
            tup.close();
            Assert.AreEqual(2, baseset.m_RefCount);
            univ.close();
            Assert.AreEqual(1, baseset.m_RefCount);
        }

        //==========================================================================================
        ///////////////////////////////////////////////////////////////////////////////
        // Card
        ///////////////////////////////////////////////////////////////////////////////

        [Test]
        public void testCloseErrorCard()
        {
            this.initSparse1D(false, false);

            ISetData s = m_Session.openSet("S0");
            // Under the close-on-error policy, the failing Cardinality read returns -1 instead of
            // throwing. The session-close callback receives exactly one message.
            this.userCloseSessionOnError();

            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            int card = s.Cardinality;
            Assert.AreEqual(-1, card);
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testThrowErrorCard()
        {
            this.initSparse1D(false, false);

            ISetData s = m_Session.openSet("S0");

            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            // With no policy set, the default is to throw BravozaException from the Cardinality
            // call.
            try
            {
                int card = s.Cardinality;
                Assert.Fail("expected throw");
            }
            catch (BravozaException)
            {
            }
        }

        [Test]
        public void testIgnoreErrorCard()
        {
            this.initSparse1D(false, false);

            ISetData s = m_Session.openSet("S0");
            // Under the ignore policy, the error goes once to m_MockCB with the set name prefixed
            // to the mock's text, and Cardinality returns -1.
            this.userIgnoreError();

            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            int card = s.Cardinality;
            Assert.AreEqual(-1, card);
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual("S0: muhahahahahaha", m_MockCB.m_Messages[0].Message);
        }

        ///////////////////////////////////////////////////////////////////////////////
        // DeleteElement
        ///////////////////////////////////////////////////////////////////////////////

        [Test]
        public void testCloseErrorDeleteElement()
        {
            this.initSparse1D(true, true);

            ISetData s = m_Session.openSet("S0");
            // Under close-on-error, a failing remove returns normally and produces one
            // session-close message.
            this.userCloseSessionOnError();

            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            s.remove("one");
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testThrowErrorDeleteElement()
        {
            this.initSparse1D(true, true);

            ISetData s = m_Session.openSet("S0");

            // With no policy, a failing remove throws BravozaInvalidUseException, not the plain
            // BravozaException that Cardinality throws.
            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            try
            {
                s.remove("two");
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException)
            {
            }
        }

        [Test]
        public void testIgnoreErrorDeleteElement()
        {
            this.initSparse1D(true, true);

            ISetData s = m_Session.openSet("S0");
            this.userIgnoreError();

            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();
            // Under the ignore policy, the failing remove returns normally and logs exactly one
            // message to m_MockCB.
            s.remove("three");
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }

        [Test]
        public void testCloseFlushAllError_close()
        {
            // Here the policy is chosen before the sets are loaded, and faec_insertSetErrorSet
            // injects the error only after T0 is open. The error surfaces when the set is closed
            // after an add, giving one session-close message.
            this.userCloseSessionOnError();
            this.initSparse1D(false, false);

            ISetData set0 = m_Session.openSet("T0");

            this.faec_insertSetErrorSet();

            set0.add("eleven");
            set0.close();

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testCloseFlushAllError_getCardinality()
        {
            this.userCloseSessionOnError();
            this.initSparse1D(false, false);

            ISetData set0 = m_Session.openSet("T0");

            // The same injected error surfaces through a pending remove followed by a Cardinality
            // read. The read returns -1 and the session-close callback gets one message.
            this.faec_insertSetErrorSet();

            set0.remove("ten");
            int tmp = set0.Cardinality;
            Assert.AreEqual(-1, tmp);
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }
    }
}
