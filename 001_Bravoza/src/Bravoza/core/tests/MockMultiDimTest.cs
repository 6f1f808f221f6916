/*
 * Checks that a 3D MockMultiDim added to the mock session opens filtered data views and filtered
 * iterators of the expected tuple counts. Each test builds the data through base-class helpers and
 * names its three domains and roots. It then fills a Filter with one domain entry and one element
 * per dimension, all free by default, and opens the view or iterator with a null callback. Each
 * caught TimeOutException or UserException is asserted equal to null, so the test fails and
 * reports it.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using armi4net;
using log4net;
using log4net.Config;
using NUnit.Framework;

namespace Bravoza.core.tests
{
    using rapi4net.RAPI;
    /// <summary>
    /// unittests for opening multidim view on testdata
    /// </summary>
    [TestFixture]
// ReSharper disable InconsistentNaming
    class MockMultiDimTest : UnitBaseTest
    {
        /// <summary>
        /// The logger is named after the declaring type, so the debug lines can be traced to this
        /// fixture.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// create mockdata for test
        /// </summary>
        [SetUp]
        public void setUp()
        {
            // Runs the shared base-class setup before each test; m_MockSes and m_RunThreadState
            // are used after it.
            setUpTest();
        }

        [TearDown]
        public void tearDown()
        {
            // Pairs with setUpTest so every test is followed by the shared base-class teardown.
            tearDownTest();
        }

        [Test]
        public void testOpenFilterViewIdentity()
        {
            logger.Debug("testOpenFilterViewIdentity");
            // In every test here this comes before getMockData3D.
            initDomainSets3D();
            MockMultiDim p = getMockData3D("P", false);
            Assert.IsNotNull(p);
            // The data is added to the session before any view is opened on it.
            m_MockSes.addData(p,m_RunThreadState);

            string[] domains = new[] { "T0", "T1", "T2" };
            string[] roots = new[] { "S0", "S1", "S2" };
            p.setDomainNames(domains, roots);
            Filter f = new Filter();
            f.domains = new string[3];
            f.elements = new int[3];
            for (int i = 0; i < f.domains.Length; i++)
            {
                f.domains[i] = domains[i];
                // Every dimension is left free and each domain is named as set on p, so the view
                // is expected to hold exactly as many tuples as p.
                f.elements[i] = BaseElement.FreeElement;
            }

            IDataCallBack callBack = null;
            Status status = new Status();

         try
            {
                MockMultiDim view = (MockMultiDim) p.openDataView(f, callBack, ref status);

                Assert.IsNotNull(view);
                Assert.AreEqual(p.m_Tuples.Count, view.m_Tuples.Count);
            }
            catch (TimeOutException e)
            {
                // Comparing the exception with null always fails, and the message carries the
                // exception.
                Assert.AreEqual(null, e);
            }
            catch (UserException e)
            {
                Assert.AreEqual(null, e);
            }

        }

        [Test]
        public void testOpenFilterView()
        {
            logger.Debug("testOpenFilterView");
            initDomainSets3D();
            MockMultiDim p = getMockData3D("P", false);
            Assert.IsNotNull(p);
            m_MockSes.addData(p, m_RunThreadState);

            string[] domains = new[] { "T0", "T1", "T2" };
            string[] roots = new[] { "S0", "S1", "S2" };
            p.setDomainNames(domains, roots);

            //filter all indices of dimension 1, with index 3
            Filter f = new Filter();
            f.domains = new string[3];
            f.elements = new int[3];
            for (int i = 0; i < f.domains.Length; i++)
            {
                // Unlike the identity test, the domain names stay empty here, so only the element
                // entries differ between the two filters.
                f.domains[i] = "";
                f.elements[i] = BaseElement.FreeElement;
            }
            // Only dimension 1 is fixed, to element 3, and the other two stay free. The expected
            // count is written as 3*2.
            f.elements[1] = 3; 
            IDataCallBack callBack = null;
            Status status = new Status();

            try
            {
                MockMultiDim view = (MockMultiDim)p.openDataView(f, callBack, ref status);

                Assert.IsNotNull(view);
                Assert.AreEqual(3*2, view.m_Tuples.Count); //two dims output
            }
            catch (TimeOutException e)
            {
                Assert.AreEqual(null, e);
            }
            catch (UserException e)
            {
                Assert.AreEqual(null, e);
            }
        }

        [Test]
        public void testOpenFilterIterator()
        {
            logger.Debug("testOpenFilterIterator");
            initDomainSets3D();
            MockMultiDim p = getMockData3D("P", false);
            Assert.IsNotNull(p);
            m_MockSes.addData(p, m_RunThreadState);

            string[] domains = new[] { "T0", "T1", "T2" };
            string[] roots = new[] { "S0", "S1", "S2" };
            p.setDomainNames(domains, roots);

            //filter all indices of dimension 1, with index 5
            Filter f = new Filter();
            f.domains = new string[3];
            f.elements = new int[3];
            for (int i = 0; i < f.domains.Length; i++)
            {
                f.domains[i] = "";
                f.elements[i] = BaseElement.FreeElement;
            }
            // The element is 5 here, so the expected count is 5*2+1 = 11 tuples.
            f.elements[1] = 5;
            IIteratorCallBack callBack = null;
            Status status = new Status();

            // Both are passed by ref and start at 0, and their values after the call are not
            // checked.
            int blocksize = 0;
            int dataversion = 0;
            try
            {
                // This cast is not inside either catch, so an object of another type would fail
                // the test with an InvalidCastException.
                MockIterator itt = (MockIterator)p.openFilteredIterator(callBack, f, ref blocksize, ref dataversion, ref status);

                Assert.IsNotNull(itt);
                Assert.AreEqual(5 * 2 + 1, itt.m_Tuples.Count); //two dims output + 1 scalar
            }
            catch (TimeOutException e)
            {
                Assert.AreEqual(null, e);
            }
            catch (UserException e)
            {
                Assert.AreEqual(null, e);
            }
        }
    }
}
