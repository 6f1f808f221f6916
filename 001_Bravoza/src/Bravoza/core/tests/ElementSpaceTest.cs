using System;
using NUnit.Framework;
using log4net;

namespace Bravoza.core.tests {
	[TestFixture]
	internal class ElementSpaceTest : UnitBaseTest {

		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		[SetUp]
		public void setUp() {
			setUpTest();
		}

		[TearDown]
		public void tearDown() {
			tearDownTest();
		}

		private ElementSpace getElementSpace(string name) {
			try {
				return m_Session.getCreateElementSpace(name);
			} catch (InternalException) {
				// A failure to create the element space falls outside what these tests check, so
				// it fails the test at once.
				Assert.Fail("This is not what this test is about!");
				return null;
			}
		}

		[Test]
		public void testSlowGetLabels() {
			if (logger.IsInfoEnabled) {
				logger.Info("testSlowGetLabels");
			}
			// add an ElementSpace with a delayed labelserver
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels, 4, 20));

			// Add a set, so getLabel will be requested asynchronously
			m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
			BaseSet set = (BaseSet)m_Session.openSet("S0");
			int idx = 0;
			try {
				idx = set.internalAddLabel("fifteen");
			} catch (InternalException e) {
				Assert.Fail("did not expect this error!"+e.Message);
			}
			// With the slow label server (the 4 and 20 arguments) no error is set, so adding an
			// unknown label still succeeds and gives -1.
			Assert.AreEqual(-1, idx);
		}

		[Test]
		[Ignore("This test is too timing dependent and can fail when the test machine is running too slow")]
		public void testSlowGetLabel_TimeOut() {
			if (logger.IsInfoEnabled) {
				logger.Info("testSlowGetLabel_TimeOut");
			}
			// add an ElementSpace with a delayed labelserver
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels, 4, 20));

			// This timeout is set against the same slow label server, so waiting for the labels
			// runs out and the ignore handler gets a single timeout message.
			m_Session.Timeout = 10;
			// Add a set, so getLabel will be requested asynchronously
			userIgnoreError();
			m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
			BaseSet set = (BaseSet)m_Session.openSet("S0");
			try {
				set.internalAddLabel("fifteen");
				Assert.Fail("expected an Internal Exception");
			} catch (InternalException ex) {
				// The exception is passed to the error handler by hand so the mode chosen by
				// userIgnoreError sends it to m_MockCB.
				set.m_ErrorHandler.handleException(ex);
			}
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual(BravozaMessageCode.AM_Communication, m_MockCB.m_Messages[0].Code);
			Assert.AreEqual("S0: Timeout while waiting for labels.", m_MockCB.m_Messages[0].Message);
		}

		[Test]
		public void testSlowGetLabels_Throw() {
			// add an ElementSpace with a delayed labelserver
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels, 4, 25));
			// setDefaultError makes the label server fail; through the public add this comes out
			// as an BravozaException.
			m_MockSes.getMockElementspace("S0").m_ErrorSetter.setDefaultError();
			// Add a set, so getLabel will be requested asynchronously
			m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
			ISetData set = m_Session.openSet("S0");
			try {
				set.add("fifteen");
				Assert.Fail("expected a throw because the labels in elementspace could not be received properly");
			} catch (BravozaException) {
				// the correct behavior
			}
		}

		[Test]
		public void testSlowGetLabels_Close() {
			userCloseSessionOnError();
			// add an ElementSpace with a delayed labelserver
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels, 4, 25));
			m_MockSes.getMockElementspace("S0").m_ErrorSetter.setDefaultError();
			// Add a set, so getLabel will be requested asynchronously
			m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
			BaseSet set = (BaseSet)m_Session.openSet("S0");
			try {
				set.internalAddLabel("fifteen");
				Assert.Fail("expected an Internal Exception");
			} catch (InternalException ex) {
				set.m_ErrorHandler.handleException(ex);
			}
			// In close-session mode the error goes to the session-close callback, not to m_MockCB.
			Assert.True(m_MockCallBackSessionClose.m_Messages.Count > 0);
		}

		[Test]
		public void testSlowGetLabels_Ignore() {
			userIgnoreError();
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels, 4, 25));
			m_MockSes.getMockElementspace("S0").m_ErrorSetter.setDefaultError();
			// Add a set, so getLabel will be requested asynchronously
			m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
			BaseSet set = (BaseSet)m_Session.openSet("S0");
			try {
				set.internalAddLabel("fifteen");
				Assert.Fail("expected an Internal Exception");
			} catch (InternalException ex) {
				set.m_ErrorHandler.handleException(ex);
			}
			Assert.True(m_MockCB.m_Messages.Count > 0);
		}

		[Test]
		public void testGetLabel() {
			if (logger.IsInfoEnabled) {
				logger.Info("testGetLabel");
			}
			// add an ElementSpace with a labelserver
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "en", labels));

			ElementSpace e = getElementSpace("en");
			Assert.NotNull(e);
			string label = null;
			try {
				label = e.getLabel(5);
			} catch (InternalException) {
				Assert.Fail("Did not expect an InternalException!");
			}
			Assert.AreEqual(label, "five");
			string label2 = null;
			try {
				label2 = e.getLabel(11);
			} catch (InternalException) {
				Assert.Fail("Did not expect an InternalException!");
			}
			// An element number past the end of the labels gives an empty string, not an
			// exception.
			Assert.AreEqual(label2, "");
		}
		
		[Test]
		public void testHoles() {
			if (logger.IsInfoEnabled) {
				logger.Info("testHoles");
			}
			// get holes
			string[] labels = { "zero", "", "two", "", "four", "five", "", "seven", "eight", "" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "en", labels));
			LabelElementSpace e = (LabelElementSpace)getElementSpace("en");
			Assert.NotNull(e);

			try {
				// test ordinals
				int el0 = e.ordToElNr(1);
				int el1 = e.ordToElNr(2);
				int el4 = e.ordToElNr(4);
				int el2 = e.ordToElNr(3);
				int el8 = e.ordToElNr(7);
				Assert.AreEqual(0, el0);
				Assert.AreEqual(2, el1);
				Assert.AreEqual(5, el4);
				Assert.AreEqual(4, el2);
				// -538976289 is the number ordToElNr returns for ordinal 7 here, which has no
				// element behind it; elNrToOrd turns this number back into
				// Element.OrdinalUndefined further down.
				Assert.AreEqual(BaseElement.ElementNotPresent, el8);
				// test back again
				setStoredElement(el0);
				// Ordinals count from 1 and skip the empty labels, so element numbers 0, 2, 4 and
				// 5 map to ordinals 1, 2, 3 and 4.
				Assert.AreEqual(1, e.elNrToOrd());
				setStoredElement(el1);
				Assert.AreEqual(2, e.elNrToOrd());
				setStoredElement(el2);
				Assert.AreEqual(3, e.elNrToOrd());
				setStoredElement(el4);
				Assert.AreEqual(4, e.elNrToOrd());
				setStoredElement(el8);
				Assert.AreEqual(Element.OrdinalUndefined, e.elNrToOrd());
				// fixup tests
				Assert.AreEqual(false, e.isInteger());
				Assert.False(e.validElNr(-1));
				Assert.False(e.validElNr(99));
				Assert.True(e.validElNr(0));
				Assert.True(e.validElNr(8));
				// Element number 3 holds an empty label, so it is not valid even though it lies
				// inside the range.
				Assert.False(e.validElNr(3));
			} catch (InternalException) {
				Assert.Fail("Did not expect an InternalException!");
			}
		}

		[Test]
		public void testGetElement() {
			if (logger.IsInfoEnabled) {
				logger.Info("testGetElement");
			}
			// add an ElementSpace with a labelserver
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "en", labels));
			ElementSpace e = getElementSpace("en");
			Assert.NotNull(e);

			// test blocking getElement
			try {
				Assert.AreEqual(5, e.getElement("five"));
				// getElement on an unknown label returns the same -538976289 value that ordToElNr
				// gave for a missing ordinal, not an exception.
				Assert.AreEqual(e.getElement("eleven"), BaseElement.ElementNotPresent);
				// test non-blocking obtain
				bool found = e.obtainElement("five");
				Assert.AreEqual(5, getStoredElement());
				// obtainElement returns false for a label that is already known; the element
				// number itself is read back through getStoredElement.
				Assert.False(found);
				bool notFound = e.obtainElement("eleven");
				Assert.Less(getStoredElement(), 0);
				// The first obtainElement of an unknown label stores a negative temporary number
				// and returns true.
				Assert.True(notFound);
				bool notFound1 = e.obtainElement("eleven");
				Assert.Less(getStoredElement(), 0);
				// Asking again for the same unknown label reuses the stored negative number, so
				// the result is false this time.
				Assert.False(notFound1);
				// test case insensitiveness
				Assert.AreEqual(5, e.getElement("FIve"));
				// The lookup ignores case, so "elevEn" hits the temporary element made for
				// "eleven" above and returns false.
				Assert.False(e.obtainElement("elevEn"));
			} catch (InternalException) {
				Assert.Fail("Did not expect an InternalException!");
			}
		}
		
		[Test]
		public void testErrorThrow() {
			if (logger.IsInfoEnabled) {
				logger.Info("testErrorThrow");
			}
			// add an ElementSpace with a labelserver
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "en", labels));
			m_MockSes.getMockElementspace("en").m_ErrorSetter.setDefaultError();
			ElementSpace e = getElementSpace("en");
			Assert.NotNull(e);

			try {
				e.getElement("five");
				Assert.Fail("expected an exception");
			} catch(InternalException) {
				// correct behavior
			}
		}
		
		[Test]
		public void testErrorIgnore() {
			if (logger.IsInfoEnabled) {
				logger.Info("testErrorIgnore");
			}
			userIgnoreError();
			// add an ElementSpace with a labelserver
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "en", labels));
			m_MockSes.getMockElementspace("en").m_ErrorSetter.setDefaultError();
			ElementSpace e = getElementSpace("en");
			Assert.NotNull(e);

			try {
				e.getElement("five");
				Assert.Fail("expected an internal exception");
			} catch (InternalException ex) {
				m_Session.m_ErrorHandler.handleException(ex);
			}
			// default error message is used
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			// The label server's default error text is reported with the element space name in
			// front of it.
			Assert.AreEqual("en: muhahahahahaha", m_MockCB.m_Messages[0].Message);
		}
		
		[Test]
		public void testErrorClose() {
			if (logger.IsInfoEnabled) {
				logger.Info("testError");
			}
			userCloseSessionOnError();
			// add an ElementSpace with a labelserver
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "en", labels));
			m_MockSes.getMockElementspace("en").m_ErrorSetter.setDefaultError();
			ElementSpace e = getElementSpace("en");
			Assert.NotNull(e);

			try {
				e.getElement("five");
				Assert.Fail("expected an internal exception");
			} catch (InternalException ex) {
				m_Session.m_ErrorHandler.handleException(ex);
			}
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}
		
		[Test]
		public void testIntegerElementSpace() {
			if (logger.IsInfoEnabled) {
				logger.Info("testIntegerElementSpace");
			}
			IntegerElementSpace i = new IntegerElementSpace(m_Session);
			Assert.AreEqual(true, i.isInteger());
			try {
				Assert.False(i.validElNr(-999));
				Assert.True(i.validElNr(999));
				// In an integer space, element numbers 0 and 1 are rejected and 2 is accepted; any
				// large positive number counts as valid.
				Assert.False(i.validElNr(0));
				Assert.False(i.validElNr(1));
				Assert.True(i.validElNr(2));
			} catch (InternalException) {
				Assert.Fail("This is not what this test is about");
			}
		}
		
		[Test]
		public void testRealizeLabels() {
			if (logger.IsInfoEnabled) {
				logger.Info("testRealizeLabels");
			}
			// add an ElementSpace with a labelserver
			string[] labels = { "zero", "one" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "en", labels));
			LabelElementSpace e = (LabelElementSpace)getElementSpace("en");

			try {
				e.obtainElement("two");
				Assert.Less(getStoredElement(), 0);
				// now realize this element
				try {
					// flushAll turns the temporary negative number for "two" into a real positive
					// element number.
					m_Session.flushAll(true);
				} catch (InternalException) {
					Assert.Fail("This is not what this test is about!");
				}
				e.obtainElement("two");
				Assert.Greater(getStoredElement(), 0);
			} catch (InternalException) {
				Assert.Fail("Did not expect an InternalException!");
			}
		}
		
		[Test]
		public void testFlushSets() {
			if (logger.IsInfoEnabled) {
				logger.Info("testFlushSets");
			}
			// this test uses the undefined ElementSpaces of the domains for all sets/parameters in the managed set structure
			// the undefined space is a basic integer space, so we cannot 'realize' elements in it!
			ElementSpace domain = getElementSpace("Integers");

			string newLabel = "zxcvbnm";
			initSparse3D();
			LabelElementSpace es0 = (LabelElementSpace)getElementSpace("S0");
			try {
				es0.getElement("one");
			} catch (InternalException) {
				Assert.Fail("Did not expect an InternalException!");
			}
			LabelElementSpace es1 = (LabelElementSpace)getElementSpace("S1");
			LabelElementSpace es2 = (LabelElementSpace)getElementSpace("S2");
			// add a new element to T0 (domain is {{S0},S1})
			ISetData tt0 = m_Session.openSet("T0");
			// open and close a burst to fill 'free' buffer
			IElement elburst = tt0.createElement();
			// Checking contains on a burst element and closing it fills the free buffer before the
			// new label is added.
			tt0.contains(elburst);
			elburst.close();

			// create a new element, that will ripple through to T0 (with label newLabel)
			es0.obtainElement(newLabel);
			Assert.Less(getStoredElement(),0);
			int es0Index = getStoredElement();
			es2.obtainElement(newLabel);
			int es2Index = getStoredElement();
			// Temporary numbers are negative and handed out in decreasing order across element
			// spaces, so the one obtained later in S2 is below the one in S0.
			Assert.Less(es2Index,es0Index);

			// create set T0, with the following structure (note that s0 is the sparse set that is created)
			BaseTuple t0 = createTuple3D();
			// set same index for sparse set, and set the others to be the same as well
			t0[0].nocheck_setLabel(newLabel);
			// parameter T2 has a domain of {{s0},S2}
			m_MockSes.addData(getMockElementData2D("P", false, "T2"),m_RunThreadState);
			IMultiDimData t2 = m_Session.openMultiDim("P");
			Element t2el = (Element)t2.createElementValue();
			t2el.nocheck_setLabel(newLabel);
			BaseTuple t2tpl = createTuple2D();
			t2tpl[0].nocheck_setLabel(newLabel);
			t2tpl[1].nocheck_setLabel("uno");
			t2.setValue(t2tpl, t2el);

			// the newlabel is added to S0 which is the index (also part of s1)
			tt0.add(newLabel);
			try {
				// Only the Integers domain is flushed here; the assertions below show the
				// temporary numbers in S0 and S2 are unchanged afterwards.
				domain.flushSetInserts(1);
			} catch (Session.FlushException) {
				Assert.Fail("Did not expect a FlushException!");
			}
			int es0El = 0, es2El = 0;
			// we realize these and save in elements

			try {
				es0.obtainElement(newLabel);
				es0El = getStoredElement();
				es2.obtainElement(newLabel);
				es2El = getStoredElement();
			} catch (InternalException) {
				Assert.Fail("This is not what this test is about");
			}
			// which are still the numbers that we created the parameter with
			Assert.AreEqual(es0El, es0Index);
			Assert.AreEqual(es2El, es2Index);

			// and so are the indices of T0
			Assert.AreEqual(es0Index, ((Element)t0[0]).ElementNr);
			string label = t0[0].Label;
			Assert.AreEqual(newLabel, label);
			// parameters P have the same situation
			Assert.AreEqual(es2Index, t2el.ElementNr);
			label = t2el.Label;
			Assert.AreEqual(newLabel, label);
			int tempNrsInBuf = tempNrsInBuffer((MultiDimAdmin)t2);
			// Parameter P still holds one value keyed by a temporary number, so one temp number
			// sits in its buffer.
			Assert.AreEqual(tempNrsInBuf, 1);

			// Flushing S1 also leaves the temporary numbers as they were, as the checks below
			// repeat.
			es1.flushSetInserts(2);
			// the situation remains the same
			es0.obtainElement(newLabel);
			es0El = getStoredElement();
			es2.obtainElement(newLabel);
			int es2El2 = getStoredElement();
			// which are still the numbers that we created the parameter with
			Assert.AreEqual(es0El, es0Index);
			Assert.AreEqual(es2El2, es2Index);

			// and so are the indices of T0
			Assert.AreEqual(es0Index, ((Element)t0[0]).ElementNr);
			label = t0[0].Label;
			Assert.AreEqual(newLabel, label);
			// parameters P have the same situation
			Assert.AreEqual(es2Index, t2el.ElementNr);
			label = t2el.Label;
			Assert.AreEqual(newLabel, label);
			tempNrsInBuf = tempNrsInBuffer((MultiDimAdmin)t2);
			Assert.AreEqual(1, tempNrsInBuf);

			// the sets T0, T1 and T2 have not been flushed yet
			Assert.AreEqual(0, m_MockSes.getMockData("T0").m_FlushCount);
			Assert.AreEqual(0, m_MockSes.getMockData("T1").m_FlushCount);
			Assert.AreEqual(0, m_MockSes.getMockData("T2").m_FlushCount);
			try {
				// flushAll realizes the new label; only T0 had an add and is the only one flushed.
				m_Session.flushAll(true);
			} catch (InternalException) {
				Assert.Fail("This is not what this test is about!");
			}
			Assert.AreEqual(1, m_MockSes.getMockData("T0").m_FlushCount);
			Assert.AreEqual(0, m_MockSes.getMockData("T1").m_FlushCount);
			Assert.AreEqual(0, m_MockSes.getMockData("T2").m_FlushCount);
			// now the elements (and their indices) are realized
			es0.obtainElement(newLabel);
			int es0Index2 = getStoredElement();
			es2.obtainElement(newLabel);
			int es2Index2 = getStoredElement();
			Assert.Greater(es0Index2, 0);
			Assert.Greater(es2Index2, 0);
			// and so are the indices of T0
			Assert.AreEqual(es0Index2, ((Element)t0[0]).ElementNr);
			label = t0[0].Label;
			Assert.AreEqual(newLabel, label);
			// parameters P have the same situation
			Assert.AreEqual(es2Index2, t2el.ElementNr);
			label = t2el.Label;
			Assert.AreEqual(newLabel, label);
			// param's have been flushed so tempnrs cleared
			tempNrsInBuf = tempNrsInBuffer((MultiDimAdmin)t2);
			// After the flush, the parameter buffer holds no temporary numbers.
			Assert.AreEqual(0, tempNrsInBuf);
		}
		
		[Test]
		public void testRequestNrGetLabels() {
			// add an ElementSpace with a delayed labelserver
			string[] labels = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, "S0", labels, 4, 25));
			// A 1 ms timeout against the 25 ms delay makes the first request fail every time
			// unless the machine stalls.
			m_Session.Timeout = 1;
			userIgnoreError();
			// Add a set, so getLabel will be requested asynchronously
			m_MockSes.addData(new MockSet(m_MockSes, "S0", false), m_RunThreadState);
			BaseSet set = (BaseSet)m_Session.openSet("S0");
			try {
				set.internalAddLabel("fifteen");
				Assert.Fail("expected an Internal Exception, BUT: this test may Fail when it is running too slow");
			} catch (InternalException ex) {
				m_Session.m_ErrorHandler.handleException(ex);
			}
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("S0: Timeout while waiting for labels.", m_MockCB.m_Messages[0].Message);

			m_Session.Timeout = 10000;
			// add some holes
			m_MockSes.getMockElementspace("S0").m_Labels[0] = "";
			m_MockSes.getMockElementspace("S0").m_Labels[5] = "";
			// new request
			set.getElementSpace().onChanged();
			
			try {
				int idx = set.internalAddLabel("zero");
				// -842150451 must never come back; label "zero" is now a hole, so it gets a new
				// negative temporary number.
				Assert.AreNotEqual(idx, BaseElement.UninitializedElement);
				Assert.Less(idx, 0);
			} catch (InternalException) {
				Assert.Fail("Did not expect an InternalException!");
			}
		}
		
		[Test]
		public void testNewElementFromOtherElSpaceWhichGetsFlushed() {
			initSparse3D();
			ISetData t0 = m_Session.openSet("T0");
			ISetData t1 = m_Session.openSet("T1");
			IElement el = t1.createElement();
			el.Label = "quince";
			t1.add("new");
			try {
				// The buffer is reserved while "quince" and "new" are still unflushed, so adding
				// the label to T0 runs under that reservation.
				m_Session.reserveBuffer(1600);
			} catch (InternalException) {
				Assert.Fail();
			}
			t0.add(el.Label);
		}
	}
}
