/*
 * Tests for the iterator of the "Integers" set. They check stepping with next, positioning with
 * lowerBound and lowerBoundLabel, the state text from ToString, reset, and the errors raised once
 * the iterator has run past its end. Each test opens the set through createIterator, which uses
 * m_Session from the base setup. Every test that reads values passes one reusable element to
 * getElement, which refills it in place.
 */
using NUnit.Framework;

namespace Bravoza.core.tests
{
    /// <summary>
    /// Test handling of an IntegerRootSetIterator.
    /// </summary>
    [TestFixture()]
    class IntegerRootSetIteratorTest : UnitBaseTest
    {
        /// <summary>
        /// Holds the set that createIterator opened, so it stays referenced for as long as its
        /// iterator is in use.
        /// </summary>
        ISetData m_Set;

        [SetUp()]
        public void setUp()
        {
            // Must run before createIterator, which reads m_Session from the base class.
            setUpTest();
        }

        [TearDown()]
        public void tearDown()
        {
            tearDownTest();
        }

        /// <summary>
        /// Convenience member.
        /// </summary>
        /// <returns>the new iterator.</returns>
        IntegerRootSetIterator createIterator()
        {
            m_Set = m_Session.openSet("Integers");
            // The cast requires the "Integers" set to hand out an IntegerRootSetIterator; any
            // other type fails the test with an InvalidCastException.
            IntegerRootSetIterator it = (IntegerRootSetIterator)m_Set.createIterator();
            Assert.NotNull(it);
            return it;
        }

        [Test()]
        public void testTuple()
        {
            IntegerRootSetIterator it = createIterator();
            IElement e = it.createElement();
            it.next();
            it.getElement(e);
            // The first next lands on element number 2, whose label is -1073741820; testToString
            // shows the same label for this first position.
            Assert.AreEqual(2, ((BaseElement)e).ElementNr);
            int x = 0;
            x = it.element.IntLabel;
            Assert.AreEqual(-1073741820, x);
            it.close();
            e.close();
        }

        [Test()]
        public void testToString()
        {
            IntegerRootSetIterator it = createIterator();
            // Before any next call the iterator reports the set name followed by "(before first)".
            Assert.AreEqual("Integers" + "(before first)", it.ToString());
            it.next();
            Assert.AreEqual("Integers@-1073741820", it.ToString());
            // Its return value is not checked here; the following ToString shows that the iterator
            // ended up past its last element.
            it.lowerBoundLabel(1073741820);
            Assert.AreEqual("Integers(at end)", it.ToString());
            // A search that finds its label positions the iterator again.
            Assert.True(it.lowerBoundLabel(5));
            // A successful lowerBoundLabel after reaching the end shows the exact label found.
            Assert.AreEqual("Integers@5", it.ToString());
            // reset goes back to before the first element, so the next call yields the first label
            // again.
            it.reset();
            it.next();
            Assert.AreEqual("Integers@-1073741820", it.ToString());
        }

        [Test()]
        public void testNext()
        {
            IntegerRootSetIterator it = createIterator();
            IElement e = it.createElement();
            Assert.True(it.next());
            it.getElement(e);
            // be refers to the same object as e, so each getElement below updates be as well.
            BaseElement be = (BaseElement)e;
            {
                int value_2 = 2;
                Assert.AreEqual(value_2, be.ElementNr);
            }
            Assert.True(it.next());
            it.getElement(e);
            // Each further next raises the element number by one, so this sequence checks numbers
            // 2 to 9.
            Assert.AreEqual(2+1, be.ElementNr);

            Assert.True(it.next());
            it.getElement(e);
            Assert.AreEqual(4, be.ElementNr);

            Assert.True(it.next());
            it.getElement(e);
            Assert.AreEqual(5, be.ElementNr);

            Assert.True(it.next());
            it.getElement(e);
            Assert.AreEqual(6, be.ElementNr);

            Assert.True(it.next());
            it.getElement(e);
            Assert.AreEqual(7, be.ElementNr);

            Assert.True(it.next());
            it.getElement(e);
            Assert.AreEqual(8, be.ElementNr);

            Assert.True(it.next());
            it.getElement(e);
            Assert.AreEqual(9, be.ElementNr);
            it.close();
            e.close();
        }

        [Test()]
        public void testlowerBound()
        {
            IntegerRootSetIterator it = createIterator();
            IElement e = it.createElement();
            IntElement ie = (IntElement)e;
            // test lowerbound for tuple
            ie.ElementNr = 3;
            // lowerBound with an element number that exists puts the iterator on that very
            // element, not after it.
            Assert.True(it.lowerBound(e));
            it.getElement(e);
            Assert.AreEqual(3, ie.ElementNr);

            ie.ElementNr = 5555;
            Assert.True(it.lowerBound(e));
            it.getElement(e);
            Assert.AreEqual(5555, ie.ElementNr);

            // From 5555, next steps to 5556.
            Assert.True(it.next());
            it.getElement(e);
            Assert.AreEqual(5556, ie.ElementNr);

            ie.ElementNr = int.MaxValue - 5; // elementnr > last ordinal element nr
            // The number is beyond the last element, and the return value is not asserted; the
            // getElement that follows must throw BravozaRuntimeException.
            it.lowerBound(e);
            try
            {
                it.getElement(e);
                Assert.Fail("expected throw");
            }
            catch (BravozaRuntimeException) { }

            // test lowerbound for labels
            Assert.True(it.lowerBoundLabel(-5));
            // A negative label is found, and getElement fills e with that label.
            it.getElement(e);
            Assert.AreEqual(-5, e.IntLabel);
            try
            {
                // A string label on this integer set throws BravozaInvalidUseException instead of
                // returning false.
                it.lowerBoundLabel("label");
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException) { }

            e.close();
            it.close();
        }

        [Test()]
        public void testNextAfterLast()
        {
            IntegerRootSetIterator it = createIterator();
            // Starting close to the top label keeps the loop below short.
            it.lowerBoundLabel(1073741808);
            while (it.next())
            {
            }
            try
            {
                // Once next has returned false, another next throws BravozaInvalidUseException.
                it.next();
                Assert.Fail("expected an error!");
            }
            catch (BravozaInvalidUseException) { }
            IElement e = it.createElement();
            e.nocheck_setIntLabel(0);
            // Repositioning with lowerBound on label 0 makes next usable again; the test passes as
            // long as this next does not throw.
            it.lowerBound(e);
            it.next();
        }

        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
