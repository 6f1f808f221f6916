/*
 * Tests elements and tuples against a mock session. Each test picks an error policy through the
 * base class (userIgnoreError or userCloseSessionOnError), builds mock data with an init helper,
 * and opens sets through m_Session. It then wraps those sets in Element, IntElement or Tuple
 * objects and checks how labels, ordinals, element numbers and integer labels convert into one
 * another. Error tests count messages: m_MockCB collects them when errors are ignored, and
 * m_MockCallBackSessionClose collects them when the session closes on error. The order matters:
 * policy first, then data, then faec_insertSetErrorSet, then the operation under test. That way
 * the reported error comes from that single operation.
 */
using System;
using Bravoza;
using NUnit.Framework;
using log4net;

namespace Bravoza.core.tests
{
	/// <summary>
	/// Test <c>Element</c>, <c>IntElement</c>, <c>BaseTuple</c>, and 
	/// <c>Tuple</c> classes.
	/// </summary>
	[TestFixtureAttribute]
	class TupleTest: UnitBaseTest
	{
		/// <summary>
		/// The logger is resolved through reflection on this class's type. Only the setup helpers
		/// write to it, and only when info logging is enabled.
		/// </summary>
		static private readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		[SetUpAttribute]
		public void setUp()
		{
			// Per-test preparation of m_Session, m_MockSes and the callback mocks is delegated to
			// the base class. tearDown releases it again through tearDownTest.
			setUpTest();
		}

		[TearDownAttribute]
		public void tearDown()
		{
			tearDownTest();
		}

		[TestAttribute]
		public void  testElement()
		{
            initElementSpace1D();
            initRootSets1D(false);
            // The element is created straight from set S0 and has no position yet.
            IElement elem = m_Session.openSet("S0").createElement();

            // An element with no position prints its set name followed by the unassigned message,
            // instead of a label.
            Assert.AreEqual("S0: Element is not assigned.", elem.ToString());

            // Ordinal 1 in this 1D element space maps to the label one, which ToString prints in
            // single quotes.
            elem.Ordinal = 1;
            string str = elem.Label;
            Assert.AreEqual("'one'", elem.ToString());

            // setEmpty gives a state distinct from unassigned: it prints an empty quoted label
            // rather than the unassigned message.
            elem.setEmpty();
            Assert.AreEqual("''", elem.ToString());
		}

		/// <summary>
		/// Tests removal of an element happened during last active statement.
		/// </summary>
		[TestAttribute]
		[Ignore("Mock has not yet implemented write and then read")]
		public void testRemovedElement()
		{
			initElementSpace1D();
			initRootSets1D(false);
			ISetData set = m_Session.openSet("S0");
			IElement elem = set.createElement();
			IElement elem2 = set.createElement();
			
			// Both elements get labels and are then removed from S0 before updateData runs. The
			// asserts therefore expect both to compare equal to an empty string afterwards.
			elem.Label = "one";
			elem2.Label = "twenty";
			set.remove(elem);
			set.remove(elem2);
			
			m_Session.updateData();
			Assert.AreEqual("", elem);
			Assert.AreEqual("", elem2);
		}

		/// <summary>
		/// Creates a 3D tuple with a sparse set for testing.
		/// </summary>
		private BaseTuple setUp3D()
		{
			// Most callers close the returned tuple when they are done. testCreateTuple shows that
			// close on its own releases the tuple's session references.
			initSparse3D();
			return createTuple3D();
		}

		/// <summary>
		/// Tests proper creation of tuple. The close method cleans up all internal
		/// references to the m_Session, and since only tuples will be accessed
		/// after the test, we can properly test that the cleanup works.
		/// </summary>
		[TestAttribute]
		public void  testCreateTuple()
		{
			setUp3D().close();
		}

		[TestAttribute]
		public void  testtoString()
		{
			BaseTuple tuple = setUp3D();
			// Each of the three positions prints its own set name (T0, T1, T2) with the unassigned
			// message. The parts are joined by commas inside parentheses.
			Assert.AreEqual("(T0: Element is not assigned.,T1: Element is not assigned.,T2: Element is not assigned.)", tuple.ToString());
			tuple.close();
		}

		/// <summary>
		/// Tests whether the implicit conversions between labels and element numbers are
		/// working properly, and whether the checkSet* functions work properly.
		/// </summary>
		[TestAttribute]
		public void  testLabels()
		{
			BaseTuple tuple = setUp3D();
			// The cast exposes ElementNr, so the test can see the element number each label
			// assignment produces.
			Element elem = (Element) tuple[0];

			// seven and ten are valid in T0, with element numbers 7 and 10. girl exists nowhere in
			// the element space. one exists in the element space but not in T0's domain.
			string label1 = "seven";
			string label2 = "ten";
			string label3 = "girl";
			string label4 = "one";
				
			// Normal usage
			tuple[0].Label = label1;
			Assert.AreEqual(7, elem.ElementNr);
			// Assigning a label through the Label property throws BravozaRuntimeException when the
			// label is unknown. It also throws when the label lies outside the tuple's domain.
			try
			{
				// Try to set to non existing label
				tuple[0].Label = label3;
				Assert.Fail("non existing label does not throw!");
			}
			catch (BravozaRuntimeException)
			{
			}
			try
			{
				// Try to set to label in set but not in domain
				tuple[0].Label = label4;
				Assert.Fail("label not in set does not throw!");
			}
			catch (BravozaRuntimeException)
			{
			}
			tuple[0].Label = label2;
			Assert.AreEqual(10, elem.ElementNr);
				
			// Checked set
			Assert.True(tuple[0].check_setLabel(label1));
			Assert.AreEqual(7, elem.ElementNr);
			bool retVal = tuple[0].check_setLabel(label3);
			Assert.False(retVal);
			tuple[0].check_setLabel(label4);
			Assert.False(retVal);
			
			// Nocheck set
			tuple[0].nocheck_setLabel(label2);
			Assert.AreEqual(10, elem.ElementNr);
			// nocheck_setLabel still throws for a label unknown to the element space. It skips
			// only the domain check.
			try
			{
				// Try to set to non existing label
				tuple[0].nocheck_setLabel(label3);
				Assert.Fail("non existing label does not throw!");
			}
			catch (BravozaRuntimeException)
			{
			}
			// Try to set to label in set but not in domain
			tuple[0].nocheck_setLabel(label4);
			// one is outside T0's domain, yet nocheck_setLabel accepted it, giving element number
			// 1.
			Assert.AreEqual(1, elem.ElementNr);

			// Test set* with incorrect index
			Assert.False(tuple[1].check_setIntLabel(1));
			
			// Closing the tuple at the end releases the session references it holds.
			tuple.close();
		}

		/// <summary>
		/// Tests whether the implicit conversions between ordinals and element numbers are
		/// working properly, and whether the checkSet* functions work properly.
		/// </summary>
		[TestAttribute]
		public void  testOrdinals()
		{
			BaseTuple tuple = setUp3D();
			Element elem = (Element) tuple[0];

			// Ordinals count positions within T0's domain. Ordinal 6 lands on element number 10,
			// the same position the label ten has in testConverting.
			tuple[0].Ordinal = 6;
			Assert.AreEqual(10, elem.ElementNr);
			try
			{
				// Try to set to non existing ordinal
				tuple[0].Ordinal = 11;
				Assert.Fail("Non existing ordinal does not throw?");
			}
			catch (BravozaRuntimeException) {}

			// The checked setter returns true and sets element number 10 for a valid ordinal. For
			// the out-of-range 11 it returns false instead of throwing.
			Assert.True(tuple[0].check_setOrdinal(6));
			Assert.AreEqual(10, elem.ElementNr);
			Assert.False(tuple[0].check_setOrdinal(11));
			tuple[0].Ordinal = 6;
			tuple.close();
		}

		/// <summary>
		/// Tests conversion between all properties of elements.
		/// </summary>
		[TestAttribute]
		public void  testConverting()
		{
			BaseTuple tuple = setUp3D();
			// internalGetElement returns the BaseElement itself, whose ElementNr can be written
			// directly to drive the conversions below.
			BaseElement elem = tuple.internalGetElement(0);
			
			// First the element number changes
			elem.ElementNr = 8;
			// Setting the element number alone is enough for the label to follow: 8 reads back as
			// eight.
			Assert.AreEqual("eight", tuple[0].Label);

			elem.ElementNr = 4;
			// Worked positions in T0's domain: element 4 is ordinal 2, element 7 is ordinal 4,
			// element 10 is ordinal 6, and element 17 is ordinal 8.
			int ordinal = tuple[0].Ordinal;
			Assert.AreEqual(2, ordinal);

			// Changing the label changes the ordinal
			tuple[0].Label = "ten";
			Assert.AreEqual(6, tuple[0].Ordinal);
			
			// And changing the label changes the element number
			tuple[0].Label = "seven";
			Assert.AreEqual(7, elem.ElementNr);
			
			// Changing the ordinal changes the element number and the label
			tuple[0].Ordinal = 8;
			Assert.AreEqual(17, elem.ElementNr);
			// Ordinal 4 corresponds to element number 7, which is why the label reads seven
			// afterwards.
			tuple[0].Ordinal = 4;

			// Changing both the ordinal and the label will cause the element number
			// to change, so we do not test for it.

			Assert.AreEqual("seven", tuple[0].Label);

			tuple.close();
		}

		/// <summary>
		/// Clone should copy everything contained in a tuple, and let the copy
		/// exist after closing the original tuple.
		/// </summary>
		[TestAttribute]
		public void  testClone()
		{
			BaseTuple orig = setUp3D();
			// Each position is labelled from its own domain set (T0, T1, T2), so the labels belong
			// to different sets.
			orig[0].Label = "three";
			orig[1].Label = "cinco";
			orig[2].Label = "elva";
			
			ITuple copy = orig.clone();
			Tuple xCopy = (Tuple)copy;
			// The labels three, cinco and elva map to element numbers 3, 5 and 11 in the clone.
			Assert.AreEqual(3, xCopy.internalGetElement(0).ElementNr);
			Assert.AreEqual(5, xCopy.internalGetElement(1).ElementNr);
			Assert.AreEqual(11, xCopy.internalGetElement(2).ElementNr);
			// The original is closed before the copy is used again. This shows the clone keeps
			// working without the original's references.
			orig.close();
			
			Assert.True(copy[0].check_setLabel("seven"));
			copy.close();
		}

		[TestAttribute]
		public void  testIntegers()
		{
			initInt1D(false);
            // A one-set tuple over SubInt is built directly, without the 3D helper, so that
            // integer elements can be exercised.
            BaseSet[] sets = {(BaseSet)m_Session.openSet("SubInt")};
            Tuple tup = new Tuple(m_Session, 1, sets);
            // In SubInt, ordinal 1 corresponds to integer label 2.
            Assert.True(tup[0].check_setOrdinal(1));
            int iLabel = tup[0].IntLabel;
            Assert.AreEqual(2, iLabel);

            tup[0].nocheck_setIntLabel(8);
            try
            {
                // A textual label on an integer element may raise BravozaInvalidUseException,
                // which this block catches.
                tup[0].nocheck_setLabel("aap");
            }
            catch (BravozaInvalidUseException) {}
            try
            {
                // Adding a string to an integer set must raise BravozaInvalidUseException.
                tup[0].add("9");
                Assert.Fail("expected an error");
            }
            catch (BravozaInvalidUseException) {}
            try
            {
                // Both this negative value and the positive one below are expected to fall outside
                // the accepted integer label range and raise BravozaRuntimeException.
                tup[0].IntLabel = -1073741823;
                Assert.Fail("expected an exception: int label smaller than minimum int!!");
            }
            catch (BravozaRuntimeException) {}
            try
            {
                tup[0].IntLabel = 1073741823;
                Assert.Fail("expected an exception: int label larger than maximum int!!");
            }
            catch (BravozaRuntimeException) {}
        }

		/// <summary>
		/// Add the label in the element to the corresponding set.
		/// </summary>
		[TestAttribute]
		public void  testAddLabel()
		{
			initSparse1D(false, false);
			// The tuple is used only to obtain its first element. Its set S0 starts with
			// cardinality 10.
			BaseElement elem = createTuple1D().internalGetElement(0);
			
			Assert.AreEqual(10, elem.getSet().Cardinality);
			
			// Add new element
			elem.add("twenty-one");
			// A newly added label receives a negative element number, and the set's cardinality
			// rises from 10 to 11.
			Assert.True(elem.ElementNr < 0);
			Assert.AreEqual(11, elem.getSet().Cardinality);
			
			// With errors ignored, adding an empty label does not throw. It posts exactly one
			// message, prefixed with the set name.
			userIgnoreError();
			elem.add("");
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("S0: Empty string is not a valid label.", ((BravozaMessage)m_MockCB.m_Messages[0]).Message);
		}

		[TestAttribute]
		public void  testAddIntLabel()
		{
			initInt1D(false);
			// Dummy tuple is needed for the IntElement class
            BaseSet[] sets = {(BaseSet)m_Session.openSet("SubInt")};
            Tuple tup = new Tuple(m_Session, 1, sets);
            BaseElement e = tup.internalGetElement(0);

			// SubInt starts with 6 members. Adding integer 7 raises that to 7.
			Assert.AreEqual(6, e.getSet().Cardinality);

			// Add new element
			e.add(7);
			// The test expects this exact element number for the newly added integer 7.
			Assert.AreEqual(1073741829, e.ElementNr);
			Assert.AreEqual(7, e.getSet().Cardinality);
		}

		//-------------------------------------------------
		// TESTS FOR ERROR AND SESSION CLOSING FLAGS
		//-------------------------------------------------

		public void setUpErrorSessionCloseTest()
		{
			// The info line is written only when info logging is enabled.
			if (logger.IsInfoEnabled)
                logger.Info("setUpErrorSessionCloseTest");
			// First when sixind is out of range, then an error is returned and also the
			// sessioncloseflag is set

			userCloseSessionOnError();
			// The policy is selected before any data is built, so every later error goes to
			// m_MockCallBackSessionClose. Both the sparse and integer data are loaded, so each
			// test can build either kind of tuple.
			initSparse1D(false, false);
			initInt1D(false);

		}
		
		[TestAttribute]
		public void  testOrdErrorSC()
		{
			setUpErrorSessionCloseTest();
			// Ordinal 25 is past the end of the 1D domain. One error reaches the session-close
			// callback.
			createTuple1D()[0].Ordinal = 25;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testGetIntLabelErrorSC()
		{
			setUpErrorSessionCloseTest();
			BaseTuple tuple = createTuple1D();
			// Ordinal 4 is valid, but reading an integer label from a non-integer set is the error
			// being counted.
			tuple[0].Ordinal = 4;
			int iLabel = tuple[0].IntLabel;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testSetIntLabelErrorSC()
		{
			setUpErrorSessionCloseTest();
			// Setting an integer label on a textual set fails and posts one session-close message.
			createTuple1D()[0].IntLabel = 7;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testnocheck_setIntLabelErrorSc()
		{
			setUpErrorSessionCloseTest();
			createTuple1D()[0].nocheck_setIntLabel(7);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testsetLabelErrorSc()
		{
			setUpErrorSessionCloseTest();
			// monkey is not a known label, so one session-close message is expected.
			createTuple1D()[0].Label = "monkey";
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testaddLabelErrorSc()
		{
			setUpErrorSessionCloseTest();
			// Adding an integer to a textual set is reported once.
			createTuple1D()[0].add(18);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testIntElemGetLabelErrorSC()
		{
			setUpErrorSessionCloseTest();
            BaseTuple tuple = createIntTuple1D();
			// On an integer tuple, the ordinal is valid, but reading a textual label is the
			// counted error.
			tuple[0].Ordinal = 1;
			string label = tuple[0].Label;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]

		public void  testIntElemSetLabelErrorSC()
		{
			setUpErrorSessionCloseTest();
			// Assigning a textual label to an integer element posts one session-close message.
			createIntTuple1D()[0].Label = "eight";
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testIncorrectDimension()
		{
			setUpErrorSessionCloseTest();
			// Index 2 on a one-dimensional tuple is out of range, and the indexer itself reports
			// the error.
			IElement elem = createTuple1D()[2];
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		//----------------------------------
		// SILENT ERROR TESTS
		//(Silent meaning the Session is never closed because sessionCloseOnError
		// is false. The Session may or may not close no matter
		// what the status of this flag is)
		//----------------------------------
		[TestAttribute]
		public void  testSilentElementErrors()
		{
			// Element error tests
			userIgnoreError();
			initSparse1D(false, false);
			BaseTuple tuple = createTuple1D();
			BaseElement elem = tuple.internalGetElement(0);
			
			// Test ordinal out of range error
			elem.Ordinal = 26;
			elem.Ordinal = 27;
			// Worked message count under the ignore policy: two bad ordinals give 2. The integer
			// label read gives 3, which is not asserted. The integer label write gives 4, and
			// nocheck_setIntLabel gives 5.
			Assert.AreEqual(2, m_MockCB.m_Messages.Count);
			
			// Set the element legal
			elem.Ordinal = 1;
			
			// Test conversion error: getIntLabel
			int label = elem.IntLabel;
			
			// Test conversion error: setIntLabel
			elem.IntLabel = 5;
			Assert.AreEqual(4, m_MockCB.m_Messages.Count);
			
			// Test conversion error: nocheck_setIntLabel
			elem.nocheck_setIntLabel(5);
			Assert.AreEqual(5, m_MockCB.m_Messages.Count);
			
			// Reset the element to legal element number
			elem.ElementNr = 108;
			
			// Test conversion error: getOrdinal
			int ord = elem.Ordinal;
			// Reading the ordinal here returns OrdinalUndefined without posting a message. The
			// count is still 5 until the label write below makes it 6.
			Assert.AreEqual(Element.OrdinalUndefined, ord);
			
			// Test conversion error: setLabel
			elem.Label = "monkey";
			Assert.AreEqual(6, m_MockCB.m_Messages.Count);
			
			// Test conversion error: add
			elem.add(18);
			// Adding an integer to this textual set is the seventh reported error.
			Assert.AreEqual(7, m_MockCB.m_Messages.Count);

			tuple.close();
		}

		[TestAttribute]
		public void  testSilentRootElementErrors()
		{
			// Element error tests
			userIgnoreError();
			initSparse1D(false, false);
			// This is the same sequence as the previous test, but on an Element built directly on
			// S0 rather than taken from a tuple. The same message counts are expected, and the
			// element is closed on its own at the end.
			Element elem = new Element((BaseSet) m_Session.openSet("S0"));
			
			// Test ordinal out of range error
			elem.Ordinal = 26;
			elem.Ordinal = 27;
			Assert.AreEqual(2, m_MockCB.m_Messages.Count);
			
			// Set the element legal
			elem.Ordinal = 1;
			
			// Test conversion error: getIntLabel
			int label = elem.IntLabel;
			
			// Test conversion error: setIntLabel
			elem.IntLabel = 5;
			Assert.AreEqual(4, m_MockCB.m_Messages.Count);
			
			// Test conversion error: nocheck_setIntLabel
			elem.nocheck_setIntLabel(5);
			Assert.AreEqual(5, m_MockCB.m_Messages.Count);
			
			// Reset the element to legal element number
			elem.ElementNr = 108;
			
			// Test conversion error: getOrdinal
			int ord = elem.Ordinal;
			Assert.AreEqual(Element.OrdinalUndefined, ord);
			
			// Test conversion error: setLabel
			elem.Label = "monkey";
			Assert.AreEqual(6, m_MockCB.m_Messages.Count);
			
			// Test conversion error: add
			elem.add(18);
			Assert.AreEqual(7, m_MockCB.m_Messages.Count);

			elem.close();
		}

		[TestAttribute]
		public void  testSilentIntElementErrors()
		{
			userIgnoreError();
			initInt1D(false);
			BaseTuple tuple = createIntTuple1D();
			
			// Conversion error
			tuple[0].Ordinal = 1;
			// Reading a textual label from an integer set posts the subset-of-Integers message.
			// Writing one posts a second message.
			string label = tuple[0].Label;
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("SubInt: Set is a subset of Integers.", ((BravozaMessage) m_MockCB.m_Messages[0]).Message);
			
			tuple[0].Label = "eight";
			Assert.AreEqual(2, m_MockCB.m_Messages.Count);
			
			tuple.close();
		}

		[TestAttribute]
		public void  testSilentTupleErrors()
		{
			userIgnoreError();
			initSparse1D(false, false);
			// test incorrect dimension
			IElement elem = createTuple1D()[2];
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("Tuple: The index is too high.", ((BravozaMessage) m_MockCB.m_Messages[0]).Message);
		}
		
		//-------------------------------------
		// FLUSH ALL ERROR TESTS
		//-------------------------------------
		
		private Element setUpLabelFlushAllError()
		{
			if (logger.IsInfoEnabled)
                logger.Info("setUpLabelFlushAllError");

			// Order: the policy comes first, then the data, then a pending removal from S0 and an
			// element on T0. faec_insertSetErrorSet comes last, so the injected error surfaces in
			// the test's own operation and yields one session-close message.
			userCloseSessionOnError();
			initSparse1D(false, false);
			BaseSet t0 = (BaseSet) m_Session.openSet("T0");
			m_Session.openSet("S0").remove("two");
			Element elem = new Element(t0);
			faec_insertSetErrorSet();
			return elem;
		}

		private Element setUpRootFlushAllError()
		{
			if (logger.IsInfoEnabled)
                logger.Info("setUpRootFlushAllError");

			// This mirrors the label variant with the roles swapped: the removal is made on T0,
			// and the element is built on S0.
			userCloseSessionOnError();
			initSparse1D(false, false);
			ISetData t0 = m_Session.openSet("T0");
			BaseSet s0 = (BaseSet)m_Session.openSet("S0");
			t0.remove("eight");
			Element elem = new Element(s0);
			faec_insertSetErrorSet();
			return elem;
		}

		private Element setUpIntFlushAllError()
		{
			if (logger.IsInfoEnabled)
                logger.Info("setUpIntFlushAllError");

			// A second integer set, SecondSubInt, is added over Integers with three element
			// numbers. It is opened, checked to be non-null and given a pending removal of integer
			// 10, before the element on SubInt is created and the error injected.
			userCloseSessionOnError();
			initInt1D(false);
            string addedInt = "SecondSubInt";
            int[] elems = new int[] { 1073741829, 1073741832, 1073741841 };
            m_MockSes.addData(new MockSet(m_MockSes, addedInt, "Integers", elems, false, Session.RemoteDataType.rtIntSet), m_RunThreadState);
            ISetData addedData = m_Session.openSet(addedInt );
            Assert.NotNull(addedData);
            addedData.remove(10);

			IntElement elem = new IntElement((BaseSet)m_Session.openSet("SubInt") );
			faec_insertSetErrorSet();
			return elem;
		}
		
		[TestAttribute]
		public void  testCloseFlushAllError_setLabel()
		{
			// Each of the following tests performs a single operation on the prepared element and
			// expects exactly one session-close message.
			setUpLabelFlushAllError().Label = "ten";
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_setOrd()
		{
			setUpLabelFlushAllError().Ordinal = 5;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_check_setLabel()
		{
			// The checked setters return false under the injected error and still report it once
			// to the session-close callback.
			Assert.False(setUpLabelFlushAllError().check_setLabel("ten"));
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_check_setOrd()
		{
			Assert.False(setUpLabelFlushAllError().check_setOrdinal(5));
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_addLabel()
		{
			setUpLabelFlushAllError().add("thirteen");
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_setRootOrd()
		{
			// On the root variant, the element lives on S0 while the pending change is on T0.
			setUpRootFlushAllError().Ordinal = 5;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_check_setRootOrd()
		{
			Assert.False(setUpRootFlushAllError().check_setOrdinal(5));
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_addRootLabel()
		{
			setUpRootFlushAllError().add("thirteen");
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_setIntLabel()
		{
			// For integer elements, the integer label setter, the ordinal setter, the checked
			// setters and add are each expected to report the injected error once.
			setUpIntFlushAllError().IntLabel = 8;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_setIntOrd()
		{
			setUpIntFlushAllError().Ordinal = 3;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_check_setIntLabel()
		{
			Assert.False(setUpIntFlushAllError().check_setIntLabel(8));
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_check_setIntOrd()
		{
			Assert.False(setUpIntFlushAllError().check_setOrdinal(5));
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_addIntLabel()
		{
			setUpIntFlushAllError().add(40);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		//-------------------------------------
		// EXCEPTION/ERROR THROWN FROM MOCK SYSTEM
		//-------------------------------------
		[TestAttribute]
		public void  testCloseFlushAllError_getRootOrd()
		{
			// These tests make the pending change an addition rather than a removal. They read the
			// ordinal after injecting the error and setting element number 19.
			userCloseSessionOnError();
			initSparse1D(false, false);
			
			BaseSet t0 = (BaseSet) m_Session.openSet("S0");
			t0.add("thirtynine");
			Element elem = new Element(t0);

			faec_insertSetErrorSet();
			elem.ElementNr = 19;
			int  ord = elem.Ordinal;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_getOrd()
		{
			userCloseSessionOnError();
			initSparse1D(false, false);
			
			// The same sequence runs on T0, with nine as the pending addition.
			BaseSet t0 = (BaseSet) m_Session.openSet("T0");
			t0.add("nine");
			Element elem = new Element(t0);
			
			faec_insertSetErrorSet();
			elem.ElementNr = 19;
			int ord = elem.Ordinal;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[TestAttribute]
		public void  testCloseFlushAllError_getIntOrd()
		{
			userCloseSessionOnError();
			initInt1D(false);
			
			// For the integer case, the pending change is adding 7 to SubInt. The operation is a
			// checked ordinal set.
			BaseSet domain = (BaseSet) m_Session.openSet("SubInt");
			domain.add(7);
			IntElement elem = new IntElement(domain);
			faec_insertSetErrorSet();
			elem.check_setOrdinal(5);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		//----------------------------------
		// INTERNAL EXCEPTION TESTS
		//----------------------------------
		
		public void  setUpInternalException()
		{
			// A separate element space S0 is built with labels zero to twenty and its own numeric
			// arguments. Its error setter is switched to the default error, so conversions through
			// it fail with the mock's message. The ignore policy is chosen last, so these failures
			// go to m_MockCB.
			string[] labels = new string[] { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen", "twenty" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels, 4, 200));
			m_MockSes.getMockElementspace("S0").m_ErrorSetter.setDefaultError();
			m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
			userIgnoreError();
		}
		
		[TestAttribute]
		public void  testInternalException_getLabel()
		{
			setUpInternalException();
			Element elem = new Element((BaseSet) m_Session.openSet("S0"));
			elem.ElementNr = 1;
			// With the element space failing, reading the label yields null rather than an
			// exception. It posts one message: the set name followed by the mock's error text.
			Assert.IsNull(elem.Label);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("S0: muhahahahahaha", ((BravozaMessage) m_MockCB.m_Messages[0]).Message);
		}

		[TestAttribute]
		public void  testInternalException_setOrdinal()
		{
			setUpInternalException();
			// Even setting an ordinal on a fresh element is routed through the failing element
			// space and reported once.
			new Element((BaseSet) m_Session.openSet("S0")).Ordinal = 4;
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}

		[TestAttribute]
		public void  testInternalException_checkSetOrdinal()
		{
			setUpInternalException();
			Element elem = new Element((BaseSet) m_Session.openSet("S0"));
			elem.ElementNr = 1;
			// The checked setter returns false and reports the failure once.
			Assert.False(elem.check_setOrdinal(4));
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
		}

		[TestAttribute]
		public void  testTupleAssign()
		{
			ITuple myTuple = setUp3D();
			// The clone is taken before any labels are set, so both tuples start unassigned and
			// are assigned independently below.
			ITuple assignTuple = myTuple.clone();
			string first = "six";
			string second = "seventeen";
			string third = "cuatro";
			string fourth = "quince";
			string fifth = "aotta";
			string sixth = "elva";
			
			// setTuple assigns the labels in the given tuple positionally, one per dimension.
			myTuple.setTuple(new Bravoza.Tuple(new object[] {first, third, fifth}));
			Assert.AreEqual(first, myTuple[0].Label);
			Assert.AreEqual(third, myTuple[1].Label);
			Assert.AreEqual(fifth, myTuple[2].Label);
			assignTuple.setTuple(new Bravoza.Tuple(new object[] {second, fourth, sixth}));
			Assert.AreEqual(second, assignTuple[0].Label);
			Assert.AreEqual(fourth, assignTuple[1].Label);
			Assert.AreEqual(sixth, assignTuple[2].Label);
			// myTuple now refers to a clone of assignTuple, so it reads the second set of labels.
			myTuple = assignTuple.clone();
			Assert.AreEqual(second, myTuple[0].Label);
			Assert.AreEqual(fourth, myTuple[1].Label);
			Assert.AreEqual(sixth, myTuple[2].Label);
			assignTuple.close();
			myTuple.close();
		}

		[TestAttribute]
		public void  testAssignElementNotExist()
		{
			ITuple myTuple = setUp3D();
			ITuple assignTuple = myTuple.clone();
			string first = "six";
			string second = "seventeen";
			string third = "cuatro";
			string fourth = "quince";
			string fifth = "aotta";
			string sixth = "elva";
			
			myTuple.setTuple(new Bravoza.Tuple(new object[] {first, third, fifth}));
			assignTuple.setTuple(new Bravoza.Tuple(new object[] {second, fourth, sixth}));
			// Unlike an unassigned element, an emptied element reads its label as an empty string
			// without throwing.
			myTuple[0].setEmpty();
			Assert.AreEqual("", myTuple[0].Label);

			// Assigning an empty label copies the empty state to the other tuple. Setting ""
			// directly, as below, empties an element as well.
			assignTuple[0].Label = myTuple[0].Label;
			Assert.AreEqual("", assignTuple[0].Label);

			myTuple[1].Label = "";
			Assert.AreEqual("", myTuple[1].Label);
			
			assignTuple.close();
			myTuple.close();
		}
		
		[TestAttribute]
		public void  testReadUninitializedElement()
		{
			// The tuple from setUp3D is unassigned in every position, so each read below must
			// raise BravozaInvalidUseException.
			ITuple myTuple = setUp3D();
			try
			{
				int i = myTuple[0].Ordinal;
				Assert.Fail("expected an exception");
			}
			catch (BravozaInvalidUseException)
			{ /* expected */
			}
			// Each read is repeated so that a second access on the same unassigned element also
			// throws.
			try
			{
				int i = myTuple[0].Ordinal;
				Assert.Fail("expected an exception");
			}
			catch (BravozaInvalidUseException)
			{ /* expected */
			}
			
			try
			{
				string label = myTuple[0].Label;
				Assert.Fail("expected an exception");
			}
			catch (BravozaInvalidUseException)
			{ /* expected */
			}
			try
			{
				string label = myTuple[0].Label;
				Assert.Fail("expected an exception");
			}
			catch (BravozaInvalidUseException)
			{ /* expected */
			}

			// We get an integer element of an empty set
			initInt1D(false);
			// An IntElement is built over SubInt with the extra constructor argument true. Its
			// integer label reads must throw just like the textual reads above.
			IntElement myIntElement = new IntElement(getBaseSet("SubInt"), true);
			
			try
			{
				int i = myIntElement.IntLabel;
				Assert.Fail("expected an exception");
			}
			catch (BravozaInvalidUseException)
			{ /* expected */
			}
			try
			{
				int i = myIntElement.IntLabel;
				Assert.Fail("expected an exception");
			}
			catch (BravozaInvalidUseException)
			{ /* expected */
			}
		}

		[TestAttribute]
		public void  testArray()
		{
			// Only declares two rectangular arrays and makes no assertions.
			int[,] ary1 = new int[2, 3];

			int[,]  ary2 = new int[2, 3]{ {1, 2, 3}, {4, 5, 6} };
		}

        /// <summary>
        /// Tests the copy function of ElementValue
        /// </summary>
        [TestAttribute]
        public void testCopy()
        {
            // The 3D domain sets are loaded, and a 2D element parameter ElPar over T2 is added, so
            // the data can hand out element values and iterators.
            initDomainSets3D();
            m_MockSes.addData(getMockElementData2D("ElPar", false, "T2"), m_RunThreadState);
            IDataView elParData = (IDataView)m_Session.openMultiDim("ElPar");

            // createElementValue yields an element with no position yet. It serves both as a copy
            // target and as an invalid source.
            IElement unsetElem = elParData.createElementValue();
            IIterator iter = elParData.createIterator();
            
            // After one step, the iterator sits on the first entry, whose element carries the
            // label tvao.
            iter.next();
            unsetElem.copy(iter.Element);
            Assert.AreEqual("tvao", unsetElem.Label);

            IElement setElem = elParData.createElementValue();
            // Copying from an element that has no position must raise BravozaException.
            try
            {
                unsetElem.copy(setElem);
                Assert.Fail("Expected an exception because the source is not set to a position");
            }
            catch (BravozaException) { }
        }


        /// <summary>
        /// Tests the clone function of IElement
        /// </summary>
        [TestAttribute]
        public void testElementClone()
        {
            initDomainSets3D();
            m_MockSes.addData(getMockElementData2D("ElPar", false, "T2"), m_RunThreadState);
            IDataView elParData = (IDataView)m_Session.openMultiDim("ElPar");

            IIterator iter = elParData.createIterator();
            iter.next();
            // Cloning a positioned element yields an independent element with the same label.
            // Cloning an unpositioned one throws.
            IElement goodClone = iter.Element.clone();
            Assert.AreEqual("tvao", goodClone.Label);

            IElement badElem = elParData.createElementValue();
            try
            {
                badElem.clone();
                Assert.Fail("Expected an exception because the element is not set to a position");
            }
            catch (BravozaException) { }
        }

        /// <summary>
        /// Tests copy function of an integer element
        /// </summary>
        [TestAttribute]
        public void testIntElementCopy()
        {
            initInt1D(false);
            // The scalar stores element number 1073741828 in SubInt. The test expects it to read
            // back as integer label 6.
            m_MockSes.addData(new MockScalar("ElScal", m_MockSes, 1073741828, "SubInt", false));
            IScalarData elScal = m_Session.openScalar("ElScal");

            IElement unsetElem = elScal.createElementValue();
            unsetElem.copy(elScal.Element);
            Assert.AreEqual(6, unsetElem.IntLabel);

            IElement setElem = elScal.createElementValue();
            // An element value fresh from createElementValue has no position, so copying from it
            // must raise BravozaException.
            try
            {
                unsetElem.copy(setElem);
                Assert.Fail("Expected an exception because the source is not set to a position");
            }
            catch (BravozaException) { }
        }

        /// <summary>
        /// Tests clone function of an integer element
        /// </summary>
        [TestAttribute]
        public void testIntElementClone()
        {
            initInt1D(false);
            m_MockSes.addData(new MockScalar("ElScal", m_MockSes, 1073741828, "SubInt", false));
            IScalarData elScal = m_Session.openScalar("ElScal");

            // Cloning the scalar's own element keeps integer label 6. Cloning a fresh element
            // value that has no position throws.
            IElement goodClone = elScal.Element.clone();
            Assert.AreEqual(6, goodClone.IntLabel);

            IElement badElem = elScal.createElementValue();
            try
            {
                badElem.clone();
                Assert.Fail("Expected an exception because the element is not set to a position");
            }
            catch (BravozaException) { }
        }
	}
}
