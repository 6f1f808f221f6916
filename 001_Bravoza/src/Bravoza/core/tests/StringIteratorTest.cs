using System;
using log4net;
using Bravoza;
using NUnit.Framework;

namespace Bravoza.core.tests
{
    /// <summary>
    /// Tests for the iterator over text data P, covering positioning, value reads and the error
    /// raised when no position is current.
    /// </summary>
    [TestFixture]
    internal class StringIteratorTest : UnitBaseTest
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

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
        /// creates a multidim iterator on a mock data (is no reference so only this connection is valid!!!)
        /// </summary>
        /// <returns>a not null valid multidim iterator connected to session m_Session</returns>
        private StringIterator setUp2D()
        {
            initDomainSets3D();
            
            MockMultiDim subData = getMockStringData2D("P", false);
            
            m_MockSes.addData(subData, m_RunThreadState);
            
            IMultiDimData multi = m_Session.openMultiDim("P");
            return (StringIterator)multi.createIterator();
        }

        /// <summary>
        /// creates a multidim iterator on a mock data (is no reference so only this connection is valid!!!)
        /// </summary>
        /// <returns>a not null valid multidim iterator connected to session m_Session</returns>
        private StringIterator ReadOnlyDataIter()
        {
            MockMultiDim subData = getMockStringData2D("roP", true);

            m_MockSes.addData(subData, m_RunThreadState);

            IMultiDimData multi = m_Session.openMultiDim("roP");
            return (StringIterator)multi.createIterator();
        }

        /*************  TESTING BASE FUNCTIONS ****************/
        [Test]
        public void testCreateElement()
        {
            StringIterator iter = setUp2D();
            try
            {
                // A text iterator has no single element, so asking for one is invalid use.
                IElement elem = iter.Element;
                Assert.Fail("StringIterator should throw at createElement!!");
            }
            catch (BravozaInvalidUseException)
            {
            }
            iter.close();
        }

        [Test]
        public void testAs()
        {
            StringIterator iter = setUp2D();

            // The third step lands on position (1, 6), which holds "art".
            iter.next();
            iter.next();
            iter.next();

            Bravoza.ITuple tuple = iter.Tuple;
            checktup(tuple, 1, 6);

            string val = iter.String;
            Assert.AreEqual("art", val);

            // lowerBound moves to the first stored position at or after the given tuple; (five,
            // ocho) has a value, so the iterator stays exactly there.
            iter.lowerBound(new Bravoza.Tuple("five", "ocho"));
            tuple = iter.Tuple;
            checktup(tuple, 5, 8);

            val = iter.String;
            Assert.AreEqual("hex", val);

            iter.close();
        }

        [Test]
        public void testAsError()
        {
            StringIterator iter = setUp2D();
            
            userIgnoreError();

            // Reading before the first next() has no current position, so in ignore mode it
            // reports this once, prefixed with the data name.
            string val = iter.String;

            Assert.AreEqual(1, m_MockCB.m_Messages.Count);
            Assert.AreEqual("P: Not currently on a position.", m_MockCB.m_Messages[0].Message);
        }
    }
}
