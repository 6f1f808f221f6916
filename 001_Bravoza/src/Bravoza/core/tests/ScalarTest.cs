/*
 * Tests the scalar wrappers that a session returns. Each test registers a MockScalar by name with
 * the mock session, opens it through m_Session.openScalar, and checks the wrapper's type, value,
 * cardinality and change handling. Writes go through setValue or the typed properties. Edits made
 * directly on the mock's m_Value show up only after onChanged(-1). The error tests pick a mode
 * before the failure: userCloseSessionOnError routes errors to m_MockCallBackSessionClose,
 * userIgnoreError records them in m_MockCB, and with neither the call throws.
 */
using System;

using log4net;
using NUnit.Framework;

namespace Bravoza.core.tests {
	/// <summary>
	/// Derives from UnitBaseTest, which supplies everything used here without a declaration: the
	/// mock session m_MockSes, the session under test m_Session, the m_RunThreadState passed to
	/// every addData, the two message callbacks, and set initializers such as initSparse1D and
	/// initInt1D.
	/// </summary>
	[TestFixture]
	class ScalarTest : UnitBaseTest {
		/// <summary>
		/// Scalar opened under the name "testscalar" by the create helpers and by the element error
		/// tests. Each test assigns it before use.
		/// </summary>
		private IScalarData m_scalar;
		
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		[SetUp]
		public void setUp() {
			// Runs the base fixture setup before every test. Assertions such as the empty m_MockCB
			// checks in the read-only tests assume each test starts from its own state.
			setUpTest();
		}
		
		[TearDown]
		public void tearDown() {
			tearDownTest();
		}
		
		[Test]
		public void testAll() {
			// Registers a writable double scalar named Y holding 5.7. The last argument is the
			// read-only flag; the RO tests pass true there.
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 5.7, false), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("Y");
			// ToString shows a double as name, colon and bare value. Strings are shown in double
			// quotes and string elements in single quotes.
			Assert.AreEqual("Y: 5.7", test.ToString());
			DoubleScalar ds = (DoubleScalar)test;
			Assert.NotNull(ds);
			Assert.AreEqual(ValueType.vtDouble, test.ValueType);
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(0, test.Dimension);
			Assert.AreEqual(DataType.tScalar, test.DataType);
			
			// Writing 0.0 makes the scalar empty, so cardinality drops from 1 to 0. A zero value
			// counts as no value.
			test.setValue(0.0);
			m_MockSes.setChanged("Y");
			Assert.AreEqual(0.0, test.Double, 0.01);
			Assert.AreEqual(0, test.Cardinality);
			
			((MockScalar)m_MockSes.getMockData("Y")).m_Value.dval = 8.9;
			// The mock's stored value was changed behind the wrapper's back. onChanged(-1) makes
			// the wrapper pick up 8.9, and cardinality returns to 1 because the value is nonzero
			// again.
			ds.onChanged(-1);
			Double val = test.Double;
			Assert.AreEqual(8.9, val);
			Assert.AreEqual(1, test.Cardinality);

			test.Double = 9.2;
			Assert.AreEqual(9.2, test.Double);
			
			// An int written to a double scalar is accepted and widened, so 8 reads back as 8.0.
			// The opposite direction, reading Int from a double scalar, fails in testErrorGetInt.
			test.setValue(8);
			val = test.Double;
			Assert.AreEqual(8.0, val);
			
			test.setValue(5.0);
			val = test.Double;
			Assert.AreEqual(5.0, val);
			
			// Writing back the same value and then an int is checked only for not failing; no
			// assertion follows.
			test.setValue(val);
			test.setValue(5);
			
			test.close();
		}
		
		[Test]
		public void testScalarDoubleRO() {
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 5.7, true), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("Y");
			Assert.AreEqual("Y: 5.7", test.ToString());
			
			// From here on errors are recorded in m_MockCB instead of being thrown, so the
			// rejected writes below can be counted.
			userIgnoreError();
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(0, test.Dimension);
			Assert.AreEqual("Y", test.Name);
			Assert.AreEqual(5.7, test.Double);
			Assert.AreEqual(DataType.tScalar, test.DataType);
			Assert.AreEqual(ValueType.vtDouble, test.ValueType);
			
			Assert.IsEmpty(m_MockCB.m_Messages);
			// empty() counts as a write. On read-only data it records one message and leaves the
			// value alone.
			test.empty();
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("Y: Write attempt on read only data.", m_MockCB.m_Messages[0].Message);
			
			// Each rejected write adds exactly one message, so the count goes from 1 to 2.
			test.setValue(0.0);
			Assert.AreEqual(2, m_MockCB.m_Messages.Count);
			
			test.close();
		}

		[Test]
		public void testStringElementScalar() {
			// Sets up the set T0 that supplies the labels for the element scalar below. Its two
			// flags are false in every call in this file.
			initSparse1D(false, false);
			
			// The int 10 is an element number within range T0, not a plain integer. The wrapper
			// therefore shows the label 'ten' and behaves as a string element.
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 10, "T0", false), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("Y");
			Assert.AreEqual("Y: 'ten'", test.ToString());

			String setVal = "six";
			int val = 8;
			// A string-element scalar refuses integer reads and integer writes with
			// BravozaInvalidUseException. The message names both types.
			try {
				val = test.Int;
				Assert.Fail();
			} catch(BravozaInvalidUseException e) {
				Assert.AreEqual("Y: Cannot cast from 'string element' to 'int'.", e.Message);
			}
			try {
				test.setValue(val);
				Assert.Fail();
			} catch(BravozaInvalidUseException e) {
				Assert.AreEqual("Y: Cannot cast from 'int' to 'string element'.", e.Message);
			}
			
			// Writing a string looks it up as a label. Reading String afterwards gives the label
			// back, not a number.
			test.setValue(setVal);
			setVal = "b";
			setVal = test.String;
			
			Assert.AreEqual("six", setVal);
			(test.createElementValue()).add(setVal);
		}

		[Test]
		public void testIntElementScalar() {
			initInt1D(false);
			
			// SubInt is an integer set. The stored element number 1073741828 shows up as the
			// integer label 6 in ToString.
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 1073741828, "SubInt", false), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("Y");
			Assert.AreEqual("Y: 6", test.ToString());

			String setVal = "six";
			int val = 8;
			// This mirrors the string-element test: an integer-element scalar refuses String reads
			// and writes.
			try {
				setVal = test.String;
				Assert.Fail();
			} catch(BravozaInvalidUseException e) {
				Assert.AreEqual("Y: Cannot cast from 'integer element' to 'String'.", e.Message);
			}
			try {
				test.setValue(setVal);
				Assert.Fail();
			} catch(BravozaInvalidUseException e) {
				Assert.AreEqual("Y: Cannot cast from 'String' to 'integer element'.", e.Message);
			}
			
			// An int written to an integer-element scalar is taken as an integer label, and Int
			// reads 8 back.
			test.setValue(val);
			val = 77;
			val = test.Int;
			
			Assert.AreEqual(8, val);
			(test.createElementValue()).add(val);
		}

		[Test]
		public void testAllElement() {
			initSparse1D(false, false);
			
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 10, "T0", false), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("Y");
			Assert.AreEqual("Y: 'ten'", test.ToString());
			// The cast confirms that a scalar over a string range is an ElementScalar, with value
			// type vtElement.
			ElementScalar ds = (ElementScalar)test;
			Assert.NotNull(ds);
			Assert.AreEqual(ValueType.vtElement, test.ValueType);
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(0, test.Dimension);
			Assert.AreEqual(DataType.tScalar, test.DataType);
			
			// An element taken from the scalar and then cleared writes as element number 0 with
			// cardinality 0. This is how an element scalar is emptied.
			IElement el = test.createElementValue();
			el.setEmpty();
			test.setValue(el);
			Assert.AreEqual(0, ((BaseElement)test.Element).ElementNr);
			Assert.AreEqual(0, test.Cardinality);
			
			((MockScalar)m_MockSes.getMockData("Y")).m_Value.ival = 8;
			// After 8 is put straight into the mock's ival, onChanged reloads the element, giving
			// ElementNr 8 and cardinality 1.
			ds.onChanged(-1);
			Assert.AreEqual(8, ((BaseElement)test.Element).ElementNr);
			Assert.AreEqual(1, test.Cardinality);

			// Assigning the Element property resolves the label through T0, so 'twelve' gives
			// element number 12.
			el.Label = "twelve";
			ds.Element = el;
			Assert.AreEqual(12, ((BaseElement)test.Element).ElementNr);
			
			// The String setter resolves labels the same way, so 'eight' gives element number 8.
			ds.String = "eight";
			Assert.AreEqual(8, ((BaseElement)test.Element).ElementNr);

			test.empty();
			Assert.AreEqual(0, test.Cardinality);

			el.Label = "eight";
			test.setValue(el);
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(8, ((BaseElement)test.Element).ElementNr);

			el.setEmpty();
			test.setValue(el);
			Assert.AreEqual(0, test.Cardinality);
			Assert.AreEqual(0, ((BaseElement)test.Element).ElementNr);

			// A label not yet in T0 is added and written without error. After the reload from the
			// mock, the element number is only checked to be positive, not a fixed value.
			el.add("newlabel");
			test.setValue(el);
			((MockScalar)m_MockSes.getMockData("Y")).m_Value.ival = 8;
			ds.onChanged(-1);
			Assert.Greater(((BaseElement)test.Element).ElementNr, 0);

			test.close();
		}
		
		[Test]
		public void testAllElementIntRange() {
			// Both sets are initialized, but this scalar takes its elements from SubInt.
			initSparse1D(false, false);		
			initInt1D(false);
			
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 1073741828, "SubInt", false), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("Y");
			Assert.AreEqual("Y: 6", test.ToString());
			Assert.AreEqual(ValueType.vtElement, test.ValueType);
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(0, test.Dimension);
			Assert.AreEqual(DataType.tScalar, test.DataType);
			// Element exposes the raw element number, while ToString and Int show the integer
			// label.
			Assert.AreEqual(1073741828, ((BaseElement)test.Element).ElementNr);
			
			IElement el = (IElement)test.createElementValue();
			el.setEmpty();
			test.setValue(el);
			Assert.AreEqual(0, ((BaseElement)test.Element).ElementNr);
			Assert.AreEqual(0, test.Cardinality);
			
			// IntLabel 2 is written as a label lookup; only the cardinality change is checked.
			el.IntLabel = 2;
			test.setValue(el);
			Assert.AreEqual(1, test.Cardinality);

			((MockScalar)m_MockSes.getMockData("Y")).m_Value.ival = 1073741832;
			((ElementScalar)test).onChanged(-1);
			// A direct change to ival followed by onChanged updates the raw element number in the
			// same way as for string elements.
			Assert.AreEqual(1073741832, ((BaseElement)test.Element).ElementNr);
			Assert.AreEqual(1, test.Cardinality);

			test.empty();
			Assert.AreEqual(0, test.Cardinality);

			// Integer label 10 resolves to element number 1073741832, the same number the mock
			// reload produced above.
			el.IntLabel = 10;
			test.setValue(el);
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(1073741832, ((BaseElement)test.Element).ElementNr);
			
			el.setEmpty();
			test.setValue(el);
			Assert.AreEqual(0, test.Cardinality);
			Assert.AreEqual(0, ((BaseElement)test.Element).ElementNr);

			// Assigning through the Element property gives the same result as setValue.
			el.IntLabel = 10;
			test.Element = el;
			Assert.AreEqual(1073741832, ((BaseElement)test.Element).ElementNr);

			// The Int setter maps 6 back to 1073741828, matching the label shown by ToString at
			// the start.
			test.Int = 6;
			Assert.AreEqual(1073741828, ((BaseElement)test.Element).ElementNr);

			test.close();
		}
		
		[Test]
		public void testScalarElementRO() {
			initSparse1D(false, false);
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 10, "T0", true), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("Y");
			userIgnoreError();
			
			// createElementValue is not a write, so nothing is recorded on read-only data. The
			// message list is still empty when checked below.
			test.createElementValue();
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(0, test.Dimension);
			Assert.AreEqual("Y", test.Name);
			Assert.AreEqual("ten", test.Element.Label);
			Assert.AreEqual(DataType.tScalar, test.DataType);
			Assert.AreEqual(ValueType.vtElement, test.ValueType);
			
			Assert.IsEmpty(m_MockCB.m_Messages);
			Assert.IsEmpty(m_MockCB.m_Messages);
			test.empty();
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			
			IElement setv = test.createElementValue();
			setv.Label = "three";
			// Writing a labelled element to read-only data is rejected with one more message,
			// bringing the count to 2.
			test.setValue(setv);
			Assert.AreEqual(2, m_MockCB.m_Messages.Count);
			
			test.close();
		}
		
		[Test]
		public void testAllString() {
			m_MockSes.addData(new MockScalar("Y", m_MockSes, "whatup", false), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("Y");
			// String values are shown in double quotes.
			Assert.AreEqual("Y: \"whatup\"", test.ToString());
			Assert.AreEqual("whatup", test.String);
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(0, test.Dimension);
			Assert.AreEqual(DataType.tScalar, test.DataType);
			
			// The empty string empties a string scalar: String returns "" and cardinality is 0.
			test.setValue("");
			m_MockSes.setChanged("Y");
			Assert.AreEqual("", test.String);
			Assert.AreEqual(0, test.Cardinality);
			
			((MockScalar)m_MockSes.getMockData("Y")).m_Value.sval = "helloworld";
			((StringScalar)test).onChanged(-1);
			// After the direct change to sval and onChanged, both the value and the cardinality
			// follow the mock.
			Assert.AreEqual("helloworld", test.String);
			Assert.AreEqual(1, test.Cardinality);
		
			String val = "X";
			val = test.String;
			Assert.AreEqual("helloworld", val);
			
			test.setValue("hoiwereld");
			val = test.String;
			Assert.AreEqual("hoiwereld", val);
			
			test.setValue(val);
			test.setValue("Hoi");
			
			// empty() on a string scalar reads back as "", and the String setter fills it again.
			test.empty();
			Assert.AreEqual("", test.String);
			test.String = "helloworld";
			Assert.AreEqual("helloworld", test.String);
			
			test.close();
		}
		
		[Test]
		public void testScalarStringRO() {
			m_MockSes.addData(new MockScalar("Y", m_MockSes, "whatup", true), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("Y");
			// Errors are recorded rather than thrown, so the read-only writes below can be
			// counted.
			userIgnoreError();
			
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(0, test.Dimension);
			Assert.AreEqual("Y", test.Name);
			Assert.AreEqual("whatup", test.String);
			Assert.AreEqual(DataType.tScalar, test.DataType);
			Assert.AreEqual(ValueType.vtString, test.ValueType);
			
			Assert.IsEmpty(m_MockCB.m_Messages);
			test.empty();
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			
			test.setValue("helloworld");
			Assert.AreEqual(2, m_MockCB.m_Messages.Count);
			
			test.close();
		}
		
		[Test]
		public void testGetFromSession() {
			// A name containing a question mark still opens, and string data yields a
			// StringScalar.
			m_MockSes.addData(new MockScalar("ThisOne?", m_MockSes, "notvalued", false), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("ThisOne?");
			Assert.NotNull((StringScalar)test);
			Assert.AreEqual(ValueType.vtString, test.ValueType);
			Assert.AreEqual(DataType.tScalar, test.DataType);
		}
		
		[Test]
		public void testAllInt() {
			m_MockSes.addData(new MockScalar("IntMock", m_MockSes, 7, false), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("IntMock");
			Assert.NotNull((IntScalar)test);
			Assert.AreEqual("IntMock: 7", test.ToString());
			Assert.AreEqual(ValueType.vtInteger, test.ValueType);
			Assert.AreEqual(DataType.tScalar, test.DataType);
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(0, test.Dimension);
			
			// As with doubles and strings, writing 0 empties an int scalar, and writing 10
			// restores cardinality 1.
			test.setValue(0);
			Assert.AreEqual(0, test.Int);
			Assert.AreEqual(0, test.Cardinality);
			
			test.setValue(10);
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(10, test.Int);
			int val = test.Int;
			Assert.AreEqual(10, val);
			
			test.setValue(5);
			val = test.Int;
			Assert.AreEqual(5, val);
			
			// After empty(), the Int setter stores a value again.
			test.empty();
			Assert.AreEqual(0, test.Cardinality);
			test.Int = 8;
			Assert.AreEqual(8,  test.Int);
			
			test.close();
		}
		
		[Test]
		public void testScalarIntRO() {
			// Read-only int scalar; the checks follow the same pattern as the read-only double and
			// string tests.
			m_MockSes.addData(new MockScalar("IntMock", m_MockSes, 7, true), m_RunThreadState);
			
			IScalarData test = m_Session.openScalar("IntMock");
			Assert.NotNull((IntScalar)test);
			userIgnoreError();
			
			Assert.AreEqual(1, test.Cardinality);
			Assert.AreEqual(0, test.Dimension);
			Assert.AreEqual("IntMock", test.Name);
			Assert.AreEqual(7, test.Int);
			Assert.AreEqual(DataType.tScalar, test.DataType);
			Assert.AreEqual(ValueType.vtInteger, test.ValueType);
			
			Assert.IsEmpty(m_MockCB.m_Messages);
			test.empty();
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			
			test.setValue(0);
			Assert.AreEqual(2, m_MockCB.m_Messages.Count);
			
			test.close();
		}
		
		[Test]
		public void testDefaultErrorSetInt() {
			// In close-on-error mode, a failure is reported through m_MockCallBackSessionClose.
			// Each test in this group expects exactly one report.
			userCloseSessionOnError();
			
			create(7);
			// setDefaultError arms the mock's error setter, so the next operation on testscalar
			// fails inside the mock rather than in the wrapper's type checks.
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			m_scalar.setValue(4);
			
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testDefaultErrorSetElement() {
			userCloseSessionOnError();

			initSparse1D(false, false);
			m_MockSes.addData(new MockScalar("testscalar", m_MockSes, 7, "T0", false), m_RunThreadState);
			m_scalar = m_Session.openScalar("testscalar");
			
			IElement setVal = m_scalar.createElementValue();
			setVal.Label = "four";
			// The error is armed after the element value and its label are prepared, so only the
			// setValue call meets it.
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			m_scalar.setValue(setVal);
			
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testDefaultErrorSetDouble() {
			userCloseSessionOnError();
			
			create(7.0);
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			m_scalar.setValue(4.0);
			
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testDefaultErrorSetString() {
			userCloseSessionOnError();
			
			create("a");
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			m_scalar.setValue("b");
			
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testDefaultErrorOnChanged() {
			userCloseSessionOnError();
			
			create(7.0);
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			((BaseScalar)m_scalar).onChanged(-1);
			// onChanged reports nothing even with the error armed. The failure surfaces on the
			// next read, where Cardinality returns -1 and the close callback receives one message.
			Assert.IsEmpty(m_MockCB.m_Messages);
			int val = m_scalar.Cardinality;
			Assert.AreEqual(-1, val);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorGetElement() {
			userCloseSessionOnError();
			
			create(7);
			initSparse1D(false, false);
			
			// Reading Element from a plain int scalar is a type error. It returns null and
			// produces one close report.
			Assert.IsNull(m_scalar.Element);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorGetInt() {
			userCloseSessionOnError();
			
			create(7.0);
			// Reading Int from a double scalar is a type error, even though writing an int into a
			// double scalar succeeds in testAll.
			int val = m_scalar.Int;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorGetDouble() {
			userCloseSessionOnError();
			
			create(7);
			// Reading Double from an int scalar also fails; the widening applies only to writes
			// into doubles.
			Double val = m_scalar.Double;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorGetString() {
			userCloseSessionOnError();
			
			create(7);
			String val = m_scalar.String;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorSetInt() {
			userCloseSessionOnError();
			
			create("a");
			// An int cannot be written into a string scalar.
			m_scalar.setValue(4);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorSetElement() {
			userCloseSessionOnError();
			
			create(7);
			initSparse1D(false, false);
			IElement el = m_Session.openSet("T0").createElement();
			// An element from T0 cannot be written into a plain int scalar.
			m_scalar.setValue(el);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorSetDouble() {
			userCloseSessionOnError();
			
			create(7);
			// A double is not narrowed into an int scalar, so 7.7 is rejected.
			m_scalar.setValue(7.7);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorSetString() {
			userCloseSessionOnError();
			
			create(7);
			// A string cannot be written into a plain int scalar.
			m_scalar.setValue("A");
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		/// <summary>
		/// Without an error mode set by the test, errors are thrown: mock failures as
		/// BravozaException, type mismatches as BravozaInvalidUseException.
		/// </summary>
		[Test]
		public void testThrowDefaultErrorSetInt() {
			create(7);
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			try {
				// Assert.Fail runs only if setValue returns normally instead of throwing.
				m_scalar.setValue(4);
				Assert.Fail("expected throw");
			} catch(BravozaException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowDefaultErrorSetElement() {
			initSparse1D(false, false);
			m_MockSes.addData(new MockScalar("testscalar", m_MockSes, 7, "T0", false), m_RunThreadState);
			m_scalar = m_Session.openScalar("testscalar");

			IElement setVal = m_scalar.createElementValue();
			setVal.Label = "four";
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			try {
				m_scalar.setValue(setVal);
				Assert.Fail("expected throw");
			} catch(BravozaException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowDefaultErrorSetDouble() {
			create(7.0);
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			try {
				m_scalar.setValue(4.0);
				Assert.Fail("expected throw");
			} catch(BravozaException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowDefaultErrorSetString() {
			create("a");
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			try {
				m_scalar.setValue("b");
				Assert.Fail("expected throw");
			} catch(BravozaException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowDefaultErrorOnChanged() {
			create(7.0);
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			((BaseScalar)m_scalar).onChanged(-1);
			try {
				int val = m_scalar.Cardinality;
				Assert.Fail("expected throw");
			} catch(BravozaException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowErrorGetElement() {
			create(7);
			initSparse1D(false, false);
			// A T0 element exists, yet reading Element from the int scalar still throws the
			// invalid-use exception.
			m_Session.openSet("T0").createElement();
			try {
				IElement val = m_scalar.Element;
				Assert.Fail("expected throw");
			} catch(BravozaInvalidUseException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowErrorGetInt() {
			create(7.0);
			try {
				int val = m_scalar.Int;
				Assert.Fail("expected throw");
			} catch(BravozaInvalidUseException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowErrorGetDouble() {
			create(7);
			try {
				Double val = m_scalar.Double;
				Assert.Fail("expected throw");
			} catch(BravozaInvalidUseException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowErrorGetString() {
			create(7);
			try {
				String val = m_scalar.String;
				Assert.Fail("expected throw");
			} catch(BravozaInvalidUseException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowErrorSetInt() {
			create("a");
			try {
				m_scalar.setValue(4);
				Assert.Fail("expected throw");
			} catch(BravozaInvalidUseException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowErrorSetElement() {
			create(7);
			initSparse1D(false, false);
			IElement el = m_Session.openSet("T0").createElement();
			try {
				m_scalar.setValue(el);
				Assert.Fail("expected throw");
			} catch(BravozaInvalidUseException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowErrorSetDouble() {
			create(7);
			try {
				m_scalar.setValue(7.7);
				Assert.Fail("expected throw");
			} catch(BravozaInvalidUseException) {
				//expected
			}
		}
		
		[Test]
		public void testThrowErrorSetString() {
			create(7);
			try {
				m_scalar.setValue("A");
				Assert.Fail("expected throw");
			} catch(BravozaInvalidUseException) {
				//expected
			}
		}
		
		[Test]
		public void testIgnoreDefaultErrorSetInt() {
			userIgnoreError();
			
			create(7);
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			// With userIgnoreError, the armed failure becomes one m_MockCB message prefixed with
			// the scalar name and a colon, and setValue returns normally.
			m_scalar.setValue(4);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("testscalar: muhahahahahaha",  m_MockCB.m_Messages[0].Message);
		}
		
		[Test]
		public void testIgnoreDefaultErrorSetElement() {
			userIgnoreError();
			
			initSparse1D(false, false);
			m_MockSes.addData(new MockScalar("testscalar", m_MockSes, 7, "T0", false), m_RunThreadState);
			m_scalar = m_Session.openScalar("testscalar");

			IElement setVal = m_scalar.createElementValue();
			setVal.Label = "four";
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			m_scalar.setValue(setVal);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		
		[Test]
		public void testIgnoreDefaultErrorSetDouble() {
			userIgnoreError();
			
			create(7.0);
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			m_scalar.setValue(4.0);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		
		[Test]
		public void testIgnoreDefaultErrorSetString() {
			userIgnoreError();
			
			create("a");
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			m_scalar.setValue("b");
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		
		[Test]
		public void testIgnoreDefaultErrorOnChanged() {
			userIgnoreError();
			
			create(7.0);
			m_MockSes.getMockData("testscalar").m_ErrorSetter.setDefaultError();
			((BaseScalar)m_scalar).onChanged(-1);
			// As in close mode, onChanged records nothing and the failure appears on the
			// Cardinality read.
			Assert.IsEmpty(m_MockCB.m_Messages);
			int val = m_scalar.Cardinality;
			// The failed read returns -1 rather than a real cardinality.
			Assert.AreEqual(-1, val);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("testscalar: muhahahahahaha",  m_MockCB.m_Messages[0].Message);
		}
		
		[Test]
		public void testIgnoreErrorGetElement() {
			userIgnoreError();
			
			create(7);
			IElement val = m_scalar.Element;
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			// The ignore-mode message names the scalar's type as 'int' and the requested type by
			// its full interface name.
			Assert.AreEqual("testscalar: Cannot cast from 'int' to 'Bravoza.IElement'.",  m_MockCB.m_Messages[0].Message);
		}
		
		[Test]
		public void testIgnoreErrorGetInt() {
			userIgnoreError();
			
			create(7.0);
			int val = m_scalar.Int;
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		
		[Test]
		public void testIgnoreErrorGetDouble() {
			userIgnoreError();
			
			create(7);
			Double val = m_scalar.Double;
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		
		[Test]
		public void testIgnoreErrorGetString() {
			userIgnoreError();
			
			create(7);
			String val = m_scalar.String;
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		
		[Test]
		public void testIgnoreErrorSetInt() {
			userIgnoreError();
			
			create("a");
			m_scalar.setValue(4);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		
		[Test]
		public void testIgnoreErrorSetElement() {
			userIgnoreError();
			
			create(7);
			initSparse1D(false, false);
			IElement el = m_Session.openSet("T0").createElement();
			m_scalar.setValue(el);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		
		[Test]
		public void testIgnoreErrorSetDouble() {
			userIgnoreError();
			
			create(7);
			m_scalar.setValue(7.7);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		
		[Test]
		public void testIgnoreErrorSetString() {
			userIgnoreError();
			
			create(7);
			m_scalar.setValue("A");
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}
		
		/// <summary>
		/// Each create helper registers a writable mock named testscalar of the given type and
		/// opens it into m_scalar. The error tests arm their failures under this same name.
		/// </summary>
		private void create(int val) {
			m_MockSes.addData(new MockScalar("testscalar", m_MockSes, val, false), m_RunThreadState);
			m_scalar = m_Session.openScalar("testscalar");
		}
		
		public void create(double val) {
			m_MockSes.addData(new MockScalar("testscalar", m_MockSes, val, false), m_RunThreadState);
			m_scalar = m_Session.openScalar("testscalar");
		}
		
		public void create(String val) {
			m_MockSes.addData(new MockScalar("testscalar", m_MockSes, val, false), m_RunThreadState);
			m_scalar = m_Session.openScalar("testscalar");
		}
		
		/// <summary>
		/// Creates an element scalar whose int is an element number in the named range. Its callers
		/// initialize that set first.
		/// </summary>
		public void create(int val, String range) {
			m_MockSes.addData(new MockScalar("testscalar", m_MockSes, val, range, false), m_RunThreadState);
			m_scalar = m_Session.openScalar("testscalar");
		}
		
		private void setUpFlushAllError() {
			faec_insertSetErrorSet();
			initSparse1D(false, false);
			userCloseSessionOnError();
		}
		
		private void testErrorInitElementIgnore() {
			userIgnoreError();
			
			initSparse1D(false, false);
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 10, "T0", false), m_RunThreadState);
			m_MockSes.getMockData("Y").m_ErrorSetter.setDefaultError();
			m_Session.openScalar("Y");
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("Session: muhahahahahaha", m_MockCB.m_Messages[0].Message);
		}
		
		[Test]
		public void testErrorInitElementClose() {
			userCloseSessionOnError();
			
			initSparse1D(false, false);
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 10, "T0", false), m_RunThreadState);
			m_MockSes.getMockData("Y").m_ErrorSetter.setDefaultError();
			// Arming the error before openScalar makes opening the element scalar itself fail,
			// which sends one report to the close callback.
			m_Session.openScalar("Y");
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testSetValueElementNotExist() {
			userCloseSessionOnError();
			
			initSparse1D(false, false);
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 10, "T0", false), m_RunThreadState);
			IScalarData test = m_Session.openScalar("Y");
			
			IElement el = test.createElementValue();
			// A freshly created element is written as is, without setEmpty, and produces one close
			// report. A cleared element instead empties the scalar, as testAllElement shows.
			test.setValue(el);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		/// <summary>
		/// Requires m_scalar to be open. It marks the scalar changed, runs the mock procedure proc
		/// with no arguments, then arms the error and selects close-on-error.
		/// </summary>
		private void setUpErrorAfterChange() {
			getMockProcedure();
			
			IProcedure proc = m_Session.openProcedure("proc");
			Assert.NotNull(proc);
			
			m_MockSes.setChanged(m_scalar.Name);
			proc.run(new IData[0]);
			// Because the error is armed after proc.run, the run itself cannot meet it; it hits
			// the next scalar access.
			m_MockSes.getMockData(m_scalar.Name).m_ErrorSetter.setDefaultError();
			userCloseSessionOnError();
		}
		
		[Test]
		public void testErrorAfterChangeGetCard() {
			create(4.5);
			setUpErrorAfterChange();
			int val = m_scalar.Cardinality;
			// Cardinality returns -1 when the read after the change fails.
			Assert.AreEqual(-1, val);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorAfterChangegetDoubleValue() {
			create(4.5);
			setUpErrorAfterChange();
			Double val = m_scalar.Double;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorAfterChangegetIntValue() {
			create(3);
			setUpErrorAfterChange();
			int val = m_scalar.Int;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorAfterChangegetStringValue() {
			create("monkey");
			setUpErrorAfterChange();
			String val = m_scalar.String;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testErrorAfterChangegetElementValue() {
			initSparse1D(false, false);
			create(4, "T0");
			setUpErrorAfterChange();
			// createElementValue does not reach the failing mock, so nothing lands in m_MockCB.
			// The report comes only from the Element read.
			m_scalar.createElementValue();
			Assert.IsEmpty(m_MockCB.m_Messages);
			IElement val = m_scalar.Element;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testSetGetElementValueFromString() {
			initSparse1D(false, false);
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 10, "T0", false), m_RunThreadState);
			IScalarData test = m_Session.openScalar("Y");
			
			String val = "three";
			// A label written to a string-element scalar round-trips both as Element.Label and
			// through String. The empty string round-trips the same way below.
			test.setValue(val);
			Assert.AreEqual(val, test.Element.Label);
			Assert.AreEqual(val, test.String);
			val = "";
			test.setValue(val);
			Assert.AreEqual(val, test.Element.Label);
			Assert.AreEqual(val, test.String);
			
			test.close();
		}
		
		[Test]
		public void testSetGetElementValueFromInt() {
			initInt1D(false);
			m_MockSes.addData(new MockScalar("Y", m_MockSes, 10, "SubInt", false), m_RunThreadState);
			IScalarData test = m_Session.openScalar("Y");
			
			int val = 6;
			// On an integer-element scalar, the int 6 is stored as an integer label and reads back
			// through both Element.IntLabel and Int.
			test.setValue(val);
			Assert.AreEqual(val, test.Element.IntLabel);
			Assert.AreEqual(val, test.Int);
			
			test.close();
		}
	}
}
