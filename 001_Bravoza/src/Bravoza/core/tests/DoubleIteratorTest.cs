/*
 * NUnit tests drive a MultiDimIterator over a mock three-dimensional data set named P and check
 * stepping, lower-bound searches, typed value access, tuple copies and reset. Iteration yields the
 * double values 1.0, 2.0 and so on up to 90.0 in tuple order. Each test calls setUp3D to register
 * the mock data, open P through the session and create an iterator, then keeps the mock's iterator
 * handle so error tests can inject a failing block request. checkIterStatus reads the block
 * counters of the iterator's error handler. The traced numbers show blocks of four positions, and
 * the requested-block count stays two above the current block number. Most error cases are run in
 * three modes: by default they throw, userIgnoreError routes a message to m_MockCB, and
 * userCloseSessionOnError routes it to m_MockCallBackSessionClose.
 */
namespace Bravoza.core.tests
{
	using System;
	using System.Threading;
	using System.Collections.Generic;

	using NUnit.Framework;

	/// This test file tests the functionality of double iterator
	[TestFixture]
	internal class DoubleIteratorTest : UnitBaseTest
	{
		/// <summary>
		/// Logger keyed on this class; each test logs its own name only when info logging is
		/// enabled.
		/// </summary>
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(
			System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType
			);

		/// <summary>
		/// Administration view of P opened by setUp3D; tests write values through it to make the
		/// iterator go out of date.
		/// </summary>
		private MultiDimAdmin m_Par;
		/// <summary>
		/// Mock-side iterator for P, looked up after the real iterator exists; its m_ErrorSetter
		/// makes later block requests fail.
		/// </summary>
		private MockIterator m_itermock;

		[SetUp]
		public void setUp()
		{
			setUpTest();
		}

		/// release resources any
		[TearDown]
		public void tearDown()
		{
			// Both fields are cleared so references set up by one test do not outlive it.
			m_Par = null;
			m_itermock = null;
			tearDownTest();
		}

		private MultiDimIterator setUp3D()
		{
			// Domain sets are built first, then mock data P is added and opened, and the mock
			// iterator is read only after createIterator(4), so m_itermock pairs with the iterator
			// returned here.
			initDomainSets3D();
			m_MockSes.addData(getMockData3D("P", false),m_RunThreadState);
			m_Par = (MultiDimAdmin)m_Session.openMultiDim("P");
			MultiDimIterator iter = (MultiDimIterator)m_Par.createIterator(4);

			m_itermock = ((MockMultiDim)m_MockSes.getMockData("P")).getFirstIterator();

			return iter;
		}

		/// <summary>
		/// Asserts four counters: the block sequence number the iterator sits in, its position
		/// inside that block, how many blocks have been requested, and the request cycle, which
		/// reset and distant searches advance. Right after a reset the status is (-1,-1,0,1): no
		/// block, no position, nothing requested, cycle 1.
		/// </summary>
		internal void checkIterStatus(MultiDimIterator iter, int ExpectedCurrentBlock, int ExpectedCurrentPosition, int ExpectednRequestedBlocks, int ExpectedRequestCycleNr)
		{
			Assert.AreEqual(ExpectedCurrentBlock, iter.m_ErrorHandler.m_CurrentSequenceNr, "current block");
			Assert.AreEqual(ExpectedCurrentPosition, iter.m_CurrentPosition, "current position");
			Assert.AreEqual(ExpectednRequestedBlocks, iter.m_ErrorHandler.m_nRequestedBlocks, "requested blocks");
			Assert.AreEqual(ExpectedRequestCycleNr, iter.m_ErrorHandler.m_RequestCycleNr, "request cycle nr");
		}

		private void checktup3D(ITuple tup, int e0, int e1, int e2)
		{
			// Compares element numbers rather than labels; the cast to BaseTuple gives access to
			// internalGetElement.
			BaseTuple baseTup = (BaseTuple)tup;
			Assert.AreEqual(e0, baseTup.internalGetElement(0).ElementNr);
			Assert.AreEqual(e1, baseTup.internalGetElement(1).ElementNr);
			Assert.AreEqual(e2, baseTup.internalGetElement(2).ElementNr);
		}

		[Test]
		public void testToString()
		{
			MultiDimIterator iter = setUp3D();
			// The string names the data and its state: before first, then the current labels with
			// the value, and finally at end.
			Assert.AreEqual("P(before first)", iter.ToString());

			iter.next();
			Assert.AreEqual("P('one','uno','en'): 1", iter.ToString());

			while (iter.next()) ;
			Assert.AreEqual("P(at end)", iter.ToString());
		}

		[Test]
		public void testBlocks()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testBlocks");
			}
			int blocksize = 2;
			setUp3D();
			// Asking for 10, 6 and 2 yields 4, 3 and 2 blocks, each with one fewer block read
			// ahead. The first next requests all of them at once.
			MultiDimIterator iter6 = (MultiDimIterator)m_Par.createIterator(5 * blocksize);

			Assert.AreEqual(4, iter6.m_ErrorHandler.m_nBlocks);
			Assert.AreEqual(3, iter6.m_ErrorHandler.m_nBlocksAhead);
			iter6.next();
			Assert.AreEqual(4, iter6.m_ErrorHandler.m_nRequestedBlocks);

			MultiDimIterator iter4 = (MultiDimIterator)m_Par.createIterator(3 * blocksize);

			Assert.AreEqual(3, iter4.m_ErrorHandler.m_nBlocks);
			Assert.AreEqual(2, iter4.m_ErrorHandler.m_nBlocksAhead);
			iter4.next();
			Assert.AreEqual(3, iter4.m_ErrorHandler.m_nRequestedBlocks);

			MultiDimIterator iter2 = (MultiDimIterator)m_Par.createIterator(1 * blocksize);

			Assert.AreEqual(2, iter2.m_ErrorHandler.m_nBlocks);
			Assert.AreEqual(1, iter2.m_ErrorHandler.m_nBlocksAhead);
			iter2.next();
			Assert.AreEqual(2, iter2.m_ErrorHandler.m_nRequestedBlocks);
		}

		[Test]
		public void testReadOnly()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testReadOnly");
			}
			MultiDimIterator iter = setUp3D();

			// Only reading members are called, in sequence; the test passes if none of them
			// throws.
			ITuple tup1 = iter.createTuple();
			iter.reset();
			iter.next();

			double x = iter.Double;
			iter.getTuple(tup1);
			iter.lowerBound(tup1);
			iter.tupleValid(tup1);

			iter.close();
		}

		[Test]
		public void testAfterLast()
		{
			MultiDimIterator iter = setUp3D();
			while (iter.next()) ;
			// After running off the end, a lowerBound on the first tuple repositions the iterator,
			// so the following next does not throw. This differs from testSimpleNext, where a next
			// past the end throws.
			iter.lowerBound(new Bravoza.Tuple("one", "uno", "en"));
			iter.next();
		}

		[Test]
		public void testValueTypes()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testDataTypes");
			}

			MultiDimIterator iterD2 = setUp3D();
			iterD2.next();
			double valueD2 = iterD2.Double;
			// Reading with the getter that matches the value type leaves the message list empty.
			Assert.IsEmpty(m_MockCB.m_Messages);
			Assert.AreEqual(1.0, valueD2, 0.01);
		
			//now world for int
			m_MockSes.addData(getMockIntData2D("iP", false),m_RunThreadState); //int parameter
			// Each further data set is read through IDataView.createIterator with no block
			// argument. The getter matching its value type returns the first value.
			IIterator iterI2 = ((IDataView)m_Session.openMultiDim("iP")).createIterator();
			iterI2.next();
			int valueI2 = iterI2.Int;
			Assert.AreEqual(2, valueI2);

			//now world for string
			m_MockSes.addData(getMockStringData2D("sP", false),m_RunThreadState);
			IIterator iterS2 = ((IDataView)m_Session.openMultiDim("sP")).createIterator();
			iterS2.next();
			string valueS2 = iterS2.String;
			Assert.AreEqual("ads", valueS2);

			//now element param
			m_MockSes.addData(getMockElementData2D("eP", false, "T2"),m_RunThreadState);
			IIterator iterE2 = ((IDataView)m_Session.openMultiDim("eP")).createIterator();
			iterE2.next();
			IElement valueE2 = iterE2.Element;
			Assert.AreEqual(2, ((BaseElement)valueE2).ElementNr);
		}

		[Test]
		public void testGetTuple()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGetTuple");
			}
			MultiDimIterator iter = setUp3D();
			ITuple tup = iter.createTuple();
			iter.next();
			// getTuple copies the current coordinates into a tuple the caller created and owns.
			iter.getTuple(tup);
			Assert.AreEqual(tup[0].Label, "one");
			Assert.AreEqual(tup[1].Label, "uno");
			Assert.AreEqual(tup[2].Label, "en");

			tup[0].Label = "three";
			tup[1].Label = "dos";
			tup[2].Label = "nio";
			// The relabelled tuple serves as a search key. lowerBound returns true but lands on
			// ('three','cuatro','fem'), so the key itself is not a stored position.
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			Assert.AreEqual(tup[0].Label, "three");
			Assert.AreEqual(tup[1].Label, "cuatro");
			Assert.AreEqual(tup[2].Label, "fem");
			tup.close();
			iter.close();
		}

		[Test]
		public void testTuple()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testTuple");
			}
			MultiDimIterator iter = setUp3D();

			iter.next();
			ITuple tup = iter.Tuple;
			Assert.AreEqual(tup[0].Label, "one");
			Assert.AreEqual(tup[1].Label, "uno");
			Assert.AreEqual(tup[2].Label, "en");

			ITuple tup2 = iter.createTuple();
			tup2[0].Label = "three";
			tup2[1].Label = "dos";
			tup2[2].Label = "nio";
			Assert.True(iter.lowerBound(tup2));

			// Tuple returns a separate tuple on each read. tup keeps 'one','uno','en' after the
			// move, while a new read at 227 shows the new position.
			Assert.AreEqual(tup[0].Label, "one");
			Assert.AreEqual(tup[1].Label, "uno");
			Assert.AreEqual(tup[2].Label, "en");

			ITuple tup3 = iter.Tuple;
			Assert.AreEqual(tup3[0].Label, "three");
			Assert.AreEqual(tup3[1].Label, "cuatro");
			Assert.AreEqual(tup3[2].Label, "fem");
			tup2.close();
			iter.close();
		}

		[Test]
		public void testConvenientErrors()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testConvenientErrors");
			}
			MultiDimIterator iter = setUp3D();
			// Ignore mode is switched on after setup. Reading Tuple before any next then adds one
			// message instead of throwing.
			userIgnoreError();
			ITuple tup = iter.Tuple;
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("P: Not currently on a position.",
				m_MockCB.m_Messages[0].Message);

			iter.next();
			// This key has a number as its third part, and the key at 255 has only two of the
			// three coordinates. Each adds one message and makes lowerBound return false.
			Bravoza.Tuple tmptup = new Bravoza.Tuple("three", "dos", 9);
			bool lbfound = iter.lowerBound(tmptup);
			Assert.AreEqual(2, m_MockCB.m_Messages.Count);
			Assert.AreEqual(false, lbfound);

			tmptup = new Bravoza.Tuple("three", "dos");
			lbfound = iter.lowerBound(tmptup);
			Assert.AreEqual(3, m_MockCB.m_Messages.Count);
			Assert.False(lbfound);
		}

		/// Note, It depends on the active data exchange processing compatibility
		[Test]
		[Ignore("lowerbound & tuplesRetained removed")]
		public void testNextSearchManyBlocks()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testNextSearchManyBlocks");
			}

			MultiDimIterator iter = setUp3D();

			ITuple tup = iter.createTuple();
			BaseTuple baseTup = (BaseTuple)tup;
			BaseElement b0 = baseTup.internalGetElement(0);
			BaseElement b1 = baseTup.internalGetElement(1);
			BaseElement b2 = baseTup.internalGetElement(2);

			// Seventy steps end on index 69: 69 / 4 gives block 17, position 1, and 19 blocks have
			// been requested.
			for (int i = 0; i < 70; ++i)
				Assert.True(iter.next());
			checkIterStatus(iter, 17, 1, 19, 0);
			b0.ElementNr = 5;
			b1.ElementNr = 5;
			b2.ElementNr = 5;
			Assert.True(iter.lowerBound(tup));
			iter.getTuple(tup);
			checktup3D(tup, 5, 6, 8);
			checkIterStatus(iter, 9, 1, 19, 0);

			b0.ElementNr = 4;
			b1.ElementNr = 2;
			b2.ElementNr = 8;
			Assert.True(iter.lowerBound(tup));
			iter.getTuple(tup);
			checktup3D(tup, 4, 3, 1);
			checkIterStatus(iter, 7, 2, 19, 0);
			b0.ElementNr = 5;
			b1.ElementNr = 9;
			b2.ElementNr = 2;
			Assert.True(iter.lowerBound(tup));
			iter.getTuple(tup);
			checktup3D(tup, 5, 9, 3);
			checkIterStatus(iter, 11, 2, 19, 0);

			b0.ElementNr = 1;
			b1.ElementNr = 1;
			b2.ElementNr = 3;
			Assert.True(iter.lowerBound(tup));
			iter.getTuple(tup);
			checktup3D(tup, 1, 2, 3);
			checkIterStatus(iter, 0, 0, 2, 1);

			iter.close();
		}

		[Test]
		public void testReset()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testReset");
			}
			MultiDimIterator iter = setUp3D();
			ITuple tup = iter.createTuple();
			BaseTuple baseTup = (BaseTuple)tup;
			BaseElement b0 = baseTup.internalGetElement(0);
			BaseElement b1 = baseTup.internalGetElement(1);
			BaseElement b2 = baseTup.internalGetElement(2);
			iter.reset();
			// A reset before any step already counts a request cycle, moving it from 0 to 1 with
			// no block requested.
			checkIterStatus(iter, -1, -1, 0, 1);
			b0.ElementNr = 5;
			b1.ElementNr = 5;
			b2.ElementNr = 5;
			// The first search starts cycle 2, and blocks are numbered from 0 at the found tuple.
			// (5,5,5) is absent, so (5,6,8) is reported at block 0, position 0.
			Assert.True(iter.lowerBound(tup));
			iter.getTuple(tup);
			checktup3D(tup, 5, 6, 8);
			checkIterStatus(iter, 0, 0, 2, 2);

			Thread.Sleep(5);

			b0.ElementNr = 5;
			b1.ElementNr = 8;
			b2.ElementNr = 7;
			// Within the same cycle the search stays in fetched data. (5,8,8) is at block 1,
			// position 3, and one more block has been requested.
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			checktup3D(tup, 5, 8, 8);
			checkIterStatus(iter, 1, 3, 3, 2);

			// Stepping past position 3 of block 1 enters block 2 at position 0 and requests a
			// fourth block, consistent with four positions per block.
			Assert.True(iter.next());
			iter.getTuple(tup);
			checktup3D(tup, 5, 9, 1);
			checkIterStatus(iter, 2, 0, 4, 2);

			iter.reset();
			// A second reset bumps the cycle to 3, and next restarts from (1,1,1).
			checkIterStatus(iter, -1, -1, 0, 3);
			Assert.True(iter.next());
			iter.getTuple(tup);
			checktup3D(tup, 1, 1, 1);
			checkIterStatus(iter, 0, 0, 2, 3);

			iter.close();
		}

		[Test]
		public void testSearchConv()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testSearchConv");
			}
			MultiDimIterator iter = setUp3D();
			// lowerBound also accepts a Tuple built from labels. The match has element numbers
			// (1,6,9) and is reached in cycle 1 at block 0.
			Assert.True(iter.lowerBound(new Bravoza.Tuple("one", "seis", "aotta")));
			ITuple tup = iter.Tuple;
			checktup3D(tup, 1, 6, 9);

			checkIterStatus(iter, 0, 0, 2, 1);

			iter.close();
		}

		[Test]
		[Ignore("lowerBound and tuplesRetained removed")]
		public void testSearch()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testSearch");
			}
			MultiDimIterator iter = setUp3D();

			ITuple tup = iter.createTuple();
			BaseTuple baseTup = (BaseTuple)tup;
			BaseElement b0 = baseTup.internalGetElement(0);
			BaseElement b1 = baseTup.internalGetElement(1);
			BaseElement b2 = baseTup.internalGetElement(2);
			b0.ElementNr = 1;
			b1.ElementNr = 6;
			b2.ElementNr = 8;
			Assert.True(iter.lowerBound(tup));
			iter.getTuple(tup);
			checktup3D(tup, 1, 6, 9);

			checkIterStatus(iter, 0, 0, 2, 1);

			//searching among next block (might succeed)

			Thread.Sleep(5);
			b0.ElementNr = 2;
			b1.ElementNr = 1;
			b2.ElementNr = 7;
			Assert.True(iter.lowerBound(tup));
			iter.getTuple(tup);
			checktup3D(tup, 2, 1, 8);

			checkIterStatus(iter, 1, 2, 3, 1);


			//find lexic next element again, in same block.
			b0.ElementNr = 1;
			b1.ElementNr = 7;
			b2.ElementNr = 1;
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			checktup3D(tup, 1, 7, 1);

			checkIterStatus(iter, 0, 2, 3, 1);

			//search same as this position
			b0.ElementNr = 1;
			b1.ElementNr = 7;
			b2.ElementNr = 0;
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			checktup3D(tup, 1, 7, 0);

			checkIterStatus(iter, 0, 1, 3, 1);



			/* Now search tuple before current tuple (which is on current block,but not
               the block we have to look in) end see if we get next element (which of course is
               even in the next block. this next block we have not looked at and thus not retained */
			b0.ElementNr = 1;
			b1.ElementNr = 8;
			b2.ElementNr = 5;
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			checktup3D(tup, 2, 1, 5);

			checkIterStatus(iter, 1, 0, 3, 1);

			/* like previous, but now search even before current block, next search is
               going to get an error, thus fallback must work*/

			b0.ElementNr = 1;
			b1.ElementNr = 7;
			b2.ElementNr = 9;
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			checktup3D(tup, 2, 1, 5);

			checkIterStatus(iter, 1, 0, 3, 1);

			/* like previous, but now go exactly to a block boundary, and search next. This is
               code path no one ever took, I hope*/

			b0.ElementNr = 2;
			b1.ElementNr = 2;
			b2.ElementNr = 0;
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			checktup3D(tup, 2, 2, 1);
			checkIterStatus(iter, 1, 3, 3, 1);

			Assert.True(iter.next());

			iter.getTuple(tup);
			checktup3D(tup, 2, 2, 3);

			checkIterStatus(iter, 2, 0, 4, 1);

			b0.ElementNr = 1;
			b1.ElementNr = 7;
			b2.ElementNr = 5;
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			checktup3D(tup, 2, 1, 5);

			// the following search does not find the element, and fetches
			// the next block with the complete tuple containing of '9' numbers
			// after which we search on this block.

			checkIterStatus(iter, 1, 0, 4, 1);

			b0.ElementNr = 9;
			b1.ElementNr = 9;
			b2.ElementNr = 9;
			// A key past the last tuple returns false and leaves no position (-1) in a fresh
			// cycle.
			Assert.False(iter.lowerBound(tup));

			checkIterStatus(iter, 0, -1, 2, 2);

			b0.ElementNr = 4;
			b1.ElementNr = 3;
			b2.ElementNr = 1;
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			checktup3D(tup, 4, 3, 1);

			checkIterStatus(iter, 0, 0, 2, 3);

			b0.ElementNr = 3;
			b1.ElementNr = 3;
			b2.ElementNr = 1;
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			checktup3D(tup, 3, 4, 5);

			checkIterStatus(iter, 0, 0, 2, 4);

			b0.ElementNr = 6;
			b1.ElementNr = 6;
			b2.ElementNr = 6;
			Assert.True(iter.lowerBound(tup));

			iter.getTuple(tup);
			checktup3D(tup, 6, 6, 8);

			checkIterStatus(iter, 0, 0, 2, 5);

			iter.close();
		}


		[Test]
		public void testSimpleNext()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testSimpleNext");
			}
			MultiDimIterator iter = setUp3D();

			ITuple tup = iter.createTuple();
			Assert.True(iter.next());
			iter.getTuple(tup);
			// The first step lands on (1,1,1) at block 0, position 0, with two blocks already
			// requested.
			checktup3D(tup, 1, 1, 1);
			checkIterStatus(iter, 0, 0, 2, 0);

			Assert.True(iter.next());
			iter.getTuple(tup);
			checktup3D(tup, 1, 1, 2);
			checkIterStatus(iter, 0, 1, 2, 0);

			iter.reset();
			while (iter.next()) ;
			// Once next has returned false, calling it again throws BravozaInvalidUseException.
			try
			{
				iter.next();
				Assert.Fail("expected error");
			}
			catch (BravozaInvalidUseException)
			{ }

		  iter.close();
		}

		[Test]
		public void testManyBlocksNextAndGetValue()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testManyBlocksNextAndGetValue");
			}
			MultiDimIterator iter = setUp3D();
			double value;
			double expValue = 1.0;
			while (iter.next())
			{
				value = iter.Double;
				Assert.AreEqual(expValue, value, 0.01);
				++expValue;
			}
			// Values run 1.0, 2.0 and so on, so 90 steps leave expValue at 91. Along the way the
			// iterator crosses a block boundary every four steps.
			Assert.AreEqual(91.0, expValue, 0.01);
			iter.close();
		}

		[Test]
		public void testGettingBlocksErrorThrow()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGettingBlocksErrorThrow");
			}
			MultiDimIterator iter = setUp3D();
			// From here the mock's block requests fail. With no error mode set, the failure
			// surfaces from next as a BravozaException.
			m_itermock.m_ErrorSetter.setDefaultError();

			try
			{
				iter.next();
				Assert.Fail("expected a throw because of the error!");
			}
			catch (BravozaException)
			{}

			iter.close();
		}

		[Test]
		public void testGettingBlocksErrorIgnore()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGettingBlocksErrorIgnore");
			}
			userIgnoreError();

			MultiDimIterator iter = setUp3D();

			m_itermock.m_ErrorSetter.setDefaultError();

			// In ignore mode next returns false instead of throwing; the test accepts either one
			// or two messages.
			Assert.False(iter.next());
			Assert.True(m_MockCB.m_Messages.Count == 1 || m_MockCB.m_Messages.Count == 2);

			iter.close();
		}

		[Test]
		public void testGettingBlocksErrorClose()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGettingBlocksErrorClose");
			}
			userCloseSessionOnError();

			MultiDimIterator iter = setUp3D();

			m_itermock.m_ErrorSetter.setDefaultError();

			// In close mode the failure reaches the session-close callback, with one or two
			// messages accepted, and next returns false.
			Assert.False(iter.next());
			Assert.True(m_MockCallBackSessionClose.m_Messages.Count == 1 ||
				m_MockCallBackSessionClose.m_Messages.Count == 2,
				"amount of messages: " + m_MockCallBackSessionClose.m_Messages.Count);
		}

		[Test]
		public void testResetErrorThrow()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testResetErrorThrow");
			}
			MultiDimIterator iter = setUp3D();

			// Eighty steps leave the iterator on index 79, block 19, position 3. The expected
			// throw shows that reset requests data again and so meets the injected error.
			for (int i = 0; i < 80; ++i)
				iter.next();
			m_itermock.m_ErrorSetter.setDefaultError();
			try
			{
				iter.reset();
				Assert.Fail("expected a throw because of the error!");
			}
			catch (BravozaException)
			{}

			iter.close();
		}

		[Test]
		public void testResetErrorIgnore()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testResetErrorIgnore");
			}
			userIgnoreError();
			MultiDimIterator iter = setUp3D();
			for (int i = 0; i < 80; ++i)
				iter.next();
			m_itermock.m_ErrorSetter.setDefaultError();
			iter.reset();
			// In ignore mode the failed reset adds exactly one message.
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);

			iter.close();
		}

		[Test]
		public void testResetErrorClose()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testResetErrorClose");
			}
			userCloseSessionOnError();
			MultiDimIterator iter = setUp3D();
			for (int i = 0; i < 80; ++i)
				iter.next();
			m_itermock.m_ErrorSetter.setDefaultError();
			iter.reset();
			// In close mode the failed reset sends exactly one message to the session-close
			// callback.
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[Test]
		public void testNextErrorThrow()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testNextErrorThrow");
			}
			MultiDimIterator iter = setUp3D();
			for (int i = 0; i < 10; ++i)
				iter.next();
			ITuple tup = iter.createTuple();
			iter.getTuple(tup);
			// Writing 3.14 at the current tuple and flushing with flushAll(true) marks the
			// iterator OutofDate. An InternalException fails the test outright rather than
			// counting as the expected error.
			m_Par.setValue(tup, 3.14);

			try
			{
				m_Session.flushAll(true);
			}
			catch (InternalException)
			{
				Assert.Fail("This is not what this test is about!");
			}
			Assert.AreEqual(MultiDimIterator.IteratorStatus.OutofDate,
				iter.m_ItStat);

			try
			{
				// An out-of-date iterator refuses next with BravozaRuntimeException, and reset
				// afterwards is accepted.
				iter.next();
				Assert.Fail("expected a throw because it is out of date!");
			}
			catch (BravozaRuntimeException)
			{}
			iter.reset();

			iter.close();
		}

		[Test]
		public void testNextErrorIgnore()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testNextErrorIgnore");
			}
			userIgnoreError();

			MultiDimIterator iter = setUp3D();
			for (int i = 0; i < 10; ++i)
				iter.next();
			ITuple tup = iter.createTuple();
			iter.getTuple(tup);
			m_Par.setValue(tup, 3.14);

			try
			{
				m_Session.flushAll(true);
			}
			catch (InternalException)
			{
				Assert.Fail("This is not what this test is about!");
			}
			Assert.AreEqual(MultiDimIterator.IteratorStatus.OutofDate,
				iter.m_ItStat);
			// In ignore mode next returns false with an out-of-date message naming P. After reset,
			// next succeeds again.
			Assert.False(iter.next());
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("P: Iterator out of date.",
				m_MockCB.m_Messages[0].Message);
			iter.reset();
			Assert.True(iter.next());

			iter.close();
		}

		[Test]
		public void testNextErrorClose()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testNextErrorClose");
			}
			userCloseSessionOnError();

			MultiDimIterator iter = setUp3D();
			for (int i = 0; i < 10; ++i)
				iter.next();
			ITuple tup = iter.createTuple();
			iter.getTuple(tup);
			m_Par.setValue(tup, 3.14);

			try
			{
				m_Session.flushAll(true);
			}
			catch (InternalException)
			{
				Assert.Fail("This is not what this test is about!");
			}
			Assert.AreEqual(MultiDimIterator.IteratorStatus.OutofDate,
				iter.m_ItStat);

			// In close mode the out-of-date next returns false and sends one message to the
			// session-close callback.
			Assert.False(iter.next());
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[Test]
		public void testSearchErrorClose()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testSearchErrorClose");
			}
			userCloseSessionOnError();
			MultiDimIterator iter = setUp3D();
			ITuple tup = iter.createTuple();
			BaseTuple baseTup = (BaseTuple)tup;
			BaseElement e0 = baseTup.internalGetElement(0);
			BaseElement e1 = baseTup.internalGetElement(1);
			BaseElement e2 = baseTup.internalGetElement(2);
			e0.ElementNr = 9;
			e1.ElementNr = 9;
			e2.ElementNr = 9;
			m_itermock.m_ErrorSetter.setDefaultError();

			// A search needs block data, so it meets the injected error. The error goes to the
			// session-close callback, with one or two messages accepted.
			iter.lowerBound(tup);
			Assert.True(m_MockCallBackSessionClose.m_Messages.Count == 1 ||
				m_MockCallBackSessionClose.m_Messages.Count == 2,
				"amount of messages: " + m_MockCallBackSessionClose.m_Messages.Count);
		}

		[Test]
		public void testGetTupleErrorThrow()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGetTupleErrorThrow");
			}
			MultiDimIterator iter = setUp3D();
			ITuple tup = iter.createTuple();
			try
			{
				// getTuple before any next throws BravozaInvalidUseException because there is no
				// current position.
				iter.getTuple(tup);
				Assert.Fail("expected a throw because iter is not onPosition!");
			}
			catch (BravozaInvalidUseException)
			{}
			iter.next();
			iter.close();
		}

		[Test]
		public void testGetTupleErrorClose()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGetTupleErrorClose");
			}
			userCloseSessionOnError();
			MultiDimIterator iter = setUp3D();
			ITuple tup = iter.createTuple();
			// In close mode the same misuse sends one message to the session-close callback
			// instead of throwing.
			iter.getTuple(tup);
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[Test]
		public void testGetTupleErrorIgnore()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGetTupleErrorIgnore");
			}
			userIgnoreError();
			MultiDimIterator iter = setUp3D();
			ITuple tup = iter.createTuple();
			// In ignore mode getTuple off position adds one message and the iterator can still
			// step afterwards.
			iter.getTuple(tup);
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			iter.next();
			iter.close();
		}

		[Test]
		public void testGetValueErrorThrow()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGetValueErrorThrow");
			}
			MultiDimIterator iter = setUp3D();

			try
			{
				// Reading a value before the first next throws BravozaInvalidUseException.
				double value = iter.Double;
				Assert.Fail("expected a throw because iter is not onPosition!");
			}
			catch (BravozaInvalidUseException)
			{}

			iter.next();
			iter.close();
		}

		[Test]
		public void testGetValueErrorIgnore()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGetValueErrorIgnore");
			}
			userIgnoreError();
			MultiDimIterator iter = setUp3D();
			// In ignore mode the read returns without throwing and logs the not-on-position
			// message for P.
			double value = iter.Double;
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);
			Assert.AreEqual("P: Not currently on a position.",
				m_MockCB.m_Messages[0].Message);

			iter.next();
			iter.close();
		}

		[Test]
		public void testGetValueErrorClose()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGetValueErrorClose");
			}
			userCloseSessionOnError();
			// In close mode a value read straight after setup sends one message to the
			// session-close callback.
			double value = setUp3D().Double;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		///  this test must succeed due to the wrong user usage.
		[Test]
		public void testGetWrongValueThrow()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGetWrongValueThrow");
			}
			MultiDimIterator iter = setUp3D();

			Assert.True(iter.next());
			try
			{
				// Reading Int from double data throws, and the Double read that follows shows the
				// iterator is still usable.
				int val = iter.Int;
				Assert.Fail("expected a throw because value type is not int!");
			}
			catch (BravozaInvalidUseException)
			{}

			double value = iter.Double;
			iter.close();
		}

		[Test]
		public void testWrongAsThrow()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testWrongAsThrow");
			}
			MultiDimIterator iter = setUp3D();

			Assert.True(iter.next());
			try
			{
				int val = iter.Int;
				Assert.Fail("expected a throw because value type is not int!");
			}
			catch (BravozaInvalidUseException)
			{}
			try
			{
				// The Element and String getters fail the same way; only Double returns the stored
				// 1.0.
				IElement val = iter.Element;
				Assert.Fail("expected a throw because value type is not element!");
			}
			catch (BravozaInvalidUseException)
			{}
			try
			{
				String val = iter.String;
				Assert.Fail("expected a throw because value type is not string!");
			}
			catch (BravozaInvalidUseException)
			{}
			double value = iter.Double;
			Assert.AreEqual(value, 1.0, 0.1);
			iter.close();
		}

		[Test]
		public void testGetWrongValueIgnore()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGetWrongValueIgnore");
			}
			userIgnoreError();
			MultiDimIterator iter = setUp3D();

			Assert.True(iter.next());
			// In ignore mode a wrong-type read adds one message instead of throwing, and Double
			// still works.
			int val = iter.Int;
			Assert.AreEqual(1, m_MockCB.m_Messages.Count);

			double value = iter.Double;
			iter.close();
		}

		[Test]
		public void testGetWrongValueClose()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testGetWrongValueClose");
			}
			userCloseSessionOnError();
			MultiDimIterator iter = setUp3D();
			Assert.True(iter.next());

			// In close mode a wrong-type read sends exactly one message to the session-close
			// callback.
			int val = iter.Int;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[Test]
		public void testWrongAsClose()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("testWrongAsClose");
			}
			userCloseSessionOnError();
			MultiDimIterator iter = setUp3D();
			Assert.True(iter.next());

			// Reading a double as an element likewise produces one session-close message.
			IElement val = iter.Element;
			Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);
		}

		[Test]
		public void testIteratorNOTood()
		{
			IIterator iter = setUp3D();

			ITuple tup = m_Par.createTuple();
			for (int i = 0; i < 3; ++i)
				tup[i].Ordinal = 1;
			m_Par.setValue(tup, 8.9);
			m_Par.flush();

			iter.reset();
			Assert.True(iter.next());

			List<IData> outofdateDataElements = new List<IData>();
			// updateData reports exactly m_Par as out of date. Because the iterator was reset
			// after the flush, its next must still succeed.
			m_Session.updateData(outofdateDataElements);
			Assert.AreEqual(1, outofdateDataElements.Count);
			Assert.AreSame(m_Par, outofdateDataElements[0]);

			try
			{
				Assert.True(iter.next());
			}
			catch (BravozaException)
			{
				Assert.Fail("iterator was already reset");
			}

			m_Par.close();
		}
	}
}
