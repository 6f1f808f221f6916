/*
 * Tests scalar data views. A filter restricts every dimension of a mock multidim to one label, and
 * openView on that filter is expected to give an IScalarDataView holding one value. Tests write
 * and read that value in three ways: the view's scalar properties and setValue, tuple calls on
 * IDataView using zero-dimension tuples, and iterators. They also check value type, cardinality
 * and dimension, and which exceptions wrong types or wrong array sizes raise. Most tests go
 * through setUp3D and getScalarView; the rest open 2D mocks of element, string or int values and
 * build their own two-label filter.
 */
using System;
using NUnit.Framework;
using NUnit.Framework.Constraints;
using Bravoza;
using log4net;

namespace Bravoza.core.tests
{
    [NUnit.Framework.TestFixture]
    internal class ScalarViewTest : UnitBaseTest
    {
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

        private MultiDimAdmin setUp3D()
        {
            // Loads the 3D domain sets, registers a 3D mock named P and opens it. Several tests
            // close the returned admin at their end.
            initDomainSets3D();
            m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);

            return (MultiDimAdmin)this.m_Session.openMultiDim("P");
        }

        private IScalarDataView getScalarView(IMultiDimData admin)
        {
            // Restricts dimension 0 to "one", dimension 1 to "dos", and dimension 2 to "tre" when
            // a third dimension exists. The assertion expects the resulting view to be scalar. The
            // filter is closed as soon as the view is open, and the view is still used afterwards.
            IFilter filter = admin.createFilter();
            filter.restrict(0, "one");
            filter.restrict(1, "dos");
            if (admin.Dimension > 2) filter.restrict(2, "tre");
            IDataView view = admin.openView(filter);
            filter.close();

            Assert.True(view is IScalarDataView);
            return (IScalarDataView)view;
        }

        [Test]
        public void testScalarFunc()
        {
            MultiDimAdmin m = this.setUp3D();
            IScalarDataView dview = this.getScalarView(m);

            // The scalar view reports the double value type of the 3D mock, cardinality 1,
            // dimension 0 and DataType tScalar.
            Assert.AreEqual(ValueType.vtDouble, dview.ValueType);
            Assert.AreEqual(1, dview.Cardinality);
            Assert.AreEqual(0, dview.Dimension);
            Assert.AreEqual(DataType.tScalar, dview.DataType);

            dview.close();
        }

        [Test]
        public void testViewFunc()
        {
            MultiDimAdmin m = this.setUp3D();
            IScalarDataView dview = this.getScalarView(m);

            // A tuple created by the view is both compatible and valid for it. A tuple from the
            // full multidim is not compatible. After empty() the cardinality drops from 1 to 0,
            // and flush() returns false.
            ITuple tup = dview.createTuple();
            Assert.IsNotNull(tup);
            Assert.True(dview.tupleCompatible(tup));
            Assert.True(dview.tupleValid(tup));

            ITuple tup1 = m.createTuple();
            Assert.False(dview.tupleCompatible(tup1));

            int card = dview.Cardinality;
            Assert.AreEqual(1, card);
            dview.empty();
            Assert.AreEqual(0, dview.Cardinality);
            Assert.False(dview.flush());

            Assert.AreEqual(0, dview.Dimension);
        }

        [Test]
        public void testZeroTuple()
        {
        }

        [Test]
        public void testIterator()
        {
            // The iterator yields exactly one value, 3.0, and the next call to next() returns
            // false; after reset it yields that value again. Tuples from the iterator, whether
            // created or taken from Tuple, have dimension 0. tupleValid rejects a tuple from the
            // multidim.
            MultiDimAdmin m = this.setUp3D();
            IIterator it = this.getScalarView(m).createIterator();
            Assert.IsNotNull(it);
            Assert.True(it.next());
            double d = it.Double;
            Assert.AreEqual(3.0, d, 0.1);
            Assert.False(it.next());
            it.reset();
            it.next();
            ITuple tup = it.createTuple();
            Assert.IsNotNull(tup);
            Assert.AreEqual(0, tup.Dimension);
            it.getTuple(tup);
            tup = it.Tuple;
            Assert.IsNotNull(tup);
            Assert.AreEqual(0, tup.Dimension);
            Assert.True(it.tupleValid(tup));
            ITuple tup1 = m.createTuple();
            Assert.False(it.tupleValid(tup1));

            it.close();
            m.close();
        }

        [Test]
        public void testSetValues()
        {
            // ok and dvals each hold one entry, matching the single cell. wrong holds two entries
            // and is expected to be refused, and so is a string array for this double view. After
            // both refusals the value is still 3.5, so a refused call leaves the stored value
            // unchanged.
            int[] ok = new int[1]; ok[0] = 3;
            int[] wrong = new int[2];
            double[] dvals = new double[1]; dvals[0] = 3.5;
            string[] svals = new string[1]; svals[0] = "one";

            IMultiDimData mo = this.setUp3D();

            IScalarDataView view = this.getScalarView(mo);

            view.setValues(ok);
            double d = view.Double;
            Assert.AreEqual(3.0, d);

            view.setValues(dvals);
            d = view.Double;
            Assert.AreEqual(3.5, d);

            try
            {
                // String values are refused for a double view and give BravozaInvalidUseException.
                view.setValues(svals);
                Assert.Fail();
            }
            catch (BravozaInvalidUseException)
            {
            }
            try
            {
                view.setValues(wrong);
                Assert.Fail();
            }
            catch (BravozaInvalidUseException)
            {
            }
            d = view.Double;
            Assert.AreEqual(3.5, d);

            // Opens four 2D mocks: element values over Integers, element values over S0, int
            // values and string values. Each accepts the array type that matches it without
            // throwing.
            m_MockSes.addData(this.getMockElementData2D("ieP", false, "Integers"), m_RunThreadState);
            IMultiDimData mie = m_Session.openMultiDim("ieP");
            m_MockSes.addData(this.getMockElementData2D("seP", false, "S0"), m_RunThreadState);
            IMultiDimData med = m_Session.openMultiDim("seP");
            m_MockSes.addData(this.getMockIntData2D("iP", false), m_RunThreadState);
            IMultiDimData mid = m_Session.openMultiDim("iP");
            m_MockSes.addData(this.getMockStringData2D("sP", false), m_RunThreadState);
            IMultiDimData mdd = m_Session.openMultiDim("sP");

            //Element type from integer data set
            this.getScalarView(mie).setValues(ok);
            //Element type from symbolic data set
            this.getScalarView(med).setValues(svals);
            //Integer type
            this.getScalarView(mid).setValues(ok);
            //Symbolic type
            this.getScalarView(mdd).setValues(svals);
        }

        [Test]
        public void testSetValuesCMO()
        {
            // Follows testSetValues but uses setValuesCMO. Single-entry int and double arrays are
            // stored. The string array and the two-entry array throw BravozaInvalidUseException,
            // and the last good value, 3.5, is kept.
            int[] ok = new int[1]; ok[0] = 3;
            int[] wrong = new int[2];
            double[] dvals = new double[1]; dvals[0] = 3.5;
            string[] svals = new string[1]; svals[0] = "one";

            IMultiDimData mo = this.setUp3D();
            IScalarDataView view = this.getScalarView(mo);

            view.setValuesCMO(ok);
            double d = view.Double;
            Assert.AreEqual(3.0, d);

            view.setValuesCMO(dvals);
            d = view.Double;
            Assert.AreEqual(3.5, d);

            try
            {
                view.setValuesCMO(svals);
                Assert.Fail();
            }
            catch (BravozaInvalidUseException)
            {
            }
            try
            {
                view.setValuesCMO(wrong);
                Assert.Fail();
            }
            catch (BravozaInvalidUseException)
            {
            }
            d = view.Double;
            Assert.AreEqual(3.5, d);
        }

        [Test]
        public void testDoubleFunc()
        {
            MultiDimAdmin m = this.setUp3D();
            IDataView dview = this.getScalarView(m);
            IScalarDataView myView = (IScalarDataView)dview;

            // Storing 0.0 gives cardinality 0 and storing 3.9 gives 1, so a zero value does not
            // count as an entry. The int 8 reads back as 8.0. A non-numeric string throws
            // BravozaInvalidUseException.
            myView.setValue(0.0);
            Assert.AreEqual(0.0, myView.Double, 0.01);
            Assert.AreEqual(0, myView.Cardinality);
            myView.setValue(3.9);
            Assert.AreEqual(3.9, myView.Double, 0.01);
            Assert.AreEqual(1, myView.Cardinality);
            myView.setValue(8);
            double d = myView.Double;
            Assert.AreEqual(8.0, d);

            try
            {
                myView.setValue("onehunderedandeighty");
                Assert.Fail();
            }
            catch (BravozaInvalidUseException)
            { }

            // Tuple calls on IDataView all reach the same single cell. A fresh Bravoza.Tuple and
            // the view's own tuple are interchangeable: 8.7 written through one reads back through
            // the other. insert and setValue also change what myView.Double returns.
            ITuple tup = dview.createTuple();
            dview.setValue(tup, 5.0);
            d = dview.getDouble(tup);
            Assert.AreEqual(5.0, d, 0.01);
            dview.setValue(new Bravoza.Tuple(), 8.7);
            d = dview.getDouble(tup);
            Assert.AreEqual(8.7, d, 0.01);
            dview.insert(new Bravoza.Tuple(), 7.8);
            d = dview.getDouble(new Bravoza.Tuple());
            Assert.AreEqual(7.8, d, 0.01);

            dview.insert(new Bravoza.Tuple(), 5);
            Assert.AreEqual(5.0, myView.Double, 0.01);
            dview.setValue(tup, 11);
            Assert.AreEqual(11.0, myView.Double, 0.01);

            // The iterator reads the current value, 11.0. After setValue(88.8), a reset followed
            // by next shows the new value.
            IIterator it = dview.createIterator();
            Assert.IsNotNull(it);
            Assert.True(it.next());
            d = it.Double;
            Assert.AreEqual(11.0, d, 0.1);
            myView.setValue(88.8);
            it.reset();
            it.next();
            Assert.AreEqual(88.8, it.Double, 0.1);

            m.close();
        }

        [Test]
        public void testElementFunc()
        {
            // In this test P is a 2D mock whose values are elements of T2, so restricting its two
            // dimensions gives a scalar view.
            this.initDomainSets3D();
            this.m_MockSes.addData(getMockElementData2D("P", false, "T2"), m_RunThreadState);

            IMultiDimData m = this.m_Session.openMultiDim("P");
            IFilter filter = m.createFilter();
            filter.restrict(0, "one");
            filter.restrict(1, "dos");
            IDataView dview = m.openView(filter);
            Assert.True(dview is IScalarDataView);

            IScalarDataView sview = (IScalarDataView)dview;

            // createElementValue gives an element to label and then store. The stored value reads
            // back both as an element with that label and as the label string.
            IElement el = sview.createElementValue();
            Assert.IsNotNull(el);
            el.Label = "fyra";
            sview.setValue(el);
            IElement nel = sview.Element;
            Assert.AreEqual("fyra", nel.Label);
            string sValue = sview.String;
            Assert.AreEqual("fyra", sValue);

            el = dview.createElementValue();
            ITuple tup = dview.createTuple();

            dview.setValue(tup, "nio");
            nel = dview.getElement(tup);
            Assert.AreEqual("nio", nel.Label);
            el.Label = "sju";
            dview.setValue(new Bravoza.Tuple(), el);
            nel = dview.getElement(new Bravoza.Tuple());
            Assert.AreEqual("sju", nel.Label);
            el.Label = "fem";
            dview.insert(new Bravoza.Tuple(), el);
            sValue = dview.getString(tup);
            Assert.AreEqual("fem", sValue);
            // With false as the third argument, inserting "onehunderedandeighty" throws
            // BravozaRuntimeException. With true, "tjugoett" is accepted and reads back as the
            // string value.
            try
            {
                dview.insert(new Bravoza.Tuple(), "onehunderedandeighty", false);
                Assert.Fail();
            }
            catch (BravozaRuntimeException)
            {
            }
            dview.insert(new Bravoza.Tuple(), "tjugoett", true);
            sValue = dview.getString(new Bravoza.Tuple());
            Assert.AreEqual("tjugoett", sValue);

            el.Label = "tvao";
            dview.setValue(tup, el);
            Assert.AreEqual("tvao", sview.String);
            dview.setValue(new Bravoza.Tuple(), "tio");
            Assert.AreEqual("tio", sview.Element.Label);

            IIterator it = dview.createIterator();
            it.next();
            nel = it.Element;
            Assert.AreEqual("tio", nel.Label);
            sValue = it.String;
            Assert.AreEqual("tio", sValue);

            // Closes P and registers Pint, whose element values come from SubInt. The filter built
            // for P is reused to open a view on Pint and is closed only at the end of the test.
            m.close();
            this.initInt1D(false);
            this.m_MockSes.addData(this.getMockElementData2D("Pint", false, "SubInt"), m_RunThreadState);
            IMultiDimData m2 = this.m_Session.openMultiDim("Pint");
            dview = m2.openView(filter);
            Assert.True(dview is IScalarDataView);

            sview = (IScalarDataView)dview;

            el = sview.createElementValue();
            Assert.IsNotNull(el);
            // For this integer-backed element type, values are written and read as integers:
            // through IntLabel on elements, and through Int and getInt on the view.
            el.IntLabel = 6;
            sview.setValue(el);
            int iValue = sview.Int;
            Assert.AreEqual(6, iValue);

            el = dview.createElementValue();

            dview.setValue(tup, 4);
            iValue = dview.getInt(tup);
            Assert.AreEqual(4, iValue);
            dview.setValue(new Bravoza.Tuple(), 2);
            iValue = dview.getInt(new Bravoza.Tuple());
            Assert.AreEqual(2, iValue);
            // The flag rule above also holds for integers: 180 with false throws
            // BravozaRuntimeException, while 18 with true is stored and reads back through the
            // view and through an iterator.
            try
            {
                dview.insert(new Bravoza.Tuple(), 180, false);
                Assert.Fail();
            }
            catch (BravozaRuntimeException)
            {
            }
            dview.insert(new Bravoza.Tuple(), 18, true);

            Assert.AreEqual(18, sview.Element.IntLabel);

            it = dview.createIterator();
            it.next();
            nel = it.Element;
            Assert.AreEqual(18, nel.IntLabel);
            iValue = it.Int;
            Assert.AreEqual(18, iValue);

            m2.close();

            filter.close();
        }

        [Test]
        public void testStringFunc()
        {
            // Uses a string-valued 2D mock. The scalar view is used through IScalarData for direct
            // access and through IDataView for tuple calls, and the two share the same value.
            this.initDomainSets3D();
            this.m_MockSes.addData(getMockStringData2D("P", false), m_RunThreadState);

            IMultiDimData m = this.m_Session.openMultiDim("P");
            IFilter filter = m.createFilter();
            filter.restrict(0, "one");
            filter.restrict(1, "dos");
            IDataView dview = m.openView(filter);
            Assert.True(dview is IScalarDataView);

            IScalarData sview = (IScalarDataView)dview;

            sview.setValue("random");
            string s = sview.String;
            Assert.AreEqual("random", s);

            ITuple tup = dview.createTuple();

            dview.setValue(tup, "default");
            s = dview.getString(tup);
            Assert.AreEqual("default", s);
            dview.setValue(new Bravoza.Tuple(), "welcome");
            s = dview.getString(new Bravoza.Tuple());
            Assert.AreEqual("welcome", s);

            // The iterator sees "welcome" first. After an insert through a fresh tuple, reset and
            // next show the new string.
            IIterator it = dview.createIterator();
            it.next();
            Assert.AreEqual("welcome", it.String);
            dview.insert(new Bravoza.Tuple(), "onehunderdandeighty");
            it.reset();
            it.next();
            Assert.AreEqual("onehunderdandeighty", it.String);

            m.close();
        }

        [Test]
        public void testIntFunc()
        {
            // Uses the pattern of testStringFunc with int values: 89 set directly, 117 and 100 set
            // through tuples, then 180 inserted and seen by the iterator after a reset.
            this.initDomainSets3D();
            this.m_MockSes.addData(getMockIntData2D("P", false), m_RunThreadState);

            IMultiDimData m = this.m_Session.openMultiDim("P");
            IFilter filter = m.createFilter();
            filter.restrict(0, "one");
            filter.restrict(1, "dos");
            IDataView dview = m.openView(filter);
            Assert.True(dview is IScalarDataView);

            IScalarData sview = (IScalarDataView)dview;

            sview.setValue(89);
            int i = sview.Int;
            Assert.AreEqual(89, i);

            ITuple tup = dview.createTuple();

            dview.setValue(tup, 117);
            i = dview.getInt(tup);
            Assert.AreEqual(117, i);
            dview.setValue(new Bravoza.Tuple(), 100);
            i = dview.getInt(new Bravoza.Tuple());
            Assert.AreEqual(100, i);

            IIterator it = dview.createIterator();
            it.next();
            Assert.AreEqual(100, it.Int);
            dview.insert(new Bravoza.Tuple(), 180);
            it.reset();
            it.next();
            Assert.AreEqual(180, it.Int);

            m.close();
        }

        [Test]
        public void ScalarViewCreateElement()
        {
            this.initDomainSets3D();
            this.m_MockSes.addData(getMockElementData2D("P", false, "T2"), m_RunThreadState);

            IMultiDimData m = this.m_Session.openMultiDim("P");
            IFilter filter = m.createFilter();
            filter.restrict(0, "one");
            filter.restrict(1, "dos");
            IDataView dview = m.openView(filter);
            Assert.True(dview is IScalarDataView);

            IScalarDataView sview = (IScalarDataView)dview;

            // createElementValue is expected to return an element whether it is called through
            // IDataView, IScalarDataView or IScalarData on the same view.
            IScalarData gen = sview;

            Assert.IsNotNull(dview.createElementValue());
            Assert.IsNotNull(sview.createElementValue());
            Assert.IsNotNull(gen.createElementValue());

            m.close();
        }
    }
}
