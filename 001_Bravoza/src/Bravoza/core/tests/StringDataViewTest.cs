/*
 * Exercises a two-dimensional string-valued multidim named "P", which setUp2D adds to m_MockSes
 * and opens through m_Session. The error tests trigger failures in two ways: by calling
 * m_ErrorSetter.setDefaultError, or by misuse such as a wrong value type, a negative iterator
 * argument or a write on read-only data. They expect one of three outcomes: an exception when no
 * error mode is set, one message in m_MockCB after userIgnoreError, or one message in
 * m_MockCallBackSessionClose after userCloseSessionOnError. The remaining tests cover reads by
 * element number and by label, writes that fill the StringBuffer held in m_Main, tuple
 * compatibility against the index domains, inserts into the domain sets, and bulk setValues with
 * its flush count.
 */
using System;
using Bravoza;
using NUnit.Framework;
using log4net;

namespace Bravoza.core.tests
{
    /// <summary>
    /// Members such as m_Session, m_MockSes, m_MockCB, m_MockCallBackSessionClose and the init
    /// helpers are not declared here and come from UnitBaseTest.
    /// </summary>
    [TestFixture]
    class StringDataViewTest : UnitBaseTest
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [SetUp]
        public void setUp()
        {
            // NUnit runs this before every test, so each test starts from the state setUpTest
            // builds and not from a previous test's data.
            setUpTest();
        }

        [TearDown]
        public void tearDown()
        {
            // This runs after every test, even when an assertion fails, and several tests below
            // end without closing their multidim.
            tearDownTest();
        }

        /// <summary>
        /// creates a multidim on a mock data (is no reference so only this connection is valid!!!)
        /// </summary>
        /// <returns>a not null valid multidim</returns>
        private MultiDimAdmin setUp2D(bool readOnly)
        {
            // The domain sets must exist before "P" is added and opened, since the data is indexed
            // over them (T0 and T1, per testReadOnly).
            initDomainSets3D();

            m_MockSes.addData(getMockStringData2D("P", readOnly), m_RunThreadState);
            // The cast to MultiDimAdmin lets the tests inspect internals such as m_Main.m_Buffer
            // and m_IndexDomains.
            return ((MultiDimAdmin)m_Session.openMultiDim("P"));
        }

        private MultiDimAdmin setUp2D()
        {
            // By default the data is writable; only the read-only error tests and testReadOnly
            // pass true.
            return setUp2D(false);
        }

        /*************  TESTING THROW or COMPLETE ERRORS ****************/

        [Test]
        public void testErrorFind()
        {
            MultiDimAdmin mdata = setUp2D();

            Bravoza.ITuple tup = mdata.createTuple();
            // The labels "two" and "dos" address a position that getString accepts once the error
            // is set, so the first two failures come only from the wrong accessor type.
            tup[0].Label = "two";
            tup[1].Label = "dos";

            try
            {
                // Even with no error mode chosen, asking a string multidim for a double is
                // rejected as BravozaInvalidUseException.
                mdata.getDouble(tup);
                Assert.Fail("expected a throw because this is not a double par!");
            }
            catch (BravozaInvalidUseException)
            {
            }
            try
            {
                mdata.getElement(tup);
                Assert.Fail("expected a throw because this is not a element par!");
            }
            catch (BravozaInvalidUseException)
            {
            }

            // After setDefaultError, the next access to "P" fails, and the test catches the
            // broader BravozaException, not the invalid-use type.
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            try
            {
                mdata.getString(tup);
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            {
            }
            mdata.close();
        }

        [Test]
        public void testErrorOpenIterator()
        {
            MultiDimAdmin mdata = setUp2D();

            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            try
            {
                // Here the injected error surfaces when the iterator is created, before any
                // iteration.
                mdata.createIterator();
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            {
            }
            mdata.close();
        }

        [Test]
        public void testErrorCard()
        {
            MultiDimAdmin mdata = setUp2D();

            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            try
            {
                // Reading the Cardinality property is enough to reach the data and hit the
                // injected error.
                int card = mdata.Cardinality;
                Assert.Fail("expected a throw because of the error!");
            }
            catch (BravozaException)
            {
            }
            mdata.close();
        }

        [Test]
        public void testCloseErrorFind()
        {
            // The close-session mode is chosen before setUp2D, so it is already in force when "P"
            // is opened.
            userCloseSessionOnError();
            MultiDimAdmin mdata = setUp2D();

            Bravoza.ITuple tup = mdata.createTuple();

            // A fresh tuple with no elements set, read as int from string data, reports the error
            // instead of throwing in this mode. testIgnoreErrorFind shows its text.
            mdata.getInt(tup);

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testThrowErrorFind()
        {
            MultiDimAdmin mdata = setUp2D();

            Bravoza.ITuple tup = mdata.createTuple();

            try
            {
                // Without userIgnoreError or userCloseSessionOnError, the same call throws.
                mdata.getInt(tup);
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException)
            {
            }
        }

        [Test]
        public void testIgnoreErrorFind()
        {
            userIgnoreError();
            MultiDimAdmin mdata = setUp2D();

            Bravoza.ITuple tup = mdata.createTuple();

            mdata.getInt(tup);

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            // Messages take the form "<data name>: <text>", here the cast from the stored string
            // type to the requested int.
            Assert.AreEqual("P: Cannot cast from 'string' to 'int'.", m_MockCB.m_Messages[0].Message);
        }

        [Test]
        public void testCloseErrorEmpty()
        {
            userCloseSessionOnError();
            bool readOnly = true;
            // Read-only data turns the following empty(), which is a write, into an invalid use.
            MultiDimAdmin mdata = setUp2D(readOnly);

            mdata.empty();

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testThrowErrorEmpty()
        {
            bool readOnly = true;
            MultiDimAdmin mdata = setUp2D(readOnly);

            try
            {
                mdata.empty();
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException)
            {
            }
        }

        [Test]
        public void testIgnoreErrorEmpty()
        {
            userIgnoreError();
            bool readOnly = true;
            MultiDimAdmin mdata = setUp2D(readOnly);

            mdata.empty();

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            // The same read-only violation, reported once through m_MockCB.
            Assert.AreEqual("P: Write attempt on read only data.", m_MockCB.m_Messages[0].Message);
        }

        [Test]
        public void testCloseErrorCard()
        {
            userCloseSessionOnError();
            bool readOnly = true;
            MultiDimAdmin mdata = setUp2D(readOnly);

            // The failure here comes from setDefaultError, not from read-only access; testReadOnly
            // shows that Cardinality works on read-only data.
            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();

            int card = mdata.Cardinality;

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testThrowErrorCard()
        {
            bool readOnly = true;
            MultiDimAdmin mdata = setUp2D(readOnly);

            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
            try
            {
                int card = mdata.Cardinality;
                Assert.Fail("expected throw");
            }
            catch (BravozaException)
            {
            }
        }

        [Test]
        public void testIgnoreErrorCard()
        {
            userIgnoreError();
            bool readOnly = true;
            MultiDimAdmin mdata = setUp2D(readOnly);

            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();

            int card = mdata.Cardinality;

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }

        [Test]
        public void testCloseErrorIterator()
        {
            userCloseSessionOnError();
            bool readOnly = true;
            MultiDimAdmin mdata = setUp2D(readOnly);

            // A negative argument to createIterator counts as invalid use. In close-session mode
            // it gives one message and no exception.
            mdata.createIterator(-10);

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testThrowErrorIterator()
        {
            bool readOnly = true;
            MultiDimAdmin mdata = setUp2D(readOnly);

            try
            {
                mdata.createIterator(-10);
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException)
            {
            }
        }

        [Test]
        public void testIgnoreErrorIterator()
        {
            userIgnoreError();
            bool readOnly = true;
            MultiDimAdmin mdata = setUp2D(readOnly);

            mdata.createIterator(-10);

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
        }

        [Test]
        public void testCloseErrorInit()
        {
            userCloseSessionOnError();
            initDomainSets3D();

            bool readOnly = false;
            // This group uses getMockData3D instead of the string data and opens it with openData,
            // so the injected error is hit while the data is opened.
            m_MockSes.addData(getMockData3D("P", readOnly), m_RunThreadState);

            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();

            // In close-session mode, opening does not throw even though the data carries the
            // injected error.
            m_Session.openData("P");

            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testThrowErrorInit()
        {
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

        [Test]
        public void testIgnoreErrorInit()
        {
            userIgnoreError();
            initDomainSets3D();

            bool readOnly = false;
            m_MockSes.addData(getMockData3D("P", readOnly), m_RunThreadState);

            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();

   
            // In ignore mode the open also completes, leaving one message behind.
            m_Session.openData("P");

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            // The message is attributed to "Session", not to the data name "P".
            Assert.AreEqual("Session: muhahahahahaha", m_MockCB.m_Messages[0].Message);
        }


        /*************  TESTING THE FUNCTIONS ****************/

        /*************  CONSTRUCTION ****************/

        [Test]
        public void testConstruction()
        {
            MultiDimAdmin mdata = setUp2D();

            // The data opened by setUp2D reports two dimensions, the multidimensional data type
            // and the string value type.
            Assert.AreEqual(2, mdata.Dimension);
            Assert.AreEqual(DataType.tMultiDimensional, mdata.DataType);
            Assert.AreEqual(ValueType.vtString, mdata.ValueType);

            mdata.close();
        }

        [Test]
        public void testGetIterator()
        {
            MultiDimAdmin mdata = setUp2D();
            // The iterator is closed before its data.
            mdata.createIterator().close();
            mdata.close();
        }
        [Test]
        public void testGetCard()
        {
            MultiDimAdmin mdata = setUp2D();

            int card = mdata.Cardinality;
            // This expected count also appears after the rejected write in testReadOnly.
            Assert.AreEqual(42, card);

            mdata.close();
        }

        [Test]
        public void testFind()
        {
            MultiDimAdmin mdata = setUp2D();

            string value;
            Bravoza.ITuple tup = mdata.createTuple();
            Element element1 = (Element)tup[0];
            Element element2 = (Element)tup[1];

            // Element numbers and labels address the same positions. Here element numbers 2 and 2
            // read "cab".
            element1.ElementNr = 2;
            element2.ElementNr = 2;
            value = mdata.getString(tup);
            Assert.AreEqual("cab", value);


            element1.ElementNr = 5;
            element2.ElementNr = 2;
            value = mdata.getString(tup);
            // A position with no stored value reads as an empty string, not as an error. Element
            // numbers 5 and 2 give "".
            Assert.AreEqual("", value);


            element1.ElementNr = 1;
            element2.ElementNr = 6;
            value = mdata.getString(tup);
            Assert.AreEqual("art", value);


            // Switching to labels on the same tuple works. ("four","seis") is empty, while
            // ("six","ocho") reads "nod".
            tup[0].Label = "four";
            tup[1].Label = "seis";
            value = mdata.getString(tup);
            Assert.AreEqual("", value);
 
            
            tup[0].Label = "six";
            tup[1].Label = "ocho";
            value = mdata.getString(tup);
            Assert.AreEqual("nod", value);  

            mdata.close();
        }

        [Test]
        public void testConvenient()
        {
            MultiDimAdmin mdata = setUp2D();

            string value;

            // A Tuple built only from labels, with no sets attached, is accepted by getString and
            // gives the same results as the label-set tuple in testFind.
            value = mdata.getString(new Bravoza.Tuple("four", "seis"));
            Assert.AreEqual("", value);

            value = mdata.getString(new Bravoza.Tuple("six", "ocho"));
            Assert.AreEqual("nod", value);

            // setValue does not write through to "P" at once. It leaves a StringBuffer in m_Main
            // holding element numbers and values.
            mdata.setValue(new Bravoza.Tuple("two", "tres"), "zoo");

            Assert.NotNull(mdata.m_Main.m_Buffer);
            StringBuffer buffer = (StringBuffer)mdata.m_Main.m_Buffer;
            Assert.NotNull(buffer);

            CollectionAssert.IsNotEmpty(buffer.m_ElementNumbers);
            CollectionAssert.IsNotEmpty(buffer.m_Values);

            mdata.close();
        }

        [Test]
        public void testCreateTuple()
        {
            MultiDimAdmin mdata = setUp2D();

            Bravoza.ITuple tup = mdata.createTuple();

            Assert.AreEqual(mdata.Dimension, tup.Dimension);
            // The tuple's elements must be bound to the data's own index domain sets.
            Assert.AreEqual(mdata.m_IndexDomains[0], ((Element)tup[0]).getSet()); // same reference!
            Assert.AreEqual(mdata.m_IndexDomains[1], ((Element)tup[1]).getSet()); // same reference!

            tup.close();
            mdata.close();
        }

        [Test]
        public void testWrite()
        {
            MultiDimAdmin mdata = setUp2D();

            Bravoza.ITuple tup = mdata.createTuple();
            ((Element)tup[0]).ElementNr = 2;
            ((Element)tup[1]).ElementNr = 3;

            // Writing at element numbers (2,3) buffers the value in the same way as the
            // label-based write in testConvenient.
            mdata.setValue(tup, "zoo");

            Assert.NotNull(mdata.m_Main.m_Buffer);
            StringBuffer buffer = (StringBuffer)mdata.m_Main.m_Buffer;
            Assert.NotNull(buffer);

            CollectionAssert.IsNotEmpty(buffer.m_ElementNumbers);
            CollectionAssert.IsNotEmpty(buffer.m_Values);

            tup.close();
            mdata.close();
        }

        [Test]
        public void testTupleValidCompatible()
        {
            // This test uses initSparse3D instead of initDomainSets3D, and userIgnoreError is set
            // first so the failing setValue is recorded instead of thrown.
            initSparse3D();
            userIgnoreError();
            m_MockSes.addData(getMockStringData2D("P", false), m_RunThreadState);
            IMultiDimData data = m_Session.openMultiDim("P");
            Bravoza.ITuple tup = data.createTuple();

            bool valid = data.tupleCompatible(tup);
            Assert.AreEqual(true, valid);
            // The fresh tuple passes tupleCompatible, but writing through it with no elements set
            // still yields exactly one message.
            data.setValue(tup, "error");
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            ((Element)tup[0]).ElementNr = 3;
            ((Element)tup[1]).ElementNr = 6;
            // tupleValid is stricter than tupleCompatible: element numbers (3,6) fit the domains'
            // types but are rejected as a position.
            valid = data.tupleValid(tup);
            Assert.AreEqual(false, valid);
            tup.close();

            BaseSet[] sets = new BaseSet[3];
            sets[0] = (BaseSet)m_Session.openSet("T0");
            sets[1] = (BaseSet)m_Session.openSet("T1");
            sets[2] = (BaseSet)m_Session.openSet("T2");
            // A three-dimensional tuple cannot match two-dimensional data.
            Tuple tup1 = new Tuple(m_Session, 3, sets);

            bool compatible = data.tupleCompatible(tup1);
            Assert.AreEqual(false, compatible);
            tup1.close();

            //Only with a subset of domains.
            BaseSet[] sets1 = new BaseSet[2];
            sets1[0] = (BaseSet)m_Session.openSet("T0");
            sets1[1] = (BaseSet)m_Session.openSet("S1");
            // A tuple over T0 and S1 is still compatible, as the comment above says for a subset
            // of domains.
            Tuple tup2 = new Tuple(m_Session, 2, sets1);

            compatible = data.tupleCompatible(tup2);
            Assert.AreEqual(true, compatible);

            tup2[0].Label = "three";
            tup2[1].Label = "seis";
            
            // Labels "three" and "seis" in these sets do not form a valid position for "P".
            compatible = data.tupleValid(tup2);
            Assert.False(compatible);
            tup2.close();

            //For the aphe flavour duplication.
            BaseSet[] sets2 = new BaseSet[2];
            sets2[0] = (BaseSet)m_Session.openSet("T0");
            sets2[1] = (BaseSet)m_Session.openSet("T0");
            Tuple tup3 = new Tuple(m_Session, 2, sets2);
            // Using T0 for both dimensions makes the tuple incompatible.
            Assert.False(data.tupleCompatible(tup3));

            data.close();
        }

        [Test]
        public void testCloseFlushAllError_find()
        {
            MultiDimAdmin mdata = setUp2D();

            Bravoza.ITuple tup = mdata.createTuple();
            tup[0].Label = "two";
            tup[1].Label = "dos";

            // The write leaves a pending buffer, so the later getString has to flush it before
            // reading.
            mdata.setValue(tup, "Buffer creation");

            Assert.NotNull(mdata.m_Main.m_Buffer);

            m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();

            userCloseSessionOnError();
            //this will first call flushbuffer then unlock!!!
            mdata.getString(tup);

            // The flush and the read hit the injected error together, yet exactly one close
            // message is expected.
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
        }

        [Test]
        public void testReadOnly()
        {
            // read only data2d with domain T0,T1
            MultiDimAdmin mdata = setUp2D(true);

            Bravoza.ITuple tup = mdata.createTuple();
            ((Element)tup[0]).ElementNr = 3;
            ((Element)tup[1]).ElementNr = 6;
            // find, card, createIterator as is not locking data(!)

            mdata.getString(tup);
            // None of these reads or queries may report anything on read-only data, as the IsEmpty
            // check after them asserts.
            int card = mdata.Cardinality;
            int dim = mdata.Dimension;
            mdata.createIterator();
            string name = mdata.Name;
            DataType datatype = mdata.DataType;
            ValueType val = mdata.ValueType;
            mdata.tupleCompatible(tup);
            mdata.tupleValid(tup);

            CollectionAssert.IsEmpty(m_MockCB.m_Messages);

            // write on readonly
            try
            {
                // With no error mode set, a write on read-only data throws.
                mdata.setValue(tup, "zoo");
                Assert.Fail("expected a throw because data is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }

            // insert on readonly the following set is bound to data2d
            m_Session.m_Config.MaxBufferSize = 8192;

            BaseSet setT = getBaseSet("T0");
            // T0's m_TempInserts starts empty, so it can be compared after the rejected insert.
            CollectionAssert.IsEmpty(setT.m_TempInserts);

            try
            {
                mdata.insert(new Bravoza.Tuple("No", "Dont"), "write");
                Assert.Fail("expected a throw because data is not writable");
            }
            catch (BravozaInvalidUseException)
            {
            }

            // The rejected insert must not leave labels "No" or "Dont" queued in the domain set.
            CollectionAssert.IsEmpty(setT.m_TempInserts);  // no temp inserts

            // From here on, errors go to m_MockCB instead of throwing.
            userIgnoreError();

            // write on readonly!
            mdata.setValue(tup, "zoo");

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual("P: Write attempt on read only data.", m_MockCB.m_Messages[0].Message);

            tup[1].Label = "siete";
            string val2 = mdata.getString(tup);
            // Changing only the second label to "siete" reads "dip", showing that the ignored
            // write changed nothing.
            Assert.AreEqual("dip", val2);  // remains unchanged

            card = mdata.Cardinality;
            Assert.AreEqual(42, card);   // remains unchanged
        }


        [Test]
        public void testInsert()
        {
            MultiDimAdmin mdata = setUp2D();
            // As in testReadOnly, MaxBufferSize is set before insert.
            m_Session.m_Config.MaxBufferSize = 8192;

            BaseSet setT = getBaseSet("T0");
            BaseSet setTT = getBaseSet("T1");

            // Inserting with new labels "hey" and "new" queues one temporary insert in each of T0
            // and T1 and creates the write buffer.
            mdata.insert(new Bravoza.Tuple("hey", "new"), "inserted");

            Assert.NotNull(mdata.m_Main.m_Buffer);

            Assert.AreEqual(1, setT.m_TempInserts.Count);
            Assert.AreEqual(1, setTT.m_TempInserts.Count);

            try
            {
                // Inserting a double into string data is rejected as invalid use.
                mdata.insert(new Bravoza.Tuple("whats", "this?"), 7.8);
                Assert.Fail("expected a throw because data is not double typed!!");
            }
            catch (BravozaInvalidUseException)
            {
            }
        }

        /// <summary>
        /// Computes the number of flushes expected for the 100 strings written by
        /// testSetStringValues.
        /// </summary>
        private int nrStringBlocks2D(Session ses)
        {
            // every element <- 12 byte, every string <- 26
            int blocksize = ses.getConfig().MaxTransmitSize / 38;

            // (99 / blocksize) + 1 equals 100 divided by blocksize, rounded up. With a blocksize
            // of 50 it gives 99/50 + 1 = 2, and with a blocksize of 100 it gives 0 + 1 = 1.
            return (99 / blocksize) + 1;
        }

        [Test]
        public void testSetDoubleValues()
        {
            IMultiDimData data = setUp2D();

            double[] values = new double[100];
            for (int i = 0; i < 100; i++)
            {
                values[i] = 1.0;
            }

            try
            {
                // String data rejects a double array as a whole, with no error mode set.
                data.setValues(values);
                Assert.Fail();
            }
            catch (BravozaInvalidUseException)
            {
            }

            data.close();
        }


        [Test]
        public void testSetIntValues()
        {
            IMultiDimData data = setUp2D();

            int[] values = new int[100];
            for (int i = 0; i < 100; i++)
            {
                values[i] = 1;
            }

            try
            {
                // The int overload is rejected the same way.
                data.setValues(values);
                Assert.Fail();
            }
            catch (BravozaInvalidUseException)
            {
            }

            data.close();
        }


        [Test]
        public void testSetStringValues()
        {
            IMultiDimData data = setUp2D();

            string[] values = new string[100];
            for (int i = 0; i < 100; i++)
            {
                values[i] = "one";
            }

            // All 100 strings go through the buffer, which flushes in blocks sized from
            // MaxTransmitSize.
            data.setValues(values);

            // m_FlushCount on "P" must equal the block count from nrStringBlocks2D, so changing
            // the transmit size or the per-entry size changes this expectation.
            Assert.AreEqual(nrStringBlocks2D(m_Session), m_MockSes.getMockData("P").m_FlushCount);

            data.close();
        }
    }
}
