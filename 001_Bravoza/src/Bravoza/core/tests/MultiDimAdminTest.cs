/*
 * NUnit tests drive a MultiDimAdmin opened from a mock session over data named P, checking how
 * filters, views, iterators and tuples derived from it behave. Each test builds the admin through
 * one of the two helpers below, which register mock data and open it through the session. Tests
 * then restrict positions on a filter, open views or iterators, and assert on dimensions, string
 * forms, cardinalities, iterator status and messages collected by the mock callback. Error tests
 * arm the mock view's error setter and call userIgnoreError, so that failed writes show up as
 * callback messages at setValue, flush, sync or updateData time.
 */
namespace Bravoza.core.tests
{
	using Spring.Threading;
	using NUnit.Framework;
	using log4net;

	/// <summary>
	/// Session, mock session, callback and thread state come from UnitBaseTest; setUp and tearDown
	/// wrap every test in the base class's setUpTest and tearDownTest.
	/// </summary>
	[TestFixture]
	internal class MultiDimAdminTest : UnitBaseTest
	{
		/// <summary>
		/// Logger of this class
		/// </summary> 
		static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Constructor.
		/// </summary> 
		public MultiDimAdminTest()
		{ 
		}

		/// <summary>
		/// Set up for each test.
		/// </summary>
		[SetUp]
		public void setUp()
		{
			setUpTest();
		}
		/// <summary>
		/// Tear down after each test.
		/// </summary>
		[TearDown]
		public void tearDown()
		{
			tearDownTest();
		}

		/// <summary>
		/// initDomainSets3D prepares the domain sets, then three-dimensional mock data is
		/// registered as P and opened through the session. The cast relies on openMultiDim
		/// returning a MultiDimAdmin. Later tests rely on this data, for example the element
		/// 'one','uno','en' holding 1.
		/// </summary>
		private MultiDimAdmin setUp3D()
		{
			initDomainSets3D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			return (MultiDimAdmin) m_Session.openMultiDim("P");
		}

		/// <summary>
		/// Same flow as setUp3D, but registers element data from getMockElementData2D tied to T2;
		/// the WithRange close tests repeat the close checks on this data.
		/// </summary>
		private MultiDimAdmin setUpElement()
		{
			initDomainSets3D();
			m_MockSes.addData(getMockElementData2D("P", false, "T2"), m_RunThreadState);
			return (MultiDimAdmin) m_Session.openMultiDim("P");
		}

		[Test]
		public void testCloseAdmin()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "one");
			IDataView view1= adm.openView(filter);
			// In the string form, position 0 restricted to a single label prints as @'one' and the
			// unrestricted positions print as *.
			Assert.AreEqual("P'(@'one',*,*)", view1.ToString());
			filter.restrict(0, "two");
			// This second view is never stored, so only closing the admin can release it.
			adm.openView(filter);
			// the exercise
			filter.close();
			// Closing the filter and then the admin must leave exactly one retrieved data entry in
			// the session, even though neither view was closed on its own.
			adm.close();
			// check closed state
			Assert.AreEqual(1, m_Session.m_RetrievedData.Count);
		}

		[Test]
		public void testCloseIterator()
		{
			MultiDimAdmin adm= setUp3D();
			IIterator it= adm.createIterator();
			// The iterator is advanced once before it is closed, so the close path covers an
			// iterator that has already started.
			it.next();
			// the exercise
			it.close();
			adm.close();
			// check closed state
			Assert.AreEqual(1, m_Session.m_RetrievedData.Count);
		}

		[Test]
		public void testCloseAdminWithRange()
		{
			// Same steps as testCloseAdmin, but on the element data from setUpElement.
			MultiDimAdmin adm= setUpElement();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "one");
			adm.openView(filter);
			filter.restrict(0, "two");
			adm.openView(filter);
			// the exercise
			filter.close();
			adm.close();
			// check closed state
			Assert.AreEqual(1, m_Session.m_RetrievedData.Count);
		}

		[Test]
		public void testCloseView()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "one");
			IDataView view1= adm.openView(filter);
			filter.restrict(0, "two");
			adm.openView(filter);
			// the exercise
			view1.close();
			filter.close();
			adm.close();
			// check closed state
			Assert.AreEqual(1, m_Session.m_RetrievedData.Count);
		}

		[Test]
		public void testCloseViewWithRange()
		{
			MultiDimAdmin adm= setUpElement();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "one");
			IDataView view1= adm.openView(filter);
			filter.restrict(0, "two");
			adm.openView(filter);
			// the exercise
			view1.close();
			filter.close();
			adm.close();
			// check closed state
			Assert.AreEqual(1, m_Session.m_RetrievedData.Count);
		}
  
		/// <summary>
		/// Ignored under the label ScalarView. Each further restricted position should lower the
		/// view dimension by one, from 2 down to 0, where the view becomes an IScalarDataView.
		/// </summary>
		[Test, Ignore("ScalarView")]
		public void testDimension()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			// test 2 needed dep sets
			filter.restrict(0, "one");
			IDataView view1= adm.openView(filter);
			Assert.AreEqual(2, view1.Dimension);
			// test 1 needed dep sets
			filter.restrict(1, "dos");
			IDataView view2= adm.openView(filter);
			Assert.AreEqual(1, view2.Dimension);
			// test no needed dep sets
			filter.restrict(2, "tre");
			IDataView view3= adm.openView(filter);
			Assert.AreEqual(0, view3.Dimension);
			Assert.True(view3 is IScalarDataView);
			filter.close();
			adm.close();
		}

		[Test]
		public void testIteratorView()
		{
			// First dimension restricted to 'one'
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "one");
			IIterator it= adm.createIterator(filter);
			// With position 0 fixed, the iterator runs over the two free positions. Both the
			// iterator and its tuples have dimension 2, and the tuple elements belong to index
			// domains 1 and 2.
			Assert.AreEqual(2, it.Dimension);
			ITuple tup= it.createTuple();
			Assert.AreEqual(2, tup.Dimension);
			Tuple t1= (Tuple)tup;
			Assert.AreEqual(t1.internalGetElement(0).getSet(), adm.getIndexDomain(1));
			Assert.AreEqual(t1.internalGetElement(1).getSet(), adm.getIndexDomain(2));
			tup.close();
			it.next();
			// The first element of the restricted iteration is 'one','uno','en', with value 1.
			Assert.AreEqual("P'(@'one','uno','en'): 1", it.ToString());
			filter.close();

			// Base set on 1st dimension
			int[] vals= {4, 7, 9};
			// Restricting position 0 to a set instead of a label leaves it iterable. The dimension
			// becomes 3, and the tuple's first element belongs to SubT rather than to an index
			// domain.
			m_MockSes.addData(new MockSet(m_MockSes, "SubT", "T0", vals, false), m_RunThreadState);
			ISetData subt= m_Session.openSet("SubT");
			IFilter filter1= adm.createFilter();
			filter1.restrict(0, subt);
			IIterator it1= adm.createIterator(filter1);
			Assert.AreEqual(3, it1.Dimension);
			ITuple tup1= it1.createTuple();
			Assert.AreEqual(3, tup1.Dimension);
			Tuple t2= (Tuple)tup1;
			Assert.AreEqual(t2.internalGetElement(0).getSet(), subt);
			Assert.AreEqual(t2.internalGetElement(1).getSet(), adm.getIndexDomain(1));
			Assert.AreEqual(t2.internalGetElement(2).getSet(), adm.getIndexDomain(2));
			tup1.close();
			filter1.close();
			subt.close();

			// scalar data view
			IFilter filter2= adm.createFilter();
			// Fixing all three positions gives dimension 0. The iterator yields exactly one value,
			// 1.0, and the second next returns false.
			filter2.restrict(0, "one");
			filter2.restrict(1, "uno");
			filter2.restrict(2, "en");
			IIterator it2= adm.createIterator(filter2);
			Assert.AreEqual(0, it2.Dimension);
			Assert.AreEqual(true, it2.next());
            double val= it2.Double;
            Assert.AreEqual(1.0, val,0.0001);
            
			Assert.AreEqual(false, it2.next());			
			filter2.close();
			adm.close();
			// After the filters and the admin are closed, one retrieved entry remains, as in the
			// close tests.
			Assert.AreEqual(1, m_Session.m_RetrievedData.Count);
		}

		[Test]
		public void testIteratorOutOfDate()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "one");
			IIterator it= adm.createIterator(filter);
			Assert.True(it.next());
			MultiDimIterator itr= (MultiDimIterator) it;
			IFilter filter1= adm.createFilter();
			filter1.restrict(2, "fem");
			IDataView view1= adm.openView(filter1);
			// A write through another view of the same admin, once flushed, marks the running
			// iterator OutofDate.
			view1.insert(new Bravoza.Tuple("twentythree", "AchtUndDreizig"), 38.23);
			view1.flush();
			Assert.AreEqual(MultiDimIterator.IteratorStatus.OutofDate, itr.m_ItStat);
			adm.close();
		}

		[Test]
		public void testIteratorOnView()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "one");
			// An iterator created from a view has the view's dimension, here 2 because position 0
			// is fixed.
			IIterator it= adm.openView(filter).createIterator();
			Assert.True(it.next());
			Assert.AreEqual(2, it.Dimension);
			it.close();
		}

		[Test]
		public void testIteratorOnViewOutOfDate()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "one");
			IDataView view= adm.openView(filter);
			IIterator it= view.createIterator();
			Assert.True(it.next());
			MultiDimIterator itr= (MultiDimIterator) it;
			// A write made through the admin and flushed also marks an iterator that belongs to a
			// view as OutofDate.
			adm.setValue(new Bravoza.Tuple("one", "uno", "en"), 11.1);
			adm.flush();
			Assert.AreEqual(MultiDimIterator.IteratorStatus.OutofDate, itr.m_ItStat);
			view.close();
		}

		[Test]
		public void testEmptyMain()
		{
			// First dimension
			MultiDimAdmin adm= setUp3D();
			IFilter filter1= adm.createFilter();
			filter1.restrict(0, "one");
			filter1.restrict(1, "uno");
			MultiDimView view1= (MultiDimView)adm.openView(filter1);
			filter1.restrict(2, "en");
			// With all three positions restricted, openView returns a scalar view, which this cast
			// depends on.
			BaseScalarDataView scal= (BaseScalarDataView) adm.openView(filter1);
			double val= scal.Double;
			Assert.AreEqual(1, val, 0.1); // value in mock is 1
			Assert.AreEqual(1, scal.m_Card);
			// A one-element tuple is enough for view1, since only position 2 is free in it; the
			// write fills the view's buffer.
			view1.setValue(new Bravoza.Tuple("fyra"), 5);
			Assert.IsNotNull(view1.m_Buffer);
			// Emptying the admin drops view1's buffer and sets the cardinality of both views to 0;
			// the scalar value reads 0 afterwards.
			adm.empty();
			Assert.IsNull(view1.m_Buffer);
			Assert.AreEqual(0, view1.m_Card);
			Assert.AreEqual(0, scal.m_Card);
			Assert.AreEqual(0, scal.Double, 0.1);
		}

		[Test]
		public void testEmptyScalarView()
		{
			// First dimension
			MultiDimAdmin adm= setUp3D();
			IFilter filter1= adm.createFilter();
			filter1.restrict(0, "one");
			filter1.restrict(1, "uno");
			MultiDimView view1= (MultiDimView)adm.openView(filter1);
			filter1.restrict(2, "en");
			BaseScalarDataView scal= (BaseScalarDataView) adm.openView(filter1);
			double val= scal.Double;
			Assert.AreEqual(1, val, 0.1); // value in mock is 1
			Assert.AreEqual(1, scal.m_Card);
			view1.setValue(new Bravoza.Tuple("fyra"), 5);
			Assert.IsNotNull(view1.m_Buffer);
			// Emptying only the scalar view keeps view1's buffer object, but that buffer then has
			// cardinality 0.
			scal.empty();
			Assert.IsNotNull(view1.m_Buffer);
			Assert.AreEqual(0, view1.m_Buffer.getCard());

			MultiDimIterator it= (MultiDimIterator) adm.createIterator();
			it.next();
			// Setting a scalar value marks a running admin iterator OutofDate. reset and next
			// restart the iterator so that the second check covers empty on its own.
			scal.setValue(3.7);
			Assert.AreEqual(MultiDimIterator.IteratorStatus.OutofDate, it.m_ItStat);
			it.reset();
			it.next();
			scal.empty();
			Assert.AreEqual(MultiDimIterator.IteratorStatus.OutofDate, it.m_ItStat);
			adm.close();
		}

		[Test]
		public void testEmptyView()
		{
			// First dimension
			MultiDimAdmin adm= setUp3D();
			IFilter filter1= adm.createFilter();
			filter1.restrict(0, "one");
			filter1.restrict(1, "uno");
			MultiDimView view1= (MultiDimView)adm.openView(filter1);
			filter1.restrict(2, "en");
			BaseScalarDataView scal= (BaseScalarDataView) adm.openView(filter1);
			double val= scal.Double;
			Assert.AreEqual(1, val, 0.1); // value in mock is 1
			Assert.AreEqual(1, scal.m_Card);
			// A write through the admin fills m_Main's buffer; emptying view1 then keeps that
			// buffer but leaves it with cardinality 0.
			adm.setValue(new Bravoza.Tuple("one", "uno", "fyra"), 5);
			Assert.IsNotNull(adm.m_Main.m_Buffer);
			view1.empty();
			Assert.IsNotNull(adm.m_Main.m_Buffer);
			Assert.AreEqual(0, adm.m_Main.m_Buffer.getCard());
			MultiDimIterator it= (MultiDimIterator) adm.createIterator();
			it.next();
			// Unlike the scalar-view case, emptying view1 while an admin iterator runs leaves the
			// iterator Running.
			view1.empty();
			Assert.AreEqual(MultiDimIterator.IteratorStatus.Running, it.m_ItStat);
			adm.close();
		}

		[Test]
		public void testToString()
		{
			MultiDimAdmin admin= setUp3D();
			int[] vals= {4, 7, 9};
			m_MockSes.addData(new MockSet(m_MockSes, "SubT", "T0", vals, false), m_RunThreadState);
			ISetData subt= m_Session.openSet("SubT");
			IFilter filter= admin.createFilter();
			filter.restrict(0, subt);
			filter.restrict(2, "en");

			IDataView view1= admin.openView(filter); // empty main
			// A set restriction prints by the set's name, SubT, and a label restriction prints
			// with @. A view iterator and an admin iterator with the same filter print the same
			// first element.
			Assert.AreEqual("P'(SubT,*,@'en')", view1.ToString());
			IIterator it1= view1.createIterator();
			it1.next();
			Assert.AreEqual("P'('four','uno',@'en'): 26", it1.ToString());

			IIterator it= admin.createIterator(filter);
			it.next();
			Assert.AreEqual("P'('four','uno',@'en'): 26", it.ToString());

			// Fixing the remaining positions gives a scalar view. The view, an admin iterator and
			// the view's own iterator all print the same fully restricted form with value 26.
			filter.restrict(0, "four");
			filter.restrict(1, "uno");
			IDataView view2= admin.openView(filter);
			Assert.True(view2 is IScalarDataView);
			Assert.AreEqual("P'(@'four',@'uno',@'en'): 26", view2.ToString());
			IIterator it2= admin.createIterator(filter);
			it2.next();
			Assert.AreEqual("P'(@'four',@'uno',@'en'): 26", it2.ToString());
			IIterator it3= view2.createIterator();
			it3.next();
			Assert.AreEqual("P'(@'four',@'uno',@'en'): 26", it3.ToString());
		}

		[Test]
		public void testErrorFlushInBackGround()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "four");
			IDataView view= adm.openView(filter);
			((MockMultiDim) m_MockSes.getMockData("P")).m_Views[0].m_ErrorSetter.setDefaultError();
			// it throws an error but the user allow it.
			userIgnoreError();
			// The armed error does not reach the callback on setValue, flush or close of the
			// admin; it is reported only once updateData runs, prefixed with the data name P.
			view.setValue(new Bravoza.Tuple("cuatro", "fyra"), 5.0);
			view.flush();
			Assert.AreEqual(0, m_MockCB.m_Messages.Count);
			adm.close();
			Assert.AreEqual(0, m_MockCB.m_Messages.Count);
			m_Session.updateData();
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("P: muhahahahahaha", m_MockCB.m_Messages[0].Message);
		}

		[Test]
		public void testErrorFlushInUpdateData()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "four");
			IDataView view= adm.openView(filter);
			((MockMultiDim) m_MockSes.getMockData("P")).m_Views[0].m_ErrorSetter.setDefaultError();
			// it throws an error but the user allow it.
			userIgnoreError();
			view.setValue(new Bravoza.Tuple("cuatro", "fyra"), 5.0);
			// Without any flush, updateData alone writes the pending value and reports the error
			// once.
			m_Session.updateData();
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("P: muhahahahahaha", m_MockCB.m_Messages[0].Message);
		}
		
		[Test]
		public void testSync()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "four");
			IDataView view= adm.openView(filter);
			MockBaseData bdata= ((MockMultiDim) m_MockSes.getMockData("P")).m_Views[0];
			view.setValue(new Bravoza.Tuple("cuatro", "fyra"), 3.3);
			// adm.flush leaves the mock view's flush count at 0, while sync raises it to 1.
			adm.flush();
			Assert.AreEqual(0, bdata.m_FlushCount);
			adm.sync();
			Assert.AreEqual(1, bdata.m_FlushCount);
			// Now lets give it an error
			bdata.m_ErrorSetter.setDefaultError();
			// it throws an error but the user allow it.
			userIgnoreError();
			view.setValue(new Bravoza.Tuple("cuatro", "fyra"), 4.3);
			view.flush();
			Assert.AreEqual(0, m_MockCB.m_Messages.Count);
			// sync reports the pending error once. A second sync with no new write adds nothing,
			// while a new write followed by sync adds a second message.
			adm.sync();
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			adm.sync();
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			view.setValue(new Bravoza.Tuple("cuatro", "fyra"), 5.3);
			adm.sync();
			Assert.AreEqual(2, m_MockCB.m_Messages.Count);
		}

		[Test]
		public void testErrorFlushforOtherView()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "four");
			IDataView view= adm.openView(filter);
			((MockMultiDim) m_MockSes.getMockData("P")).m_Views[0].m_ErrorSetter.setDefaultError();
			// A second, narrower view is opened after the error has been armed on the first mock
			// view.
			filter.restrict(1, "cuatro");
			IDataView view1= adm.openView(filter);
			// it throws an error but the user allow it.
			userIgnoreError();
			// writing the value will create an error.
			view.setValue(new Bravoza.Tuple("cuatro", "fyra"), 5.0); 
			// this will also give an error
			int card= view1.Cardinality; 
			// While the error stands, reading view1's cardinality returns -1. The write and the
			// read together still produce only one message.
			Assert.AreEqual(-1, card);
			// The first and second view have only one error message, variable and labelspace.
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("P: muhahahahahaha", m_MockCB.m_Messages[0].Message);
			view1.setValue(new Bravoza.Tuple("fyra"), 5.0);
			m_Session.updateData();
			adm.close();
		}

		[Test]
		public void testCombiFlushWriteError()
		{
			MultiDimAdmin adm= setUp3D();
			IFilter filter= adm.createFilter();
			filter.restrict(0, "four");
			IDataView view= adm.openView(filter);
			((MockMultiDim) m_MockSes.getMockData("P")).m_Views[0].m_ErrorSetter.setDefaultError();
			filter.restrict(1, "cuatro");
			IDataView view1= adm.openView(filter);
			// it throws an error but the user allow it.
			userIgnoreError();
			// writing the value will create an error.
			view.setValue(new Bravoza.Tuple("cuatro", "fyra"), 5.0);
			// Writing the unknown label 'f' through view1 is reported at once, under T2. The armed
			// error from the first view appears only at updateData, as the second message.
			view1.setValue(new Bravoza.Tuple("f"), 5.0);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("T2: The label 'f' does not exist in the root set.", m_MockCB.m_Messages[0].Message);
			// This will trigger an update with the server of the data. it simulates the local copy.
			m_Session.updateData();
			Assert.AreEqual(2, m_MockCB.m_Messages.Count);
			Assert.AreEqual("P: muhahahahahaha", m_MockCB.m_Messages[1].Message);
			adm.close();
		}
	}
}
