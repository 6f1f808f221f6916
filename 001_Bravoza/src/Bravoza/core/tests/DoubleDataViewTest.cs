/*
 * Tests double-valued multidimensional data that a session opens on top of a mock session. The
 * tests cover reads by label and by element number, buffered writes, flushes, iterators, tuples,
 * views and the three error policies. Most tests build the 3-D data "P" through setUp3D, or the
 * 2-D data "AltPar" through setUpMix, after the domain sets are in place. Error tests arm a mock's
 * m_ErrorSetter and then check one of three outcomes: an exception under the default policy, a
 * message in m_MockCB under userIgnoreError, or a message in m_MockCallBackSessionClose under
 * userCloseSessionOnError. Some tests look into internal state such as m_Main.m_Buffer,
 * m_TempInserts and m_FlushCount to check buffering and flush counts.
 */
namespace Bravoza.core.tests
{
    using System.Collections.Generic;
    using System.Reflection;
    using NUnit.Framework;
    using log4net;

    /// <summary>
    /// Fixture state (m_Session, m_MockSes, m_MockCB, m_RunThreadState and the domain-set helpers)
    /// comes from UnitBaseTest; this class only adds tests and a few data builders.
    /// </summary>
    [TestFixture]
    internal class DoubleDataViewTest : UnitBaseTest
    {
        /// <summary>
        /// One log4net logger for the class; each test logs its own name only when info logging is
        /// enabled.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs before each test and hands all preparation to the base class.
        /// </summary>
        [SetUp]

        public void setUp()
        {
            setUpTest();
        }

        /// <summary>
        /// Runs after each test and hands cleanup to the base class, including for tests that never
        /// call close themselves.
        /// </summary>
        [TearDown]
        public void tearDown()
        {
            tearDownTest();
        }

        /// <summary>
        /// Builds the three domain sets, registers mock data "P" with the given read-only flag and
        /// opens it through the session. The ToString check confirms that the opened object reports
        /// the requested name. Passing true makes every write on the result a use error, which the
        /// read-only tests depend on.
        /// </summary>
        private IMultiDimData setUp3D(bool readOnly)
        {
            initDomainSets3D();
            m_MockSes.addData(getMockData3D("P", readOnly), m_RunThreadState);
            IMultiDimData par = m_Session.openMultiDim("P");
            Assert.AreEqual("P", par.ToString());
            return par;
        }

        /// <summary>
        /// Builds 2-D data "AltPar" with two stored records over the domains "SubInt" and "T1".
        /// initInt1D runs first so that the integer-based domain exists before the data is
        /// registered.
        /// </summary>
        private IMultiDimData setUpMix()
        {
            initInt1D(false);

            // Each inner array is one record, holding one element number per dimension; the
            // record's value sits at the same index in vals.
            int[][] nrs =
                {
                    new[] { 1073741824, 9 }, new[] { 1073741826, 6 }
                };
            // testConvenient reads the first value, 3, back at (2, "nueve").
            double[] vals = { 3, 5.9 };
            MockMultiDim altPar = new MockMultiDim(m_MockSes, "AltPar", nrs, vals, false);

            // dom names the index domains in order and range gives a second name for each
            // position; the two arrays line up by index.
            string[] dom = { "SubInt", "T1" };
            string[] range = { "Integers", "S1" };
            altPar.setDomainNames(dom, range);
            m_MockSes.addData(altPar, m_RunThreadState);

            // The data is opened only after addData, so the session finds the mock under the same
            // name.
            return m_Session.openMultiDim("AltPar");
        }

        /// <summary>
        /// Leaves "P" with an unflushed write and an armed error under the close-session policy, so
        /// the next call that has to flush fails. The tests built on it each expect exactly one
        /// close-session message.
        /// </summary>
        private IMultiDimData setUpFlushAllError()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"setUpFlushAllError");
            }

            // setUp3D runs under the default policy, so nothing in the setup itself reports
            // through a callback.
            IMultiDimData p = setUp3D(false);

            // m_Main is the view that owns the write buffer; m_Buffer is checked below to confirm
            // the write was buffered and not sent at once.
            MultiDimView mdView = ((MultiDimAdmin)p).m_Main;
            BaseTuple beroep = (BaseTuple)p.createTuple();
            beroep.internalGetElement(0).ElementNr = 2;
            beroep.internalGetElement(1).ElementNr = 3;
            beroep.internalGetElement(2).ElementNr = 2;
            // The value is written before the error is armed, so this write completes and only the
            // later flush meets the error.
            p.setValue(beroep, 3.7);
            Assert.NotNull(mdView.m_Buffer);
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            // The policy is switched last, after the buffered state and the armed error are in
            // place.
            userCloseSessionOnError();
            return p;
        }
        /// <summary>
        /// Under the ignore policy, each malformed convenience call adds exactly one message and
        /// does not throw, so the count climbs from 1 to 7. The cases are a label outside its
        /// domain, unknown labels, the wrong number of labels, and a string value for double data.
        /// </summary>
        [Test]
        public void testConvenientError()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testConvenientError");
            }

            IMultiDimData par = setUp3D(false);

            // add floats to the buffer
            IMultiDimData mix = setUpMix();
            // The policy is set after both setUp helpers, so building the data runs under the
            // default policy.
            userIgnoreError();
            // Integer label 8 is not in the second domain; the exact message text is pinned below.
            mix.getDouble(new Bravoza.Tuple(6, 8));
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(@"T1: Setting 8: Set is no subset of Integers.", m_MockCB.m_Messages[0].Message);

            // Unknown string labels cost one more message, and the call still returns instead of
            // throwing.
            mix.getDouble(new Bravoza.Tuple("six", "ocho"));
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);

            // Three labels for 2-D data: an arity mismatch.
            mix.getDouble(new Bravoza.Tuple(2, "nueve", "tre"));
            Assert.AreEqual(3, m_MockCB.m_Messages.Count);

            // Unknown labels on the 3-D data.
            par.getDouble(new Bravoza.Tuple("four", "6", "sju"));
            Assert.AreEqual(4, m_MockCB.m_Messages.Count);

            par.getDouble(new Bravoza.Tuple("6", "ocho", "9"));
            Assert.AreEqual(5, m_MockCB.m_Messages.Count);

            // A non-numeric string for double data is reported like the label errors.
            par.setValue(new Bravoza.Tuple("one", "dos", "tre"), "seven");
            Assert.AreEqual(6, m_MockCB.m_Messages.Count);

            // Only two labels for 3-D data.
            par.setValue(new Bravoza.Tuple("one", "dos"), 7.0);
            Assert.AreEqual(7, m_MockCB.m_Messages.Count);

            mix.close();
            par.close();
        }

        /// <summary>
        /// Reads and writes through Bravoza.Tuple label lists instead of element tuples; each label
        /// is resolved to its element number in the matching domain.
        /// </summary>
        [Test]
        public void testConvenient()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testConvenient");
            }

            IMultiDimData par = setUp3D(false);

            // get value
            double ret = par.getDouble(new Bravoza.Tuple("four", "seis", "sju"));
            // A combination with no stored record reads as 0.0 and produces no error.
            Assert.AreEqual(0.0, ret, 0.01);

            ret = par.getDouble(new Bravoza.Tuple("six", "ocho", "nio"));
            // The same combination reads 69 in testfindDouble, once by labels and once by element
            // numbers.
            Assert.AreEqual(69, ret, 0.01);

            // set value
            par.setValue(new Bravoza.Tuple("one", "dos", "tre"), 7.0);
            // A label write is buffered as element numbers: one entry per dimension, giving 1, 2
            // and 3 for "one", "dos" and "tre".
            MultiDimView mdView = ((MultiDimAdmin)par).m_Main;
            Assert.NotNull(mdView.m_Buffer);
            Assert.AreEqual(3, mdView.m_Buffer.m_ElementNumbers.Count);
            Assert.AreEqual(1, mdView.m_Buffer.m_ElementNumbers[0]);
            Assert.AreEqual(2, mdView.m_Buffer.m_ElementNumbers[1]);
            Assert.AreEqual(3, mdView.m_Buffer.m_ElementNumbers[2]);

            // add floats to the buffer
            IMultiDimData mix = setUpMix();
            // Integer labels are allowed on the integer-based first domain.
            ret = mix.getDouble(new Bravoza.Tuple(2, "nueve"));
            Assert.AreEqual(3, ret, 0.01);

            // (6, "ocho") has no record and reads 0.
            ret = mix.getDouble(new Bravoza.Tuple(6, "ocho"));
            Assert.AreEqual(0, ret, 0.01);

            // now set a new element
            mix.setValue(new Bravoza.Tuple(4, "cinco"), 13.0);
            mix.close();
            par.close();
        }

        /// <summary>
        /// The tuple is filled by labels, not element numbers, so the error shows up in the lookup
        /// path that getDouble uses.
        /// </summary>
        [Test]
        public void testErrorfindDouble()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testErrorfindDouble");
            }

            IMultiDimData par = setUp3D(false);
            // With the error armed, the mock's next call fails. Under the default policy that
            // failure reaches the caller as an BravozaException.
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            ITuple tuple = par.createTuple();
            try
            {
                ((Element)tuple[0]).Label = "two";
                ((Element)tuple[1]).Label = "dos";
                ((Element)tuple[2]).Label = "en";
                // The call must not return; only BravozaException is caught, so any other
                // exception type still fails the test.
                par.getDouble(tuple);
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            {
            }
            par.close();
        }

        /// <summary>
        /// Opening an iterator asks the mock for data, so the armed error surfaces there as a
        /// BravozaException under the default policy.
        /// </summary>
        [Test]
        public void testErrorOpenIterator()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testErrorOpenIterator");
            }

            IMultiDimData par = setUp3D(false);
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            try
            {
                par.createIterator();
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            {
            }

            // The armed error is cleared before close.
            m_MockSes.getMockData("P").m_ErrorSetter.resetErrors();
            par.close();
        }

        /// <summary>
        /// Reading Cardinality goes to the mock, so with the error armed it throws under the
        /// default policy.
        /// </summary>
        [Test]
        public void testErrorCard()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testErrorCard");
            }

            IMultiDimData par = setUp3D(false);
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            try
            {
                // The value is discarded; only the throw matters.
                var card = par.Cardinality;
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            {
            }

            par.close();
        }

        /// <summary>
        /// A double value read as a string fails without any armed error. Under the close policy
        /// the read returns null and sends exactly one close-session message.
        /// </summary>
        [Test]
        public void testCloseErrorfindDouble()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testCloseErrorfindDouble");
            }

            // The policy is chosen before the data is opened.
            userCloseSessionOnError();
            bool readOnly = false;
            IDataView par = (IDataView)setUp3D(readOnly);
            ITuple tuple = par.createTuple();
            // The tuple is fresh from createTuple; none of its elements are set.
            Assert.IsNull(par.getString(tuple));
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /// <summary>
        /// The same cast failure as above, with no policy chosen.
        /// </summary>
        [Test]
        public void testThrowErrorfindDouble()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testThrowErrorfindDouble");
            }

            bool readOnly = false;
            IMultiDimData par = setUp3D(readOnly);
            ITuple tuple = par.createTuple();
            // Without a policy set, the same cast error is thrown as BravozaInvalidUseException.
            try
            {
                // The expected type is BravozaInvalidUseException, narrower than the
                // BravozaException that the armed-error tests catch.
                par.getString(tuple);
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException)
            {
            }
        }

        /// <summary>
        /// The same cast failure under the ignore policy: null comes back and one message with the
        /// exact text is recorded.
        /// </summary>
        [Test]
        public void testIgnoreErrorfindDouble()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testIgnoreErrorfindDouble");
            }

            userIgnoreError();
            bool readOnly = false;
            IDataView par = (IDataView)setUp3D(readOnly);
            ITuple tuple = par.createTuple();
            Assert.IsNull(par.getString(tuple));
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(@"P: Cannot cast from 'double' to 'String'.", m_MockCB.m_Messages[0].Message);
        }

        /// <summary>
        /// Emptying read-only data is a write; under the close policy it costs one close-session
        /// message and does not throw.
        /// </summary>
        [Test]
        public void testCloseErrorEmpty()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testCloseErrorEmpty");
            }

            userCloseSessionOnError();
            bool readOnly = true;
            IMultiDimData par = setUp3D(readOnly);
            // empty() runs with no tuple or armed error, so the read-only flag alone triggers the
            // error.
            par.empty();
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /// <summary>
        /// Under the default policy, emptying read-only data throws BravozaInvalidUseException.
        /// </summary>
        [Test]
        public void testThrowErrorEmpty()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testThrowErrorEmpty");
            }

            bool readOnly = true;
            IMultiDimData par = setUp3D(readOnly);
            try
            {
                par.empty();
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException)
            {
            }
        }

        /// <summary>
        /// Under the ignore policy, the read-only empty records a message naming the data and the
        /// write attempt.
        /// </summary>
        [Test]
        public void testIgnoreErrorEmpty()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testIgnoreErrorEmpty");
            }

            userIgnoreError();
            bool readOnly = true;
            IMultiDimData par = setUp3D(readOnly);
            par.empty();
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(@"P: Write attempt on read only data.", m_MockCB.m_Messages[0].Message);
        }

        /// <summary>
        /// An armed mock error during Cardinality under the close policy produces one close-session
        /// message. The read-only flag plays no part, because Cardinality is a read.
        /// </summary>
        [Test]
        public void testCloseErrorCard()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testCloseErrorCard");
            }

            userCloseSessionOnError();

            bool readOnly = true;
            IMultiDimData par = setUp3D(readOnly);
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            var card = par.Cardinality;

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /// <summary>
        /// The default-policy form of the Cardinality error; here the catch is BravozaException,
        /// not the use-error type.
        /// </summary>
        [Test]
        public void testThrowErrorCard()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testThrowErrorCard");
            }

            bool readOnly = true;
            IMultiDimData par = setUp3D(readOnly);
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            try
            {
                var card = par.Cardinality;
                Assert.Fail("expected throw");
            }
            catch (BravozaException)
            {
                // this is an exception, since in the current implementation the only place where data is asked is the CMO.
                // since this call can result in a number of calls of diferent data providers(in a set) it can only result in an exception.
            }
        }

        /// <summary>
        /// The ignore-policy form: Cardinality returns instead of throwing and one message is
        /// logged.
        /// </summary>
        [Test]
        public void testIgnoreErrorCard()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testIgnoreErrorCard");
            }

            userIgnoreError();

            bool readOnly = true;
            IMultiDimData par = setUp3D(readOnly);
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            var card = par.Cardinality;

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }

        /// <summary>
        /// A negative argument to createIterator counts as an error without any armed mock error;
        /// under the close policy it costs one close-session message.
        /// </summary>
        [Test]
        public void testCloseErrorIterator()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testCloseErrorIterator");
            }

            userCloseSessionOnError();
            bool readOnly = true;
            IMultiDimData par = setUp3D(readOnly);
            // The iterator returned here is not used or closed; only the message count is checked.
            par.createIterator(-10);
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /// <summary>
        /// Under the default policy, createIterator(-10) throws BravozaInvalidUseException.
        /// </summary>
        [Test]
        public void testThrowErrorIterator()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testThrowErrorIterator");
            }

            bool readOnly = true;
            IMultiDimData par = setUp3D(readOnly);
            try
            {
                par.createIterator(-10);
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException)
            {
            }
        }

        /// <summary>
        /// Under the ignore policy, createIterator(-10) records one message.
        /// </summary>
        [Test]
        public void testIgnoreErrorIterator()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testIgnoreErrorIterator");
            }

            userIgnoreError();

            bool readOnly = true;
            IMultiDimData par = setUp3D(readOnly);
            par.createIterator(-10);
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }

        /// <summary>
        /// The error is armed before the data is opened, so it fires during openData. Under the
        /// close policy this gives one close-session message.
        /// </summary>
        [Test]
        public void testCloseErrorInit()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testCloseErrorInit");
            }

            userCloseSessionOnError();
            initDomainSets3D();
            bool readOnly = false;
            m_MockSes.addData(getMockData3D("P", readOnly), m_RunThreadState);
            // getMockData finds the mock registered just above, by the same name.
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            m_Session.openData("P");
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /// <summary>
        /// The default policy makes the failed open throw.
        /// </summary>
        [Test]
        public void testThrowErrorInit()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testThrowErrorInit");
            }

            initDomainSets3D();
            bool readOnly = false;
            m_MockSes.addData(getMockData3D("P", readOnly), m_RunThreadState);
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            try
            {
                m_Session.openData("P");
                Assert.Fail("expected throw");
            }
            catch (BravozaException)
            {
            }
        }

        /// <summary>
        /// Under the ignore policy the failed open is logged. The message prefix is "Session",
        /// whereas the flush-error message in testCloseFlushAllError_Cardinality is prefixed "P".
        /// </summary>
        [Test]
        public void testIgnoreErrorInit()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testIgnoreErrorInit");
            }

            userIgnoreError();
            initDomainSets3D();
            bool readOnly = false;
            m_MockSes.addData(getMockData3D("P", readOnly), m_RunThreadState);

            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();

            m_Session.openData("P");
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual(@"Session: muhahahahahaha", m_MockCB.m_Messages[0].Message);
        }
        
        /// <summary>
        /// Checks the metadata of the opened 3-D data: dimension 3, multidimensional type and
        /// double values.
        /// </summary>
        [Test]
        public void testruction()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testruction");
            }

            IMultiDimData par = setUp3D(false);

            // initialize testing
            Assert.AreEqual(3, par.Dimension);
            Assert.AreEqual(DataType.tMultiDimensional, par.DataType);
            Assert.AreEqual(ValueType.vtDouble, par.ValueType);
            par.close();
        }

        /// <summary>
        /// Opens one iterator with no argument and closes it, then opens one with 50; after reset,
        /// next reports at least one record.
        /// </summary>
        [Test]
        public void testGetIterator()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testGetIterator");
            }

            IMultiDimData par = setUp3D(false);

            // send valid iterator
            IIterator iter = par.createIterator();
            iter.close();

            // read first result
            iter = par.createIterator(50);
            // reset is called before the first next.
            iter.reset();
            Assert.True(iter.next());

            par.close();
        }

        /// <summary>
        /// The mock 3-D data reports a cardinality of 90.
        /// </summary>
        [Test]
        public void testGetCard()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testGetCard");
            }

            IMultiDimData par = setUp3D(false);
            int card = par.Cardinality;
            Assert.AreEqual(90, card);
            par.close();
        }

        /// <summary>
        /// Reads one tuple after setting its elements by number and then by label, each followed by
        /// getDouble. (2,2,1) reads 13, (6,2,0) and four/seis/sju read 0, (1,6,9) reads 6, and
        /// six/ocho/nio reads 69.
        /// </summary>
        [Test]
        public void testfindDouble()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testfindDouble");
            }

            IMultiDimData par = setUp3D(false);

            double ret;
            // create valid input
            ITuple tuple = par.createTuple();

            Element e0 = ((Element)tuple[0]);
            Element e1 = ((Element)tuple[1]);
            Element e2 = ((Element)tuple[2]);
            // ElementNr sets the position directly; the same Element objects are changed in place
            // for each lookup.
            e0.ElementNr = 2;
            e1.ElementNr = 2;
            e2.ElementNr = 1;

            ret = par.getDouble(tuple);
            Assert.AreEqual(13, ret, 0.01);

            e0.ElementNr = 6;
            e1.ElementNr = 2;
            e2.ElementNr = 0;

            ret = par.getDouble(tuple);
            // No record at (6,2,0), so the result is 0.
            Assert.AreEqual(0, ret, 0.01);

            e0.ElementNr = 1;
            e1.ElementNr = 6;
            e2.ElementNr = 9;

            ret = par.getDouble(tuple);
            Assert.AreEqual(6, ret, 0.01);

            ((Element)tuple[0]).Label = "four";
            ((Element)tuple[1]).Label = "seis";
            ((Element)tuple[2]).Label = "sju";

            // Labels replace the element numbers on the same tuple; the last setting wins.
            ret = par.getDouble(tuple);
            Assert.AreEqual(0, ret, 0.01);

            ((Element)tuple[0]).Label = "six";
            ((Element)tuple[1]).Label = "ocho";
            ((Element)tuple[2]).Label = "nio";

            ret = par.getDouble(tuple);
            Assert.AreEqual(69, ret, 0.01);
            par.close();
        }

        /// <summary>
        /// A tuple from createTuple has the data's dimension, and its elements use the data's index
        /// domains in order. After the iterator has moved once, getTuple copies the current record
        /// into the tuple, which then passes the compatible and valid checks of both the data and
        /// the iterator.
        /// </summary>
        [Test]
        public void testTuple()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testCreateTuple");
            }

            MultiDimAdmin p = (MultiDimAdmin)setUp3D(false);

            BaseTuple beroep = (BaseTuple)p.createTuple();
            // The dimension check comes before the per-position domain checks.
            Assert.AreEqual(p.Dimension, beroep.Dimension);

            // m_IndexDomains is compared by position, so the order of the tuple's elements
            // matters.
            Assert.AreEqual(p.m_IndexDomains[0], beroep.internalGetElement(0).getSet());

            Assert.AreEqual(p.m_IndexDomains[1], beroep.internalGetElement(1).getSet());

            Assert.AreEqual(p.m_IndexDomains[2], beroep.internalGetElement(2).getSet());

            // reset and then next place the iterator on its first record before getTuple reads it.
            IIterator i = p.createIterator();
            i.reset();
            i.next();
            i.getTuple(beroep);
            // Compatible looks only at the sets; valid also needs the current elements to form an
            // existing position.
            Assert.True(p.tupleCompatible(beroep));
            Assert.True(p.tupleValid(beroep));
            Assert.True(i.tupleValid(beroep));
            beroep.close();

            p.close();
        }

        /// <summary>
        /// Writing through a tuple whose elements were never set is an error. Under the ignore
        /// policy, the double and int overloads of setValue each add one message.
        /// </summary>
        [Test]
        public void testUninitializedTuple()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testCreateTuple");
            }
            IMultiDimData p = setUp3D(false);
            ITuple beroep = p.createTuple();
            // The policy switches after createTuple, so only the writes are affected.
            userIgnoreError();
            p.setValue(beroep, 78.0);
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            // The int overload takes the same error path as the double one.
            p.setValue(beroep, 78);
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);
            beroep.close();
            p.close();
        }

        /// <summary>
        /// After one setValue, the view's buffer is a DoubleBuffer that holds element numbers and
        /// values. The second write addresses its elements by labels.
        /// </summary>
        [Test]
        public void testWrite()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testWrite");
            }

            IMultiDimData p = setUp3D(false);

            // get the buffer
            MultiDimView mdView = ((MultiDimAdmin)p).m_Main;

            ITuple tuple = p.createTuple();
            ((Element)tuple[0]).ElementNr = 2;
            ((Element)tuple[1]).ElementNr = 3;
            ((Element)tuple[2]).ElementNr = 2;

            // set a new value
            p.setValue(tuple, 3.7);

            Assert.NotNull(mdView.m_Buffer);
            // The cast fails if the buffer for double data is of another buffer type.
            DoubleBuffer buf = (DoubleBuffer)mdView.m_Buffer;
            Assert.NotNull(buf);
            Assert.IsNotEmpty(buf.m_ElementNumbers);
            Assert.IsNotEmpty(buf.m_Values);

            // overwrite the same value
            ((Element)tuple[0]).Label = "two";
            ((Element)tuple[1]).Label = "tres";
            ((Element)tuple[2]).Label = "fyra";
            // An int value goes to double data through the int overload; no assertion follows.
            p.setValue(tuple, 3);

            tuple.close();
            p.close();
        }

        /// <summary>
        /// Read-only data must accept every read with no message, and reject every write: with
        /// BravozaInvalidUseException under the default policy, and with one message per write
        /// under the ignore policy. A rejected insert must not leave new labels pending on T0.
        /// </summary>
        [Test]
        public void testReadonly()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testReadonly");
            }

            IMultiDimData p = setUp3D(true);

            ITuple tuple = p.createTuple();
            ((Element)tuple[0]).ElementNr = 2;
            ((Element)tuple[1]).ElementNr = 3;
            ((Element)tuple[2]).ElementNr = 2;

            // try read stuff
            p.getDouble(tuple);
            // vari only absorbs the return values; each property read must simply not raise a
            // message.
            object vari = p.Cardinality;
            vari = p.Dimension;
            p.createIterator();
            vari = p.Name;
            vari = p.DataType;
            vari = p.ValueType;
            p.tupleCompatible(tuple);
            p.tupleValid(tuple);
            // No read above may have reached the callback.
            Assert.IsEmpty(m_MockCB.m_Messages);

            // try write stuff
            try
            {
                // Each write sits in its own try block, so every write is checked on its own.
                p.setValue(tuple, 3.7);
                Assert.Fail("expected a throw because data is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }
            try
            {
                p.empty();
                Assert.Fail("expected a throw because data is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }
            // T0 is the first domain; its m_TempInserts holds labels added by inserts and not yet
            // sent.
            BaseSet t0 = getBaseSet("T0");
            Assert.IsEmpty(t0.m_TempInserts, "amount of inserts on T0 before");
            // The buffer size is set before the inserts.
            m_Session.m_Config.MaxBufferSize = 8192;
            try
            {
                // These labels are new to their domains; the empty check afterwards shows that the
                // rejected insert added none of them.
                p.insert(new Bravoza.Tuple("Cannot", "Write", "Here"), 7.9);
                Assert.Fail("expected a throw because data is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }
            try
            {
                // The int overload of insert is rejected the same way.
                p.insert(new Bravoza.Tuple("Cannot", "Write", "Here"), 7);
                Assert.Fail("expected a throw because data is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }
            // The labels stay out of T0 even though insert was asked to create them.
            Assert.IsEmpty(t0.m_TempInserts, @"amount of inserts on T0 after");

            // check again with compiled callback
            userIgnoreError();

            // Under the ignore policy the same writes return, and the message count grows by one
            // per write: 1, 2, then 3 after empty.
            p.setValue(tuple, 3.7);
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            p.setValue(tuple, 3);
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);
            p.empty();
            Assert.AreEqual(3, m_MockCB.m_Messages.Count);

            // try read again
            ((Element)tuple[2]).ElementNr = 4;
            // Reads still work after the rejected writes: (2,3,4) reads 15.
            var testValue = p.getDouble(tuple);
            Assert.AreEqual(15, testValue, 0.01);
            p.close();
        }

        /// <summary>
        /// Uses the sparse 3-D domains. A fresh tuple is compatible; position (3,6,14) is
        /// compatible but not valid. A 2-D tuple, or a 3-D tuple over T0 in every position, is
        /// incompatible. A 3-D tuple over T0, S1, T2 is compatible, but its label position is not
        /// valid.
        /// </summary>
        [Test]
        public void testTupleValidCompatible()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testTupleValidCompatible");
            }

            // initSparse3D replaces initDomainSets3D here, so P is registered over the sparse
            // domains.
            initSparse3D();
            m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);

            IMultiDimData par = m_Session.openMultiDim("P");

            ITuple beroep = par.createTuple();
            // Compatibility needs no element values, so an unset tuple passes.
            bool b = par.tupleCompatible(beroep);
            Assert.AreEqual(true, b);

            ((Element)beroep[0]).ElementNr = 3;

            ((Element)beroep[1]).ElementNr = 6;
            ((Element)beroep[2]).ElementNr = 14;
            // All elements are set, but this combination does not exist in the sparse data.
            b = par.tupleValid(beroep);
            Assert.AreEqual(false, b);
            beroep.close();

            BaseSet[] sets = new BaseSet[2];
            sets[0] = getBaseSet("T0");
            sets[1] = getBaseSet("T1");
            // A tuple built directly on two sets; the dimension mismatch alone makes it
            // incompatible.
            Tuple tuple2 = new Tuple(m_Session, 2, sets);
            b = par.tupleCompatible(tuple2);
            Assert.AreEqual(false, b);
            tuple2.close();

            // do the comp again for sparse with a compatible set
            BaseSet[] sets2 = new BaseSet[3];
            sets2[0] = getBaseSet("T0");
            sets2[1] = getBaseSet("S1");
            sets2[2] = getBaseSet("T2");
            // S1 stands in the second position, and compatibility still holds.
            Tuple tuple3 = new Tuple(m_Session, 3, sets2);
            b = par.tupleCompatible(tuple3);
            Assert.AreEqual(true, b);

            // do the valid again for sparse
            tuple3[0].Label = "three";
            tuple3[1].Label = "seis";
            tuple3[2].Label = "fjorton";
            Assert.AreEqual(true, b);
            // Validity is computed fresh here from the labels just set.
            b = par.tupleValid(tuple3);
            Assert.AreEqual(false, b);
            tuple3.close();

            // do the comp again for sparse with an incompatible set
            BaseSet[] sets3 = new BaseSet[3];
            sets3[0] = getBaseSet("T0");
            sets3[1] = getBaseSet("T0");
            sets3[2] = getBaseSet("T0");
            // The same set in every position is not compatible with P's domains.
            Tuple tuple4 = new Tuple(m_Session, 3, sets3);
            b = par.tupleCompatible(tuple4);
            Assert.AreEqual(false, b);

            par.close();
        }

        /// <summary>
        /// Registers four 2-D mocks, each with one record, all sharing m_RunThreadState. One write
        /// to each is flushed without trouble by updateData. Then errors are armed on P1, P2 and P4
        /// but not P3, and after a second write to each, updateData must throw BravozaException.
        /// </summary>
        [Test]
        public void testMultiFlushWithThreads()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testMultiFlushWithThreads");
            }

            initDomainSets3D();
            // One record at element numbers (1,0) with value 3, shared by all four mocks.
            int[][] nrs = new[] { new[] { 1, 0 } };
            double[] vals = { 3 };
            MockBaseData data1 = new MockMultiDim(m_MockSes, @"P1", nrs, vals, false);
            m_MockSes.addData(data1, m_RunThreadState);
            IMultiDimData par1 = m_Session.openMultiDim(@"P1");
            MockBaseData data2 = new MockMultiDim(m_MockSes, @"P2", nrs, vals, false);
            m_MockSes.addData(data2, m_RunThreadState);
            IMultiDimData par2 = m_Session.openMultiDim(@"P2");
            MockBaseData data3 = new MockMultiDim(m_MockSes, @"P3", nrs, vals, false);
            m_MockSes.addData(data3, m_RunThreadState);
            IMultiDimData par3 = m_Session.openMultiDim(@"P3");
            MockBaseData data4 = new MockMultiDim(m_MockSes, @"P4", nrs, vals, false);
            m_MockSes.addData(data4, m_RunThreadState);
            IDataView par4 = (IDataView)m_Session.openMultiDim(@"P4");

            // One tuple from par1 addresses all four data objects, since they have the same
            // dimension and domains.
            ITuple tuple = par1.createTuple();
            tuple[0].Label = "two";
            tuple[1].Label = "cinco";

            par1.setValue(tuple, 1.7);
            par2.setValue(tuple, 3.1);
            par3.setValue(tuple, 2.9);
            par4.setValue(tuple, 6.3);
            // The first flush runs with no error armed and must not throw.
            m_Session.updateData();
            // The errors are armed after the first flush, so only the second round of writes meets
            // them.
            data1.m_ErrorSetter.setDefaultError();
            data2.m_ErrorSetter.setDefaultError();
            data4.m_ErrorSetter.setDefaultError();
            tuple[0].Label = "six";
            tuple[1].Label = "uno";
            // The writes only buffer and do not reach the armed errors; the failure comes at
            // updateData below.
            par1.setValue(tuple, 3.2);
            par2.setValue(tuple, 1.9);
            par3.setValue(tuple, 5.3);
            par4.setValue(tuple, 7.8);

            try
            {
                // updateData should result in a exception
                m_Session.updateData();
                Assert.Fail("flushes with errors did no throw!");
            }
            catch (BravozaException)
            {
            }
        }

        /// <summary>
        /// A read activates an empty buffer, a write fills it, and empty() clears it. Afterwards
        /// the written position reads 0, and the buffer is either gone or has cardinality 0.
        /// </summary>
        [Test]
        public void testEmptyWithBuffer()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testEmptyWithBuffer");
            }

            IMultiDimData p = setUp3D(false);

            // get the buffer
            MultiDimView mdView = ((MultiDimAdmin)p).m_Main;

            ITuple tuple = p.createTuple();
            tuple[0].Label = "one";
            tuple[1].Label = "seis";
            tuple[2].Label = "nio";

            // make the (empty) buffer active
            double beroep = p.getDouble(tuple);

            // make it filled
            tuple[1].Label = "ocho";
            // Only the second label changes, so the write goes to a different position than the
            // read above.
            p.setValue(tuple, 3.14);

            // and now empty it
            p.empty();

            // the buffer should be empty and a new is always required
            beroep = p.getDouble(tuple);
            // Any value still buffered after empty would show up here instead of 0.
            Assert.AreEqual(0.0, beroep, 0.01);
            // Both outcomes are accepted: the buffer dropped, or kept with no entries.
            Assert.True(mdView.m_Buffer == null || mdView.m_Buffer.getCard() == 0);
        }

        /// <summary>
        /// After empty(), an iterator that was already open must throw on its next step.
        /// </summary>
        [Test]
        public void testEmptyWithIterator()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testEmptyWithIterator");
            }

            IMultiDimData p = setUp3D(false);

            // The first next succeeds, so the later failure comes from empty and not from the
            // iterator's start.
            IIterator i = p.createIterator();
            i.next();
            // empty invalidates open iterators, so a later next() throws BravozaRuntimeException.
            p.empty();

            // and now the iterator is also emptied
            try
            {
                // this should be an invalid call
                i.next();
                Assert.Fail("MultiDimIterator next should throw after par is empted!");
            }
            catch (BravozaRuntimeException)
            {
            }
        }

        /// <summary>
        /// Reading from the setUpFlushAllError state under the close policy returns 0 and sends one
        /// close-session message.
        /// </summary>
        [Test]
        public void testCloseFlushAllError_findDouble()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testCloseFlushAllError_findDouble");
            }
            // The cast to IDataView is used only to call getDouble through that interface.
            IDataView p = (IDataView)setUpFlushAllError();
            ITuple tuple = p.createTuple();
            tuple[0].Label = "two";
            tuple[1].Label = "dos";
            tuple[2].Label = "en";
            // The read fails on the pending flush, and 0 comes back instead of an exception.
            double ret = p.getDouble(tuple);
            Assert.AreEqual(0, ret, 0.01);
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /// <summary>
        /// Cardinality reports -1 in the failing flush state; the close-session message carries the
        /// data name and the mock's error text.
        /// </summary>
        [Test]
        public void testCloseFlushAllError_Cardinality()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testCloseFlushAllError_getCardinality");
            }
            // The setup helper is called inline; its result is used only for Cardinality.
            int card = setUpFlushAllError().Cardinality;
            Assert.AreEqual(-1, card);
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
            Assert.AreEqual(@"P: muhahahahahaha", m_MockCallBackSessionClose.m_Messages[0].Message);
        }

        /// <summary>
        /// Opening an iterator in the failing flush state also costs one close-session message.
        /// </summary>
        [Test]
        public void testCloseFlushAllError_getIterator()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testCloseFlushAllError_getIterator");
            }
            IDataView p = (IDataView)setUpFlushAllError();
            IIterator it = p.createIterator();
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        /// <summary>
        /// Checking validity reads the domain sets, so an armed error on T1 makes tupleValid return
        /// false and, under the ignore policy, log one message.
        /// </summary>
        [Test]
        public void testTupleValidError()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testTupleValidError");
            }
            IMultiDimData p = setUp3D(false);
            userIgnoreError();
            BaseTuple tup = (BaseTuple)p.createTuple();
            // Only the first element is set before the check.
            tup.internalGetElement(0).ElementNr = 4;
            // The error is armed on the set T1, not on the data P.
            m_MockSes.getMockData("T1").m_ErrorSetter.setDefaultError();
            Assert.False(p.tupleValid(tup));
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }

        /// <summary>
        /// Inserts into AltPar with a label new to T1 in each call. The new T1 labels wait in
        /// m_TempInserts, while the integer labels are counted in SubInt's m_RealInserts.
        /// </summary>
        [Test]
        public void testInsert()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testInsert");
            }
            // The 3-D domain sets are built before setUpMix as well.
            initDomainSets3D();
            IMultiDimData p = setUpMix();

            // get the buffer
            MultiDimView mdView = ((MultiDimAdmin)p).m_Main;
            // The buffer size is set before inserting.
            m_Session.m_Config.MaxBufferSize = 8192;
            // After the first insert the view holds a buffer.
            p.insert(new Bravoza.Tuple(78, "oink"), 19.0);
            Assert.NotNull(mdView.m_Buffer);
            p.insert(new Bravoza.Tuple(1, "hoei"), 16);
            BaseSet set = getBaseSet("T1");
            // Both new T1 labels are pending, one per insert.
            Assert.AreEqual(2, set.m_TempInserts.Count);
            BaseSet subint = getBaseSet("SubInt");
            // Each integer label lands in m_RealInserts, not m_TempInserts, so SubInt tracks its
            // inserts apart from T1.
            Assert.AreEqual(2, subint.m_RealInserts.Count);
        }

        /// <summary>
        /// getIndexDomain(i) returns the domain at position i: T0 and T2 for P, SubInt for AltPar's
        /// first position.
        /// </summary>
        [Test]
        public void testGetIndexDomain()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testGetIndexDomain");
            }

            IMultiDimData p = setUp3D(false);
            IMultiDimData mix = setUpMix();
            // Index 0 is the first dimension.
            ISetData set = p.getIndexDomain(0);
            Assert.AreEqual("T0", set.Name);
            ISetData t2 = p.getIndexDomain(2);
            Assert.AreEqual("T2", t2.Name);
            ISetData subint = mix.getIndexDomain(0);
            Assert.AreEqual("SubInt", subint.Name);
        }

        /// <summary>
        /// Writes 9×9×9 = 729 values to the 3-D mock "Par" by ordinal and flushes after each slice
        /// of the first index; every flush must return true.
        /// </summary>
        [Test]
        public void testFlushIB()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testFlushIB");
            }

            initDomainSets3D();
            // The mock is built by the constructor that takes a remote type and a dimension count;
            // the tuple below uses three positions to match the 3 passed here.
            m_MockSes.addData(new MockMultiDim(Session.RemoteDataType.rtMDDouble, 1, m_MockSes, @"Par", 3, false), m_RunThreadState);
            IMultiDimData p = m_Session.openMultiDim(@"Par");
            Assert.NotNull(p);

            ITuple tuple = p.createTuple();
            double value = 0;
            // Ordinals run from 1 to 9 in each position.
            for (int i = 1; i < 10; i++)
            {
                tuple[0].Ordinal = i;
                for (int j = 1; j < 10; j++)
                {
                    tuple[1].Ordinal = j;
                    for (int k = 1; k < 10; k++)
                    {
                        tuple[2].Ordinal = k;
                        // ++value numbers the writes 1, 2, 3 and so on, up to 729.
                        p.setValue(tuple, ++value);
                    }
                }

                // The flush is inside the outer loop, so each call carries one 81-value slice.
                Assert.True(p.flush());
            }
        }

        /// <summary>
        /// Writes 81 values to the 2-D mock "Par", resets the shared run state and starts a
        /// ThreadDelay on it, and checks that flush returns true. updateData then fills the list
        /// with exactly one data object.
        /// </summary>
        [Test]
        public void testFlushIBAll()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testFlushIBAll");
            }

            initDomainSets3D();
            userIgnoreError();
            // td shares m_RunThreadState with the mock registered below.
            ThreadDelay td = new ThreadDelay(m_RunThreadState, 5);
            m_MockSes.addData(new MockMultiDim(Session.RemoteDataType.rtMDDouble, 1, m_MockSes, @"Par", 2, false), m_RunThreadState);
            IMultiDimData p = m_Session.openMultiDim(@"Par");
            Assert.NotNull(p);

            ITuple tuple = p.createTuple();
            double value = 0;
            for (int i = 1; i < 10; i++)
            {
                tuple[0].Ordinal = i;
                for (int j = 1; j < 10; j++)
                {
                    tuple[1].Ordinal = j;
                    p.setValue(tuple, ++value);
                }
            }

            // The reset comes before td starts.
            m_RunThreadState.reset();
            td.start();
            Assert.True(p.flush());
            List<IData> datas = new List<IData>();
            // The list is filled by updateData; its count is checked next.
            m_Session.updateData(datas, -1);
            Assert.AreEqual(1, datas.Count);
        }

        [Test]
        public void testFlushIBFalseError()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testFlushIBFalseError");
            }

            initDomainSets3D();
            m_MockSes.addData(new MockMultiDim(Session.RemoteDataType.rtMDDouble, 1, m_MockSes, @"Par", 2, false), m_RunThreadState);
            IMultiDimData p = m_Session.openMultiDim(@"Par");
            Assert.NotNull(p);
            ITuple tuple = p.createTuple();
            // The first flush is called before any write and must return false, because there is
            // nothing to send.
            double value = 0;

            // delay first flush, it should fail without
            Assert.False(p.flush());

            // fill
            for (int i = 1; i < 3; i++)
            {
                // 2×2 = 4 values are written, at ordinals 1 and 2 in both positions.
                tuple[0].Ordinal = i;
                for (int j = 1; j < 3; j++)
                {
                    tuple[1].Ordinal = j;
                    p.setValue(tuple, ++value);
                }
            }

            // delay first flush and check again
            m_RunThreadState.reset();
            // td is created here but not started until after the timeout check below.
            ThreadDelay td = new ThreadDelay(m_RunThreadState, 1);
            // flush returns true even though the run state was just reset.
            Assert.True(p.flush());
            p.setValue(tuple, ++value);

            // wait for delay
            m_Session.Timeout = 5;
            // A second flush, behind the first one while td has not started, fails under the
            // 5-unit timeout with BravozaCommunicationException.
            try
            {
                // A second flush waits for the held-up one. With the short timeout that wait ends
                // in BravozaCommunicationException.
                p.flush();
                Assert.Fail("Expected a timeout because flib waits for the earlier delayed flib");
            }
            catch (BravozaCommunicationException)
            {
            }

            // join
            td.start();
            // td starts first and is then joined; an interruption while joining fails the test.
            try
            {
                td.join();
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                Assert.Fail();
            }

            // The timeout is raised back up before the flushes that must succeed.
            m_Session.Timeout = 100;

            // now take an empty flush
            m_Session.waitForFlushes();

            // modify domein
            tuple[0].add("new");
            // add("new") on the tuple's first element leaves one pending insert on T0.
            BaseSet t0 = getBaseSet("T0");
            Assert.AreEqual(1, t0.m_TempInserts.Count);
            MockBaseData mock = m_MockSes.getMockData("T0");
            // The T0 mock's flush count is taken before the write that uses the new label.
            int flushcount = mock.m_FlushCount;
            p.setValue(tuple, ++value);
            p.flush();
            // Flushing the data flushes the T0 mock exactly once, so the pending label is sent
            // along with the value.
            Assert.AreEqual(flushcount + 1, mock.m_FlushCount);
            p.close();
            t0.close();
        }

        /// <summary>
        /// NUnit fails the test if it runs longer than 1000 ms. Close is called with one buffered
        /// value after the shared run state has been reset, and the test passes if close returns
        /// within that limit.
        /// </summary>
        [Test]
        [Timeout(1000)]
        public void testflushIBinClose()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(@"testflushIBinClose");
            }

            initDomainSets3D();
            m_MockSes.addData(new MockMultiDim(Session.RemoteDataType.rtMDDouble, 1, m_MockSes, @"Par", 2, false), m_RunThreadState);
            IMultiDimData p = m_Session.openMultiDim(@"Par");
            Assert.NotNull(p);
            ITuple tuple = p.createTuple();
            tuple[0].Ordinal = 1;
            tuple[1].Ordinal = 1;
            // The single buffered value that close has to deal with.
            p.setValue(tuple, 7.14);

            // delay first flush
            m_RunThreadState.reset();

            // now close and check for timeout
            p.close();
            // activate runs after close has returned.
            m_RunThreadState.activate();
        }

        /// <summary>
        /// setValues with 100 values on the 2-D mock results in exactly one flush on that mock.
        /// </summary>
        [Test]
        public void testSetValuesSingleBlock()
        {
            initDomainSets3D();
            // The mock is kept as p so that its m_FlushCount can be read directly.
            MockMultiDim p = new MockMultiDim(Session.RemoteDataType.rtMDDouble, 1, m_MockSes, @"Par", 2, false);
            m_MockSes.addData(p, m_RunThreadState);
            IMultiDimData par = m_Session.openMultiDim(@"Par");
            Assert.IsNotNull(par);
            double[] values = new double[100];
            for (int i = 0; i < 100; i++)
            {
                values[i] = 1;
            }

            par.setValues(values);
            // One flush for the whole array.
            Assert.AreEqual(1, p.m_FlushCount);
            par.close();
        }

        /// <summary>
        /// 1000 doubles are accepted by P's setValues and reach the mock in four flushes;
        /// testSetValuesNrIncorrect and testSetValuesErrorAmount reject other counts.
        /// </summary>
        [Test]
        public void testSetDoubleValues()
        {
            IMultiDimData par = setUp3D(false);

            double[] values = new double[1000];
            for (int i = 0; i < 1000; i++)
            {
                values[i] = 1;
            }

            // The whole array goes in one call; the splitting into flushes happens inside
            // setValues.
            par.setValues(values);

            // expect 4 blocks: don't know where to split it
            Assert.AreEqual(4, m_MockSes.getMockData("P").m_FlushCount);

            par.close();
        }

        /// <summary>
        /// The int[] overload behaves like the double[] one: 1000 values, four flushes on P.
        /// </summary>
        [Test]
        public void testSetIntValues()
        {
            IMultiDimData par = setUp3D(false);

            int[] values = new int[1000];
            for (int i = 0; i < 1000; i++)
            {
                values[i] = 1;
            }

            par.setValues(values);

            // expect 4 blocks: don't know where to split it
            Assert.AreEqual(4, m_MockSes.getMockData("P").m_FlushCount);

            par.close();
        }

        /// <summary>
        /// A 1-element array has the wrong count for P and throws BravozaRuntimeException.
        /// </summary>
        [Test]
        public void testSetValuesNrIncorrect()
        {
            IMultiDimData par = setUp3D(false);

            // set a smaller array
            int[] values = new int[1];
            // Only BravozaRuntimeException is caught.
            try
            {
                par.setValues(values);
                Assert.Fail();
            }
            catch (BravozaRuntimeException)
            {
            }

            par.close();
        }

        /// <summary>
        /// setValues with a string array on double data throws BravozaInvalidUseException.
        /// </summary>
        [Test]
        public void testSetCharValues()
        {
            IMultiDimData par = setUp3D(false);

            //expect exception, since setValues with something else than doubles are not implemented
            string[] values = new string[1000];
            // Every entry is the same string; the type alone decides the outcome.
            for (int i = 0; i < 1000; i++)
            {
                values[i] = @"one";
            }

            // The rejection comes from the value type, not from the count of 1000, which P accepts
            // for numbers.
            try
            {
                par.setValues(values);
                Assert.Fail();
            }
            catch (BravozaInvalidUseException) { }

            par.close();
        }

        /// <summary>
        /// The same string-array setValues as testSetCharValues, with the same expected
        /// BravozaInvalidUseException.
        /// </summary>
        [Test]
        public void testSetStringValues()
        {
            IMultiDimData par = setUp3D(false);

            //expect exception, since setValues with something else than doubles are not implemented
            string[] values = new string[1000];
            for (int i = 0; i < 1000; i++)
            {
                values[i] = @"one";
            }

            // Only BravozaInvalidUseException is caught; the data is closed afterwards.
            try
            {
                par.setValues(values);
                Assert.Fail();
            }
            catch (BravozaInvalidUseException) { }

            par.close();
        }

        /// <summary>
        /// setValuesCMO takes an int array of 1000 values; the test passes if the call does not
        /// throw.
        /// </summary>
        [Test]
        public void testSetValuesCMO()
        {
            IMultiDimData par = setUp3D(false);

            int[] values = new int[1000];
            for (int i = 0; i < 1000; i++)
            {
                values[i] = 1;
            }

            // No assertion or close follows; teardown handles the session.
            par.setValuesCMO(values);
        }

        /// <summary>
        /// The test mixes writes on a filtered view with writes on the data under it, while the
        /// data's buffer is active. It passes if none of the calls throws.
        /// </summary>
        [Test]
        public void testSetValuesWithActiveBuffer()
        {
            // setup a regular multidim with buffer, view and tempdata
            IMultiDimData p = setUp3D(false);
            // The filter restricts dimension 0 to "one", so the view has two dimensions and takes
            // 2-label tuples.
            IFilter filter = p.createFilter();
            filter.restrict(0, "one");
            // The view is opened before the data's first write.
            IDataView view = p.openView(filter);
            // This write puts a value in the data's buffer before setValues on the view.
            p.setValue(new Bravoza.Tuple("one", "uno", "en"), 456);

            // call setValues on the view of the multidim
            int[] values = new int[100];
            for (int i = 0; i < 100; i++)
            {
                values[i] = 3;
            }

            // The view accepts 100 values as a full set.
            view.setValues(values);

            // set values on the multidim, which will flush the view, flush of d i are not correct
            p.setValue(new Bravoza.Tuple("one", "uno", "en"), 457);

            // do a setValue on the flushed part in the view and a setValues again, see if nothing went wrong
            view.setValue(new Bravoza.Tuple("uno", "en"), 0);
            // A single write on the view is followed by a second full setValues on the same view.
            view.setValues(values);

            // cleanup
            p.empty();
            // empty comes before close.
            p.close();
        }

        /// <summary>
        /// The buffer and transmit limits are set to 20 × 1000 = 20000 before P is opened. Then one
        /// single write is followed by a 1000-value setValues; the test passes if the sequence does
        /// not throw.
        /// </summary>
        [Test]
        public void testSetValuesTriggersFlush()
        {
            int arrSize = 1000;
            // The limits are set before setUp3D so that the data opens with them.
            m_Session.m_Config.MaxBufferSize = 20 * arrSize;
            m_Session.m_Config.MaxTransmitSize = 20 * arrSize;
            IMultiDimData par = setUp3D(false);

            double[] values = new double[arrSize];
            for (int i = 0; i < arrSize; i++)
            {
                values[i] = 10.1;
            }

            //setValue until flush is triggered by setValues
            par.setValue(new Bravoza.Tuple("two", "tres", "fyra"), 3.3);
            // This setValues call comes after the single buffered write.
            par.setValues(values);
        }

        /// <summary>
        /// With an error armed on the domain set T0, setValues on P throws a BravozaException.
        /// </summary>
        [Test]
        public void testSetValuesSetError()
        {
            int arrSize = 1000;
            m_Session.m_Config.MaxBufferSize = 20 * arrSize;
            m_Session.m_Config.MaxTransmitSize = 20 * arrSize;
            IMultiDimData par = setUp3D(false);

            double[] values = new double[arrSize];
            for (int i = 0; i < arrSize; i++)
            {
                values[i] = 10.1;
            }

            // The error is on T0, not on P.
            m_MockSes.getMockData("T0").m_ErrorSetter.setDefaultError();

            try
            {
                par.setValues(values);
                Assert.Fail(@"expected throw");
            }
            catch (BravozaException) { }
        }

        /// <summary>
        /// Limits of 20 × 729 = 14580; with an error armed on P, one setValue and then setValues
        /// must throw a BravozaException.
        /// </summary>
        [Test]
        public void testSetValuesFlushError()
        {
            // The array has 729 entries here.
            int arrSize = 729;
            m_Session.m_Config.MaxBufferSize = 20 * arrSize;
            m_Session.m_Config.MaxTransmitSize = 20 * arrSize;
            IMultiDimData par = setUp3D(false);

            double[] values = new double[arrSize];
            for (int i = 0; i < arrSize; i++)
            {
                values[i] = 10.1;
            }

            // The error is armed before the single setValue; that write only buffers and does not
            // throw, and any BravozaException from setValues passes the test.
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();

            //setValue until flush is triggered by setValues
            par.setValue(new Bravoza.Tuple("two", "tres", "fyra"), 3.3);
            // Only the setValues call is inside the try block.
            try
            {
                par.setValues(values);
                Assert.Fail(@"expected throw");
            }
            catch (BravozaException) { }
        }

        /// <summary>
        /// With a transmit limit of 6000, writes of 0, 1, 2, ... to one tuple keep growing the
        /// buffer's getCard until one write makes it shrink, which marks a flush. The test pins
        /// that point at write 248.
        /// </summary>
        [Test]
        public void testFlushMaxTransmit()
        {
            // due to a bug somewhere the data was sent to the session to early
            // this check verifies that the buffer works as planned

            m_Session.m_Config.MaxBufferSize = 32768;
            // The 32768 buffer limit is above the 6000 transmit limit.
            m_Session.m_Config.MaxTransmitSize = 6000;

            IMultiDimData par = setUp3D(false);
            ITuple input = par.createTuple();
            input[0].Label = "four";
            input[1].Label = "cuatro";
            input[2].Label = "fyra";

            // initially let the buffer know how to store a number by making par.getDouble store a zero
            par.setValue(input, 0);

            // now start adding to the buffer and check the moment a flush is initiated
            BufferBase buffer = ((MultiDimAdmin)par).m_Main.m_Buffer;
            // bufferSize holds the count from before the next write.
            int bufferSize = buffer.getCard();
            int nInputs = 1;
            // nInputs starts at 1, because write 0 happened above.
            for (; nInputs < 300; nInputs++)
            {
                par.setValue(input, nInputs);
                var newBufferSize = buffer.getCard();
                // The loop stops at the first write after which the count drops. If it never
                // drops, the loop ends at 300 and the assert below fails.
                if (newBufferSize < bufferSize)
                {
                    break;
                }

                bufferSize = buffer.getCard();
            }

            // The flush must start on write 248.
            Assert.AreEqual(248, nInputs);
        }

        /// <summary>
        /// Opens a filtered view, inserts and closes it, then opens a new view with the same filter
        /// and inserts again; the test passes if neither insert throws.
        /// </summary>
        [Test]
        public void testMultipleViews()
        {
            // The filter restricts dimension 0 to "one", so the view takes 2-label tuples.
            IMultiDimData p = setUp3D(false);
            IFilter filter = p.createFilter();
            filter.restrict(0, "one");

            // open a dv, put data in buffer and close
            IDataView dv1 = p.openView(filter);
            // The view's insert goes through the data's buffer.
            dv1.insert(new Bravoza.Tuple("uno", "en"), 981);
            dv1.close();

            // open again and see if buffer still works
            IDataView dv2 = p.openView(filter);
            // The second view repeats the same insert after the first view was closed.
            dv2.insert(new Bravoza.Tuple("uno", "en"), 981);
            dv2.close();
        }

        /// <summary>
        /// Restricting dimension 2 to an empty subset of T2 gives a view with no cells, and
        /// setValues with an empty array must succeed on it.
        /// </summary>
        [Test]
        public void testSetValuesEmptyDomain()
        {
            // 'normal domain'
            IMultiDimData p = setUp3D(false);

            // empty domain
            m_MockSes.addData(new MockSet(m_MockSes, "EmptySubSet", "T2", false, Session.RemoteDataType.rtSubSet), m_RunThreadState);
            // The empty subset is registered as a subset of "T2" and opened as a set.
            ISetData emptyDomain = m_Session.openSet("EmptySubSet");

            // view on p using the empty domain as filter
            IFilter filter = p.createFilter();
            // restrict takes the set itself here, where other tests pass a label.
            filter.restrict(2, emptyDomain);
            IDataView view = p.openView(filter);
            // The filter is closed right after opening the view, and the view is still used below.
            filter.close();

            //setvalues using an empty array
            double[] values = new double[0];
            // A zero-length array matches the empty view and is accepted.
            view.setValues(values);
        }

        /// <summary>
        /// On P, setValues rejects both a 0-length and a 10-length array with a BravozaException.
        /// </summary>
        [Test]
        public void testSetValuesErrorAmount()
        {
            IMultiDimData p = setUp3D(false);

            // Each wrong count gets its own try block, so the test checks both separately.
            try
            {
                // set smaller array
                double[] values = new double[0];
                p.setValues(values);
                Assert.Fail(@"expected an exception");
            }
            catch (BravozaException) { }

            // 10 values are also the wrong count for P.
            try
            {
                // set bigger array
                double[] values = new double[] { 0.0, 1.1, 1.2, 1.3, 1.4, 1.5, 1.6, 1.7, 1.8, 1.9 };
                p.setValues(values);
                Assert.Fail(@"expected an exception");
            }
            catch (BravozaException) { }
            p.close();
        }
    }
}
