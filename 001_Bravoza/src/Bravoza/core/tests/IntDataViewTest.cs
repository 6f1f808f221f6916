/*
 * Tests a two-dimensional integer-valued data object opened as MultiDimAdmin from a mock session:
 * reads by labels or element numbers, buffered writes, inserts, emptying, bulk setValues, and
 * read-only handling. Many tests run the same failure under three error policies. Under the
 * default policy a BravozaException is thrown. userCloseSessionOnError makes the failure be
 * reported to the session-close callback instead. userIgnoreError records it in m_MockCB with the
 * source name as a prefix, and the call returns. Failures come either from invalid use (wrong
 * value type, read-only writes, bad arguments) or from the mock's error setter, which makes later
 * mock calls fail.
 */
using System;
using NUnit.Framework;
using Bravoza.core.tests;
using rapi4net;
namespace Bravoza.core.tests
{
	[TestFixture]
	class IntDataViewTest : UnitBaseTest
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		[SetUp]
		public void setUp()
		{
			setUpTest();
		}
		[TearDown]
		public void tearDown()
		{
			tearDownTest();
		}
		/// <summary>
		/// Opens writable data; the overload below chooses read-only.
		/// </summary>
		private MultiDimAdmin setUp2D()
		{
			return setUp2D(false);
		}
		/// <summary>
		/// Loads the domain sets, registers an integer mock "P" and returns it as MultiDimAdmin so
		/// tests can inspect m_Main and m_IndexDomains.
		/// </summary>
		private MultiDimAdmin setUp2D(bool readOnly)
		{
			initDomainSets3D();
			m_MockSes.addData(getMockIntData2D("P", readOnly), m_RunThreadState);
			return (MultiDimAdmin)m_Session.openMultiDim("P");
		}
		[Test]
		public void testValueRenumber()
		{
			IMultiDimData data = setUp2D();
			data.setValue(new Bravoza.Tuple(new object[] { "two", "dos" }), -999);
			try
			{
				// flushAll pushes buffered writes to the mock; an InternalException here fails the
				// test, since the test is only concerned with the flush succeeding.
				m_Session.flushAll(true, -1);
			}
			catch (InternalException e)
			{
				Assert.Fail("This is not what this test is about!");
			}
		}
		[Test]
		public void testErrorFind()
		{
			MultiDimAdmin data = setUp2D();
			ITuple tuple = data.createTuple();
			tuple[0].Label = "two";
			tuple[1].Label = "dos";
			try
			{
				// Asking for double or string values from integer data is invalid use, not a mock
				// failure.
				data.getDouble(tuple);
				Assert.Fail("expected a throw because of wrong value type!");
			}
			catch (BravozaInvalidUseException e)
			{
				//expected
			}
			try
			{
				data.getString(tuple);
				Assert.Fail("expected a throw because of wrong value type!");
			}
			catch (BravozaInvalidUseException e)
			{
				//expected
			}
			// From here on the mock reports an error, so getInt throws the general
			// BravozaException.
			m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
			try
			{
				tuple[0].Label = "two";
				tuple[1].Label = "dos";
				data.getInt(tuple);
				Assert.Fail("expected a throw because of the error!");
			}
			catch (BravozaException e)
			{
				//expected
			}
			data.close();
		}
		[Test]
		public void testErrorOpenIterator()
		{
			MultiDimAdmin data = setUp2D();
			m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
			try
			{
				data.createIterator();
				Assert.Fail("expected a throw because of the error!");
			}
			catch (BravozaException e)
			{
				//expected
			}
			data.close();
		}
		[Test]
		public void testErrorCard()
		{
			MultiDimAdmin data = setUp2D();
			m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
			try
			{
				// Reading Cardinality calls the mock, so it surfaces the injected error.
				int tip = data.Cardinality;
				Assert.Fail("expected a throw because of the error!");
			}
			catch (BravozaException e)
			{
				//expected
			}
			data.close();
		}
		[Test]
		public void testCloseErrorFind()
		{
			// Under the close-session policy nothing is thrown; exactly one message reaches the
			// close callback.
			userCloseSessionOnError();
			MultiDimAdmin data = setUp2D();
			ITuple tuple = data.createTuple();
			// A string read on integer data with a fresh tuple is the failing call here.
			data.getString(tuple);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		[Test]
		public void testThrowErrorFind()
		{
			MultiDimAdmin data = setUp2D();
			ITuple tuple = data.createTuple();
			try
			{
				data.getString(tuple);
				Assert.Fail("expected throw");
			}
			catch (BravozaInvalidUseException e)
			{
			}
		}
		[Test]
		public void testIgnoreErrorFind()
		{
			// The ignore policy keeps the message; its text is prefixed with the data name "P".
			userIgnoreError();
			MultiDimAdmin data = setUp2D();
			ITuple tuple = data.createTuple();
			data.getString(tuple);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("P: Cannot cast from 'int' to 'String'.", m_MockCB.m_Messages[0].Message);
		}
		[Test]
		public void testCloseErrorEmpty()
		{
			userCloseSessionOnError();
			bool readOnly = true;
			MultiDimAdmin data = setUp2D(readOnly);
			// Emptying read-only data is rejected as a write attempt.
			data.empty();
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		[Test]
		public void testThrowErrorEmpty()
		{
			bool readOnly = true;
			MultiDimAdmin data = setUp2D(readOnly);
			try
			{
				data.empty();
				Assert.Fail("expected throw");
			}
			catch (BravozaInvalidUseException e)
			{
			}
		}
		[Test]
		public void testIgnoreErrorEmpty()
		{
			userIgnoreError();
			bool readOnly = true;
			MultiDimAdmin data = setUp2D(readOnly);
			data.empty();
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("P: Write attempt on read only data.", m_MockCB.m_Messages[0].Message);
		}
		[Test]
		public void testCloseErrorCard()
		{
			userCloseSessionOnError();
			bool readOnly = true;
			MultiDimAdmin data = setUp2D(readOnly);
			m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
			int tip = data.Cardinality;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		[Test]
		public void testThrowErrorCard()
		{
			bool readOnly = true;
			MultiDimAdmin data = setUp2D(readOnly);
			m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
			try
			{
				int tip = data.Cardinality;
				Assert.Fail("expected throw");
			}
			catch (BravozaException e)
			{
			}
		}
		[Test]
		public void testIgnoreErrorCard()
		{
			userIgnoreError();
			bool readOnly = true;
			MultiDimAdmin data = setUp2D(readOnly);
			m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
			int tip = data.Cardinality;
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("P: muhahahahahaha", m_MockCB.m_Messages[0].Message);
		}
		[Test]
		public void testCloseErrorIterator()
		{
			userCloseSessionOnError();
			bool readOnly = true;
			MultiDimAdmin data = setUp2D(readOnly);
			// createIterator rejects the argument -10 and reports it through the active error
			// policy.
			data.createIterator(-10);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		[Test]
		public void testThrowErrorIterator()
		{
			bool readOnly = true;
			MultiDimAdmin data = setUp2D(readOnly);
			try
			{
				data.createIterator(-10);
				Assert.Fail("expected throw");
			}
			catch (BravozaInvalidUseException e)
			{
			}
		}
		[Test]
		public void testIgnoreErrorIterator()
		{
			userIgnoreError();
			bool readOnly = true;
			MultiDimAdmin data = setUp2D(readOnly);
			data.createIterator(-10);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		[Test]
		public void testCloseErrorInit()
		{
			userCloseSessionOnError();
			initDomainSets3D();
			bool readOnly = false;
			m_MockSes.addData(getMockData3D("P", readOnly), m_RunThreadState);
			m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
			// The error is injected before openData, so it occurs while the data is being set up;
			// under the ignore policy the message is prefixed with "Session" instead of the data
			// name.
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
			catch (BravozaException e)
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
			IData ms = m_Session.openData("P");
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("Session: muhahahahahaha", m_MockCB.m_Messages[0].Message);
		}
		[Test]
		public void testConstruction()
		{
			MultiDimAdmin data = setUp2D();
			// The opened data reports two dimensions, multi-dimensional type and integer values,
			// matching the mock.
			Assert.AreEqual(2, data.Dimension);
			Assert.AreEqual(DataType.tMultiDimensional, data.DataType);
			Assert.AreEqual(ValueType.vtInteger, data.ValueType);
			data.close();
		}
		[Test]
		public void testGetIterator()
		{
			MultiDimAdmin data = setUp2D();
			data.createIterator().close();
			data.close();
		}
		[Test]
		public void testGetCard()
		{
			MultiDimAdmin data = setUp2D();
			int card = data.Cardinality;
			// The mock reports a cardinality of 42.
			Assert.AreEqual(42, card);
			data.close();
		}
		[Test]
		public void testConvenient()
		{
			MultiDimAdmin data = setUp2D();
			// The tuple ("four", "seis") reads 0 and ("six", "ocho") reads 3 in the mock data.
			int tryit = data.getInt(new Bravoza.Tuple(new object[] { "four", "seis" }));
			Assert.AreEqual(tryit, 0);
			tryit = data.getInt(new Bravoza.Tuple(new object[] { "six", "ocho" }));
			Assert.AreEqual(3, tryit);
			// The write goes into an IntBuffer on m_Main, holding element numbers and values, and
			// is not checked against the mock.
			data.setValue(new Bravoza.Tuple(new object[] { "four", "seis" }), 8);
			Assert.NotNull(data.m_Main.m_Buffer);
			IntBuffer buf = (IntBuffer)data.m_Main.m_Buffer;
			Assert.IsNotEmpty(buf.m_ElementNumbers);
			Assert.IsNotEmpty(buf.m_Values);
			data.close();
		}
		[Test]
		public void testFind()
		{
			MultiDimAdmin data = setUp2D();
			int retval;
			ITuple tuple = data.createTuple();
			Element e0 = (Element)tuple[0];
			Element e1 = (Element)tuple[1];
			// Element numbers can be set directly instead of labels: (2,2) reads 9, (6,0) reads 0
			// and (1,6) reads 8.
			e0.ElementNr = 2;
			e1.ElementNr = 2;
			retval = data.getInt(tuple);
			Assert.AreEqual(9, retval);
			e0.ElementNr = 6;
			e1.ElementNr = 0;
			retval = data.getInt(tuple);
			Assert.AreEqual(0, retval);
			e0.ElementNr = 1;
			e1.ElementNr = 6;
			retval = data.getInt(tuple);
			Assert.AreEqual(8, retval);
			tuple[0].Label = "four";
			tuple[1].Label = "seis";
			retval = data.getInt(tuple);
			Assert.AreEqual(0, retval);
			tuple[0].Label = "six";
			tuple[1].Label = "ocho";
			retval = data.getInt(tuple);
			Assert.AreEqual(3, retval);
			data.close();
		}
		[Test]
		public void testCreateTuple()
		{
			MultiDimAdmin data = setUp2D();
			ITuple tuple = data.createTuple();
			Assert.AreEqual(data.Dimension, tuple.Dimension);
			// Each element of a created tuple belongs to the index domain of its dimension.
			Assert.AreEqual(data.m_IndexDomains[0], ((Element)tuple[0]).getSet());
			Assert.AreEqual(data.m_IndexDomains[1], ((Element)tuple[1]).getSet());
			tuple.close();
			data.close();
		}
		[Test]
		public void testInvalidTuple()
		{
			MultiDimAdmin data = setUp2D();
			ITuple tuple = data.createTuple();
			userIgnoreError();
			// A fresh tuple has no elements set, so the write is reported once under the ignore
			// policy.
			data.setValue(tuple, 78);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			tuple.close();
			data.close();
		}
		[Test]
		public void testWrite()
		{
			MultiDimAdmin data = setUp2D();
			ITuple tuple = data.createTuple();
			((Element)tuple[0]).ElementNr = 2;
			((Element)tuple[1]).ElementNr = 3;
			// Writing through element numbers also fills the buffer's element-number and value
			// arrays.
			int value = 5;
			data.setValue(tuple, value);
			Assert.NotNull(data.m_Main.m_Buffer);
			IntBuffer buf = (IntBuffer)data.m_Main.m_Buffer;
			Assert.NotNull(buf);
			Assert.IsNotEmpty(buf.m_ElementNumbers);
			Assert.IsNotEmpty(buf.m_Values);
			data.close();
		}
		[Test]
		public void testEmpty()
		{
			MultiDimAdmin data = setUp2D();
			ITuple tuple = data.createTuple();
			tuple[0].Label = "one";
			tuple[1].Label = "seis";
			// The cell ("one", "seis") holds a nonzero value before emptying.
			int value = data.getInt(tuple);
			Assert.False(value == 0);
			tuple[1].Label = "ocho";
			data.setValue(tuple, 3);
			// The iterator is opened and advanced before empty so that the test can check it is
			// invalidated.
			IIterator i = data.createIterator();
			i.next();
			data.empty();
			value = data.getInt(tuple);
			Assert.AreEqual(0, value);
			// After empty the buffer is either dropped or holds no entries, and the earlier
			// buffered write no longer shows in reads.
			Assert.True(data.m_Main.m_Buffer == null || data.m_Main.m_Buffer.getCard() == 0);
			try
			{
				i.next();
				Assert.Fail("MultiDimIterator next should throw after par is emptied!");
			}
			catch (BravozaRuntimeException e)
			{
			}
		}
		[Test]
		public void testCloseFlushAllError_find()
		{
			MultiDimAdmin data = setUp2D();
			ITuple tuple = data.createTuple();
			tuple[0].Label = "two";
			tuple[1].Label = "tres";
			// A buffered write is pending when the mock error is injected.
			data.setValue(tuple, 3);
			Assert.NotNull(data.m_Main.m_Buffer);
			m_MockSes.getMockData("P").m_ErrorSetter.setDefaultError();
			userCloseSessionOnError();
			// Under the close-session policy the failing read returns 0 and raises one close
			// message.
			int value = data.getInt(tuple);
			Assert.AreEqual(0, value);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		[Test]
		public void testReadOnly()
		{
			MultiDimAdmin data = setUp2D(true);
			ITuple tuple = data.createTuple();
			((Element)tuple[0]).ElementNr = 3;
			((Element)tuple[1]).ElementNr = 6;
			// Reading operations on read-only data must raise no messages.
			data.getInt(tuple);
			int card = data.Cardinality;
			int d = data.Dimension;
			IIterator it = data.createIterator();
			String s = data.Name;
			DataType dt = data.DataType;
			ValueType vt = data.ValueType;
			bool b = data.tupleCompatible(tuple);
			b = data.tupleValid(tuple);
			Assert.IsEmpty(m_MockCB.m_Messages);
			try
			{
				data.setValue(tuple, 9);
				Assert.Fail("expected a throw because data is not writable");
			}
			catch (BravozaInvalidUseException e)
			{
				//expected!
			}
			// The buffer size is set before inserting.
			m_Session.m_Config.MaxBufferSize = 8192;
			BaseSet s0 = getBaseSet("T0");
			Assert.IsEmpty(s0.m_TempInserts);
			try
			{
				data.insert(new Bravoza.Tuple(new object[] { "No", "Dont" }), 9);
				Assert.Fail("expected a throw because data is not writable");
			}
			catch (BravozaInvalidUseException e)
			{
				//expected!
			}
			// A rejected insert must not leave temporary labels in the domain set T0.
			Assert.IsEmpty(s0.m_TempInserts);
			userIgnoreError();
			// Under the ignore policy the rejected write is reported once and the data stays
			// usable.
			data.setValue(tuple, 9);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			tuple[1].Label = "siete";
			int retVal = data.getInt(tuple);
			// Cardinality is still 42, so the rejected write changed nothing.
			Assert.AreEqual(2, retVal);
			card = data.Cardinality;
			Assert.AreEqual(42, card);
		}
		[Test]
		public void testInsert()
		{
			MultiDimAdmin data = setUp2D(false);
			m_Session.m_Config.MaxBufferSize = 8192;
			BaseSet s0 = getBaseSet("T0");
			BaseSet s1 = getBaseSet("T1");
			// Inserting a tuple with new labels adds one temporary insert to each domain set and
			// buffers the value.
			data.insert(new Bravoza.Tuple(new object[] { "hey", "new!" }), 78);
			Assert.NotNull(data.m_Main.m_Buffer);
			Assert.AreEqual(1, s0.m_TempInserts.Count);
			Assert.AreEqual(1, s1.m_TempInserts.Count);
			try
			{
				// A double value is rejected on integer data before anything is inserted.
				data.insert(new Bravoza.Tuple(new object[] { "whats", "this?" }), 7.8);
				Assert.Fail("expected a throw because data is not double typed!!");
			}
			catch (BravozaInvalidUseException e)
			{
			}
		}
		[Test]
		public void testSetDoubleValues()
		{
			IMultiDimData data = setUp2D();
			double[] vals = new double[100];
			for (int i = 0; i < 100; i++)
			{
				vals[i] = 1.0;
			}
			try
			{
				((IDataView)data).setValues(vals);
				Assert.Fail();
			}
			catch (BravozaInvalidUseException e)
			{
				//ok!
			}
			data.close();
		}
		[Test]
		public void testSetIntValues()
		{
			IMultiDimData data = setUp2D();
			int[] vals = new int[100];
			for (int i = 0; i < 100; i++)
			{
				vals[i] = 1;
			}
			((IDataView)data).setValues(vals);
			// An integer array is accepted and sent to the mock in exactly one flush.
			Assert.AreEqual(1, (m_MockSes.getMockData("P")).m_FlushCount);
			data.close();
		}
		[Test]
		public void testSetStringValues()
		{
			IMultiDimData data = setUp2D();
			String[] vals = new String[100];
			for (int i = 0; i < 100; i++)
			{
				vals[i] = "one";
			}
			try
			{
				((IDataView)data).setValues(vals);
				Assert.Fail();
			}
			catch (BravozaInvalidUseException e)
			{
				//ok!
			}
			data.close();
		}
	} // TestClass
}
