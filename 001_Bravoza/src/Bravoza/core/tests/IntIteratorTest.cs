/*
 * Tests an iterator over integer multi-dimensional data by loading mock 2D data into a mock
 * session, opening it through the real session and checking the tuples and values the iterator
 * returns. setUp and tearDown wrap each test in the base class's setup, and tearDown clears both
 * fields. Each helper returns a fresh iterator and stores the first mock iterator of the same mock
 * data.
 */
using System;
using NUnit.Framework;
using Bravoza;
using Bravoza.core.tests;
using log4net;

namespace Bravoza.core.tests {
      /// <summary>
      /// Test fixture for <code> IntIterator </code> 
      /// </summary>
    [TestFixture]
    class IntIteratorTest : UnitBaseTest {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        
        /// <summary>
        /// Opened data, set only by setUp2D.
        /// </summary>
        IMultiDimData m_Par;
        /// <summary>
        /// Mock iterator behind the most recently opened data, set by both helpers.
        /// </summary>
        MockIterator m_itermock;

        #region Test fixture setup

        /// <summary>
        /// Start before every test method
        /// <c>setUp</c>.
        /// </summary>
        [SetUp]
        public void setUp() {
            this.setUpTest();
        }

        /// <summary>
        /// Called on test method exit	
        /// <c>tearDown</c>.
        /// </summary>
        [TearDown]
        public void tearDown() {
            m_Par = null;
            m_itermock = null;
            this.tearDownTest();
        }

        private IntIterator setUp2D() {
            // Domain sets are initialized before the data is added; ReadOnlyDataIter does no such
            // step, and testAs calls it only after setUp2D.
            this.initDomainSets3D();

            this.m_MockSes.addData(this.getMockIntData2D("P", false), this.m_RunThreadState);
            m_Par = this.m_Session.openMultiDim("P");
            IntIterator i_iter = (IntIterator)m_Par.createIterator();
            // Both casts throw InvalidCastException if the mock session holds other types.
            this.m_itermock = (MockIterator)((MockMultiDim)this.m_MockSes.getMockData("P")).getFirstIterator();

            return i_iter;
        }

        private IntIterator ReadOnlyDataIter() {
            this.m_MockSes.addData(this.getMockIntData2D("roP", true), this.m_RunThreadState);
            IntIterator i_iter = (IntIterator)this.m_Session.openMultiDim("roP").createIterator();
            this.m_itermock = (MockIterator)((MockMultiDim)this.m_MockSes.getMockData("roP")).getFirstIterator();

            return i_iter;
        }
        #endregion

        /// <summary> 
        /// Test method for {@link Iter#as()}. tested asString(), asInt(), asElement()
        /// </summary>
        [Test]
        public void testAs() {
            IntIterator iter = this.setUp2D();
            iter.next();
            iter.next();
            iter.next();         
            ITuple tup = iter.Tuple;
            // After three next() calls the iterator sits on tuple (1, 6) whose value is 8.
            this.checktup(tup, 1, 6);
            int i = iter.Int;
            Assert.AreEqual(8, i);
            // fast forward the same iterator
            iter.lowerBound( new Bravoza.Tuple(new Object[] {"five", "ocho"}));
            ITuple tup2 = iter.Tuple;
            this.checktup(tup2, 5, 8);
            i = iter.Int;
            Assert.AreEqual(3, i);
            
            // try to retrieve it in the other types:
            try {
                // Reading as String must throw BravozaInvalidUseException; Assert.Fail throws its
                // own exception, which this catch does not swallow.
                _ = iter.String;
                Assert.Fail("expected throw (not a string iterator");
            } catch (BravozaInvalidUseException e) {
                // ok
            }
            try {
                _ = iter.Element;
                Assert.Fail("expected throw (not an element iterator");
            } catch (BravozaInvalidUseException e) {
                // ok
            }
            iter.close();

            // try again with a readonly set
            iter = ReadOnlyDataIter();
            iter.next();
            // The read-only value is not asserted; the test only checks that next() and Int do not
            // throw.
            i=iter.Int;
            iter.close();
            
        }
    }
}
