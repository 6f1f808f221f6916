/*
 * NUnit test that reads, writes and rereads one cell of a three-dimensional mock data set through
 * a scalar view. The base class's setup and teardown wrap each test. The mock data is registered
 * with the mock session and then opened by name through the real session, so the view reads what
 * the mock supplied.
 */
using System;
using System.Reflection;
using Bravoza.core.tests;
using NUnit.Framework;
using log4net;

namespace Bravoza.core.tests
{
	[TestFixture]
    class DoubleScalarDataViewTest : UnitBaseTest
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	    /// <summary>
	    /// Initialize the test environment.
	    /// </summary>
		[SetUp]
		public void setUp() {
            setUpTest();
		}

        /// <summary>
        /// Tear the test environment down after each test.
        /// </summary>
		[TearDown]
		public void tearDown(){  
			tearDownTest();
		}

        [Test]
        public void testScalarValueSimple()
        {
            initDomainSets3D();

            MockMultiDim mmd = getMockData3D("P", false);
            NUnit.Framework.Assert.IsNotNull(mmd);

            m_MockSes.addData(mmd, m_RunThreadState);

            var mdata = m_Session.openMultiDim("P");

            var mfilter = mdata.createFilter();

            // Each of the three dimensions is pinned to one member, so the view addresses a single
            // cell; the cast below throws if the view is not scalar.
            mfilter.restrict(0, "one");
            mfilter.restrict(1, "dos");
            mfilter.restrict(2, "tre");

            var mview = mdata.openView(mfilter);
            NUnit.Framework.Assert.IsNotNull(mview);
            var iview = (IScalarDataView)mview;
            NUnit.Framework.Assert.IsNotNull(iview);

            double dd = iview.Double;
            // The mock data is expected to hold 3.0 at this cell, within a tolerance of 1e-08.
            NUnit.Framework.Assert.AreEqual(3.0, dd, 1e-08);

            double newVal = 3.14;

            ((IScalarData)iview).setValue(newVal);
         
            // The value is reread through the same view without reopening it, so the write must
            // already be visible there.
            dd = iview.Double;
            NUnit.Framework.Assert.AreEqual(newVal, dd, 1e-08);

            iview.close();

            mdata.close();
        }
    }
}
