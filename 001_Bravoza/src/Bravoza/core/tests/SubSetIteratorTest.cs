using System;
using log4net;
using NUnit.Framework;

namespace Bravoza.core.tests
{
    /// <summary>
    /// Tests for iterators over label subsets and integer subsets of simulated one-dimensional
    /// sets.
    /// </summary>
    [TestFixture]
    internal class SubSetIteratorTest : UnitBaseTest
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ISetData m_Set;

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
        /// creates a iterator on a mock setdata (is no reference so only this connection is valid!!!)
        /// </summary>
        /// <returns>a not null valid subsetiterator connected to session m_Session</returns>
        private LabelSubSetIterator createIterator()
        {
            // initSparse1D builds T0 as a sparse subset; the expected numbers below are those of
            // its elements, starting at 3.
            initSparse1D(false, false);
            m_Set = m_Session.openSet("T0");
            LabelSubSetIterator iter = (LabelSubSetIterator)m_Set.createIterator();
            Assert.NotNull(iter); // cannot debug when nunit test fails, but this should say ok

            return iter;
        }
        /// <summary>
        /// creates a iterator on a mock setdata (is no reference so only this connection is valid!!!)
        /// </summary>
        /// <returns>a not null valid subsetiterator connected to session m_Session</returns>
        private IntegerSubSetIterator createIntegerIterator()
        {
            initInt1D(true);
            m_Set = m_Session.openSet("SubInt");
            IntegerSubSetIterator iter = (IntegerSubSetIterator)m_Set.createIterator();
            Assert.NotNull(iter); // cannot debug when nunit test fails, but this should say ok

            return iter;
        }

        /*************  TESTING THE FUNCTIONS ****************/

        /*************  CONSTRUCTION ****************/
        [Test]
        public void testReadOnly()
        {

            initSparse1D(true, true);
            m_Set = m_Session.openSet("T0");

            ISetIterator raw = m_Set.createIterator();

            LabelSubSetIterator iter = (LabelSubSetIterator)raw;

            Assert.NotNull(iter); // cannot debug when nunit test fails, but this should say ok

            IElement elem = raw.createElement();

            raw.reset();
            raw.next();
            raw.getElement(elem);
            iter.lowerBound(elem);
            raw.close();
        }

        [Test]
        public void testElement()
        {
            LabelSubSetIterator iter = createIterator();
            IElement elem = iter.createElement();
            Element element = (Element)elem;

            // Pre increment call for BRAVOZA auto style 'iteration'.
            iter.next();
            iter.getElement(elem);

            // 3 is the first element of the sparse subset T0, and its label is "three".
            Assert.AreEqual(3, element.ElementNr);
            Assert.AreEqual("three", iter.element.Label);

            iter.close();
            elem.close();
        }

        [Test]
        public void testNext()
        {
            LabelSubSetIterator iter = createIterator();

            int card = m_Set.Cardinality;
            int count = 0;

            while (iter.next())
            {
                count++;
            }

            // A full pass must visit exactly as many elements as the set's cardinality.
            Assert.AreEqual(card, count);  // all iterations made!

            iter.reset();

            iter.next();
            iter.next();

            IElement elem = iter.createElement();
            Element element = (Element)elem;

            iter.getElement(elem);
            // After a reset, two calls to next() land on the second element, which is 4.
            Assert.AreEqual(4, element.ElementNr);
        }

        [Test]
        public void testlowerBound()
        {
            LabelSubSetIterator iter = createIterator();

            IElement elem = iter.createElement();
            Element element = (Element)elem;

            element.ElementNr = 9;

            Assert.True(iter.lowerBound(elem));
            // 9 is not in the set, so lowerBound moves to the next member, 10, and returns true.
            iter.getElement(elem);  //10 is in set, and start pos points to 11
            Assert.AreEqual(10, element.ElementNr);

            Assert.True(iter.next());
            iter.getElement(elem);
            Assert.AreEqual(12, element.ElementNr);

            element.ElementNr = 6;
            Assert.True(iter.lowerBound(elem));                          //6 is in the set
            iter.getElement(elem);
            Assert.AreEqual(6, element.ElementNr);

            element.ElementNr = 25;                                      //25 is not in the set
            // Nothing at or above 25 exists, so lowerBound returns false.
            Assert.False(iter.lowerBound(elem)); // llb makes sure that reading is possible, elem always from 3 till 24 (wrap over)

            //for label
            Assert.True(iter.lowerBoundLabel("four"));
            iter.getElement(elem);
            Assert.AreEqual("four", elem.Label);

            try
            {
                // A label subset only accepts text labels, so an integer label is invalid use.
                iter.lowerBoundLabel(1234);
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException) { }
            elem.close();
            iter.close();
        }

        [Test]
        public void testIteratorAfterInsertInSet()
        {
            initElementSpace1D();
            initRootSets1D(false);

            int[] elements1D = { 3, 4, 6, 7, 8, 10, 12, 17, 18, 20 };
            MockSet T = new MockSet(m_MockSes, "T0", "S0", elements1D, false);
            m_MockSes.addData(T, m_RunThreadState);

            m_Set = m_Session.openSet("T0");

            // 3, 4, 6, 7, 8, 10, 12, 17, 18, 20  <- 10 elements
            // 3, 4, 6, 7, 8, 10, 12, 17, 18, 20, 5  <- 11 elements, not same reference but equal
            m_MockSes.setChanged("T0");
            T.m_Elements.Add(5);
            T.m_Elements.Sort();

            ISetIterator iter = m_Set.createIterator();

            // 5 is the 3rd element
            iter.next();
            iter.next();
            iter.next();

            IElement curElem = iter.createElement();
            iter.getElement(curElem);

            Assert.AreEqual(5, ((Element)curElem).ElementNr);
        }


        [Test]
        public void testNextAfterLast()
        {
            LabelSubSetIterator iter = createIterator();

            do
            {
            } while (iter.next());

            try
            {
                // Calling next() once more after it has returned false is invalid use.
                iter.next();
                Assert.Fail("expected an error!");
            }
            catch (BravozaInvalidUseException) { }

            IElement elem = iter.createElement();
            elem.nocheck_setLabel("one");

            // A successful lowerBound puts the iterator back on a position, so next() is allowed
            // again.
            iter.lowerBound(elem);

            //should not throw!
            iter.next();
        }

        [Test]
        public void testIntegerlowerBound()
        {
            IntegerSubSetIterator iter = createIntegerIterator();

            IElement elem = iter.createElement();
            elem.nocheck_setIntLabel(9);

            // The integer subset behaves like the label case: 9 moves to 10, the following next()
            // gives 12, and 25 returns false.
            Assert.True(iter.lowerBound(elem));
            iter.getElement(elem);  //10 is in set, and start pos points to 11
            Assert.AreEqual(10, elem.IntLabel);

            Assert.True(iter.next());
            iter.getElement(elem);
            Assert.AreEqual(12, elem.IntLabel);

            elem.nocheck_setIntLabel(6);
            Assert.True(iter.lowerBound(elem));                          //6 is in the set
            iter.getElement(elem);
            Assert.AreEqual(6, elem.IntLabel);

            elem.nocheck_setIntLabel(25);                                      //25 is not in the set
            Assert.False(iter.lowerBound(elem)); // llb makes sure that reading is possible, elem always from 3 till 18 (wrap over) after 20

            //for label
            Assert.True(iter.lowerBoundLabel(4));
            IElement element = iter.element;
            Assert.AreEqual(4, element.IntLabel);

            try
            {
                // An integer subset rejects a text label in the same way the label subset rejects
                // an integer one.
                iter.lowerBoundLabel("aap");
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException) { }
            elem.close();
            iter.close();

        }
    }
}
