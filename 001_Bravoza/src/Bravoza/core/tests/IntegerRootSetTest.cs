/*
 * Tests for the "Integers" root set: element creation, iteration, the mapping between element
 * number and ordinal, and membership lookups by element, int and string. testErrorOnWrite checks
 * that read operations leave m_MockCB.m_Messages empty. It also checks that every write attempt
 * adds exactly one message to that list instead of throwing.
 */
using System;
using NUnit.Framework;

namespace Bravoza.core.tests
{
    /// <summary>
    /// Test handling of a set.
    /// </summary>
    [TestFixture()]
    class IntegerRootSetTest : UnitBaseTest
    {
        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [SetUp()]
        public void setUp()
        {
            setUpTest();
        }

        [TearDown()]
        public void tearDown()
        {
            tearDownTest();
        }
        
        [Test()]
        public void testCreateElement()
        {
            ISetData set = m_Session.openSet("Integers");
            IntElement e = (IntElement)set.createElement();
            // An element created by the set refers back to that same set.
            Assert.AreEqual(set, e.getSet());
        }

        [Test()]
        public void testIterator()
        {
            IntegerRootSetIterator it = (IntegerRootSetIterator)m_Session.openSet("Integers").createIterator();
            Assert.True(it.next());
            IElement beforeElement = it.createElement();
            IntElement ie = (IntElement)beforeElement;
            it.getElement(beforeElement);
            Assert.AreEqual(2, ie.ElementNr);

            beforeElement.IntLabel = 1000;
            // lowerBound lands on label 1000, and the two next calls move on to 1002.
            Assert.True(it.lowerBound((IElement)beforeElement));
            Assert.True(it.next());
            it.next();
            it.getElement(beforeElement);
            Assert.AreEqual(1002, beforeElement.IntLabel);
            // After reset and a single next, the element number is back to the first one, 2.
            it.reset();
            it.next();
            it.getElement(beforeElement);
            Assert.AreEqual(2, ie.ElementNr);
        }

        [Test()]
        public void testErrorOnWrite()
        {
            initInt1D(false);
            IntegerRootSet set = (IntegerRootSet)m_Session.openSet("Integers");
            Assert.NotNull(set);
            userIgnoreError(); // ignoring readonly statements
            Element a = (Element)set.createElement();
            a.ElementNr = 2;
            // None of these read-only calls may add a message; the empty-list assertion after
            // close verifies this.
            set.contains(a);
            _ = set.Cardinality;
            _ = set.Dimension;
            set.createIterator();
            _ = set.Name;
            _ = set.DataType;
            _ = set.ValueType;
            set.elementCompatible(a);
            set.close();

            Assert.IsEmpty(m_MockCB.m_Messages);
            IntegerRootSet root = (IntegerRootSet)m_Session.openSet("Integers");
            // Each write call below adds one message, so the count grows by one per call, from 1
            // up to 7.
            root.empty();
            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual("Integers: The integer root set is readonly.", m_MockCB.m_Messages[0].Message);
            root.add(15);
            Assert.AreEqual(2, m_MockCB.m_Messages.Count);
            root.add("new!");
            Assert.AreEqual(3, m_MockCB.m_Messages.Count);
            // An element built directly on the root set gets a label, so that add and remove by
            // element are also checked.
            IntElement e = new IntElement(root, true);
            e.IntLabel = -4785;
            root.add(e);
            Assert.AreEqual(4, m_MockCB.m_Messages.Count);
            root.remove(e);
            Assert.AreEqual(5, m_MockCB.m_Messages.Count);
            root.remove(5);
            Assert.AreEqual(6, m_MockCB.m_Messages.Count);
            root.remove("5");
            Assert.AreEqual(7, m_MockCB.m_Messages.Count);
        }

        [Test()]
        public void testUsedFunctions()
        {
            initInt1D(false);
            Element e = (Element)m_Session.openSet("Integers").createElement();
            // Ordinal 1 gives element number 2, and element number 10 gives ordinal 9, so in these
            // cases ordinal equals element number minus one.
            e.Ordinal = 1;
            int eid = e.ElementNr;
            Assert.AreEqual(2, eid);
            e.ElementNr = 10;
            int eord = e.Ordinal;
            Assert.AreEqual(10 - 1, eord);
        }

        [Test()]
        public void testFind()
        {
            ISetData sd = m_Session.openSet("Integers");
            IElement e = sd.createElement();
            // nocheck_setIntLabel sets the label directly, so contains is tested with labels 12
            // and 11.
            e.nocheck_setIntLabel(12);
            Assert.True(sd.contains(e));
            e.nocheck_setIntLabel(11);
            Assert.True(sd.contains(e));
            e.Ordinal = 1;
            int label = e.IntLabel;
            // The value one below the label of ordinal 1 is not a member.
            Assert.False(sd.contains(label - 1));
            e.close();
            // contains also accepts plain ints, and it works after the element has been closed.
            Assert.True(sd.contains(2));
            Assert.True(sd.contains(5));
            try
            {
                // A string argument throws BravozaInvalidUseException rather than returning false.
                sd.contains("one");
                Assert.Fail("expected a throw...");
            }
            catch (BravozaInvalidUseException) { }
        }
    }
}
