/*
 * Exercises LabelRootSetIterator over a set built from a 21-entry label array in which only eight
 * entries are non-empty. createIterator builds that element space, initialises the root set, opens
 * the set through the session and casts its iterator, keeping the opened set in m_Set so a test
 * can change it afterwards. The tests move the iterator with next, seek with lowerBound by element
 * number or lowerBoundLabel by label, and copy the current position into an element with
 * getElement. Misuse, such as stepping past the end, is expected to throw
 * BravozaInvalidUseException.
 */
using System;
using System.Reflection;


using NUnit.Framework;

namespace Bravoza.core.tests
{
    using Element = Bravoza.core.Element;
    using ElementSpace = Bravoza.core.ElementSpace;
    using IElement = Bravoza.IElement;
    using LabelRootSetIterator = Bravoza.core.LabelRootSetIterator;

    /// <summary> Unit test for class LabelRootSetIterator.
    /// 
    /// </summary>
    /// <seealso cref="LabelRootSetIterator">
    /// </seealso>
    [TestFixture]
    internal class LabelRootSetIteratorTest:UnitBaseTest
    {
        /// <summary>
        /// Logger keyed by this test type; only testNext writes to it, and only when info logging
        /// is enabled.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set opened by createIterator, kept as a field so a test can add to it after the iterator
        /// exists, as testlowerBoundErrorInCard does.
        /// </summary>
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
        private LabelRootSetIterator createIterator()
        {

            // Non-empty labels sit at element numbers 0, 1, 3, 7, 8, 16, 19 and 20; testNext shows
            // that the iterator visits exactly those and skips the empty entries.
            string[] elementLabels = new string[]{"zero", "one", "", "three", "", "", "", "seven", "eight", "", "", "", "", "", "", "", "sixteen", "", "", "nineteen", "twenty"};
            string setIdent = "S0";
            	createElementSpace(setIdent, elementLabels);

            initThreadedRootSet(setIdent, false);

            m_Set = m_Session.openSet((string) setIdent);
            // The cast throws InvalidCastException if the set returns another iterator type,
            // failing the test before the null check.
            LabelRootSetIterator instance = (LabelRootSetIterator)m_Set.createIterator();
            Assert.NotNull(instance);

            return instance;
        }
        [Test]
        public void  testReadOnly()
        {
            string[] elementLabels = new string[]{"zero", "one", "", "three", "", "", "", "seven", "eight", "", "", "", "", "", "", "", "sixteen", "", "", "nineteen", "twenty"};
            string setIdent = "S0";
            createElementSpace(setIdent, elementLabels);

            // Same layout as createIterator but with true passed here; the test only checks that
            // reset, next, getElement, lowerBound and close run on this iterator without throwing.
            initThreadedRootSet(setIdent, true);
            
            m_Set = m_Session.openSet(setIdent);
            ISetIterator dummy = m_Set.createIterator();
            LabelRootSetIterator instance = (LabelRootSetIterator)dummy;
            Assert.NotNull(instance);
            IElement element = dummy.createElement();
            dummy.reset();
            dummy.next();
            dummy.getElement(element);
            // Seeks to the element just read, which is the first one after reset and next.
            instance.lowerBound(element);
            dummy.close();

        }

        [Test]
        public void  testElement()
        {

            LabelRootSetIterator instance = createIterator();
            IElement element = instance.createElement();
            Element e = (Element) element;

            // The first next lands on element 0 and the second on element 1, the second non-empty
            // label.
            instance.next();
            instance.next();
            instance.getElement(element);
            Assert.AreEqual(1, e.ElementNr);
            // The iterator's own element field is read directly, so its label is checked without
            // going through e.
            Assert.AreEqual("one", instance.element.Label);

            instance.close();
            element.close();
        }
        [Test]
        public void  testNext()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("testNext");
            }
            LabelRootSetIterator instance = createIterator();
            IElement element = instance.createElement();

            // Each next moves to the following non-empty label, and getElement copies its element
            // number into e, which refers to the same object as element.
            Assert.True(instance.next());
            instance.getElement(element);
            int expecting;
            Element e = (Element) element;
            expecting = e.ElementNr;
            Assert.AreEqual(0, expecting);
            Assert.True(instance.next());
            instance.getElement(element);
            expecting = e.ElementNr;
            Assert.AreEqual(1, expecting);
            Assert.True(instance.next());
            instance.getElement(element);
            expecting = e.ElementNr;
            Assert.AreEqual(3, expecting);
            Assert.True(instance.next());
            instance.getElement(element);
            expecting = e.ElementNr;
            Assert.AreEqual(7, expecting);
            Assert.True(instance.next());
            instance.getElement(element);
            expecting = e.ElementNr;
            Assert.AreEqual(8, expecting);
            Assert.True(instance.next());
            instance.getElement(element);
            expecting = e.ElementNr;
            Assert.AreEqual(16, expecting);
            Assert.True(instance.next());
            instance.getElement(element);
            expecting = e.ElementNr;
            Assert.AreEqual(19, expecting);
            Assert.True(instance.next());
            instance.getElement(element);
            expecting = e.ElementNr;
            Assert.AreEqual(20, expecting);
            // Element 20 is the last non-empty label, so next now returns false.
            Assert.False(instance.next());

            instance.close();
            element.close();

        }
        [Test]
        public void  testlowerBound()
        {

            LabelRootSetIterator instance = createIterator();
            IElement element = instance.createElement();
            Element e = (Element) element;

            // Element 9 has an empty label, so lowerBound moves to the first listed element at or
            // above it, 16, and next then gives 19.
            e.ElementNr = 9;
            Assert.True(instance.lowerBound(element));
            instance.getElement(element);
            Assert.AreEqual(16, e.ElementNr);
            Assert.True(instance.next());
            instance.getElement(element);
            Assert.AreEqual(19, e.ElementNr);

            // Seeking backward also works: 3 is present, so lowerBound lands exactly on it.
            e.ElementNr = 3;
            Assert.True(instance.lowerBound(element));
            instance.getElement(element);
            Assert.AreEqual(3, e.ElementNr);

            e.ElementNr = 19;
            Assert.True(instance.lowerBound(element));
            // e was set to 19 just above with no getElement call, so this checks that the value is
            // still 19 after lowerBound.
            Assert.AreEqual(19, e.ElementNr);

            e.ElementNr = 25;
            // 25 is above the highest element number, 20, so no position qualifies and lowerBound
            // returns false.
            Assert.False(instance.lowerBound(element));

            // lowerBoundLabel seeks by label text instead of by element number.
            Assert.True(instance.lowerBoundLabel("one"));
            instance.getElement(element);
            Assert.AreEqual("one", element.Label);
            try
            {
                // An integer passed to lowerBoundLabel is expected to throw
                // BravozaInvalidUseException.
                instance.lowerBoundLabel(1234);
                Assert.Fail("expected throw");
            }
            catch (BravozaInvalidUseException)
            {
                // empty
            }

            element.close();
            instance.close();
        }
        [Test]
        public void  testlowerBoundErrorInCard()
        {

            LabelRootSetIterator instance = createIterator();
            IElement element = instance.createElement();

            // After this update and the mock's default error, the test expects lowerBound to
            // return false rather than throw, and exactly one message to reach the session-close
            // callback.
            m_Set.add((string) "twentytwo");
            userCloseSessionOnError();
            m_Session.updateData();
            m_MockSes.getMockData("S0").m_ErrorSetter.setDefaultError();

            Element e = (Element) element;
            e.ElementNr = 9;
            Assert.False(instance.lowerBound(element));
            Assert.AreEqual(1, m_MockCallBackSessionClose.m_Messages.Count);


        }
        [Test]
        public void  testNextAfterLast()
        {

            LabelRootSetIterator instance = createIterator();
            // The empty loop body calls next until it reports no more elements.
            do 
            {
            } while (instance.next());
            try
            {
                // Calling next again after it has returned false counts as misuse and must throw.
                instance.next();
                Assert.Fail("expected an error!");
            }
            catch (BravozaInvalidUseException)
            {
                // empty
            }
            IElement element = instance.createElement();
            // Only the label is filled in before lowerBound seeks from it, moving the iterator off
            // its past-the-end state.
            element.nocheck_setLabel("one");
            instance.lowerBound(element);
            instance.next(); // restore position
        }
    }
}
