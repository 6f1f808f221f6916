/*
 * Tests how a Filter, obtained from a mock three-dimensional data object "P", restricts each
 * dimension to a set, an element, a text label or an integer label. Each test first loads the mock
 * domain sets, registers "P" with the mock session and opens it, then checks the filter's internal
 * tuple, its ToString form or the arrays it writes into a rapi4net filter. Failed restrictions are
 * expected to throw BravozaInvalidUseException and to leave the dimension unrestricted. Objects
 * are closed at the end of each test so that the element store ends up empty.
 */
using System;
using NUnit.Framework;
using Bravoza.core.tests;
using rapi4net;
namespace Bravoza.core.tests
{
	[TestFixture]
	class FilterTest : UnitBaseTest
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
		[Test]
		public void testCreateFromMultiDim()
		{
			initSparse3D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			// The cast to Filter gives the test access to internals such as m_Tuple, which the
			// interface returned by createFilter does not expose.
			Filter f = (Filter)data.createFilter();
			// A new filter starts with no domain set and no fixed element in any of the three
			// dimensions.
			Assert.AreEqual(null, f.getDomain(0));
			Assert.AreEqual(null, f.getDomain(1));
			Assert.AreEqual(null, f.getDomain(2));
			Assert.False(f.isFixed(0));
			Assert.False(f.isFixed(1));
			Assert.False(f.isFixed(2));
			f.close();
			data.close();
		}
		[Test]
		public void testElements()
		{
			initSparse3D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			Filter f = (Filter)data.createFilter();
			f.restrict(0, "three");
			Assert.AreEqual("three", f.getElement(0).Label);
			// An element created from an index domain has no label yet, so it does not point at
			// any member of that domain.
			IElement ie = data.getIndexDomain(2).createElement();
			try
			{
				f.restrict(2, ie);
				Assert.Fail("expected an exception because  e2 is not initialized!");
			}
			catch (BravozaInvalidUseException e)
			{
			}
			ie.Label = "fem";
			f.restrict(2, ie);
			f.close();
			ie.close();
			// The session's element store is empty once the filter and the standalone element are
			// both closed, so each must be released by its owner.
			Assert.AreEqual(0, m_Session.m_ElementStore.Count);
		}
		[Test]
		public void testRestrictDomain()
		{
			initSparse3D();
			initSubSub2D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			ISetData set = m_Session.openSet("U0");
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			// U0 is accepted as a domain for dimension 0, and getDomain then returns that same set
			// object.
			f.restrict(0, set);
			Assert.AreEqual(set, f.getDomain(0));
			f.close();
			set.close();
			data.close();
		}
		[Test]
		public void testRestrictDomainFailElementSpace()
		{
			initSparse3D();
			initSubSub2D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			ISetData set = m_Session.openSet("U1");
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			try
			{
				f.restrict(0, set);
				Assert.Fail("expected an exception because set U1 is not compatibile with set T0");
			}
			catch (BravozaInvalidUseException e)
			{
			}
			// A rejected set leaves the dimension's domain null instead of half-applied.
			Assert.AreEqual(null, f.getDomain(0));
			f.close();
			set.close();
			data.close();
		}
		[Test]
		public void testRestrictDomainFailSubset()
		{
			initSparse3D();
			initSubSub2D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			ISetData set = m_Session.openSet("S0");
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			try
			{
				f.restrict(0, set);
				Assert.Fail("expected an exception because set S0 is not a subset of domain-set T0");
			}
			catch (BravozaInvalidUseException e)
			{
			}
			Assert.AreEqual(null, f.getDomain(0));
			f.close();
			set.close();
			data.close();
		}
		[Test]
		public void testRestrictElement()
		{
			initSparse3D();
			initSubSub2D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			ISetData set = m_Session.openSet("U0");
			IElement elem = set.createElement();
			elem.Label = "twelve";
			Element e = (Element)elem;
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			f.restrict(0, e);
			// Restricting by an element copies its element number into the filter's internal
			// tuple, so the test compares numbers and not element objects.
			Assert.AreEqual(e.ElementNr, f.m_Tuple.m_Elements[0].ElementNr);
			f.close();
			e.close();
			set.close();
			data.close();
		}
		[Test]
		public void testRestrictLabel()
		{
			initSparse3D();
			initSubSub2D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			String label = "twelve";
			f.restrict(0, label);
			Assert.AreEqual(label, f.m_Tuple.m_Elements[0].Label);
			f.close();
			data.close();
		}
		[Test]
		public void testRestrictLabelFail()
		{
			initSparse3D();
			initSubSub2D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			String label = "onehundredandeighty";
			try
			{
				f.restrict(0, label);
				Assert.Fail("expected an exception because element '" + label + "' is not in the domain");
			}
			catch (BravozaInvalidUseException e)
			{
			}
			// A label missing from the domain leaves dimension 0 at FreeElement, the marker for an
			// unrestricted slot.
			Assert.AreEqual(BaseElement.FreeElement, f.m_Tuple.m_Elements[0].ElementNr);
			f.close();
			data.close();
		}
		[Test]
		public void testRestrictIntLabel()
		{
			initSparse3D();
			initInt1D(false);
			MockMultiDim mm = getMockData3D("P", false);
			// The third dimension is pointed at the integer domain sets from initInt1D, so that an
			// int label can be resolved against it.
			String[] domains = new String[] { "T0", "T1", "SubInt" };
			String[] subsets = new String[] { "S0", "S1", "Integers" };
			mm.setDomainNames(domains, subsets);
			m_MockSes.addData(mm, m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			int label = 12;
			f.restrict(2, label);
			Assert.AreEqual(label, f.m_Tuple.m_Elements[2].IntLabel);
			f.close();
			data.close();
		}
		[Test]
		public void testRestrictIntLabelFail()
		{
			initSparse3D();
			initInt1D(false);
			MockMultiDim mm = getMockData3D("P", false);
			String[] domains = new String[] { "T0", "T1", "SubInt" };
			String[] subsets = new String[] { "S0", "S1", "Integers" };
			mm.setDomainNames(domains, subsets);
			m_MockSes.addData(mm, m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			int label = 180;
			try
			{
				f.restrict(2, label);
				Assert.Fail("expected an exception because element '" + label + "' is not in the domain");
			}
			catch (BravozaInvalidUseException e)
			{
			}
			Assert.AreEqual(BaseElement.FreeElement, f.m_Tuple.m_Elements[2].ElementNr);
			f.close();
			data.close();
		}
		[Test]
		public void testToString()
		{
			initSparse3D();
			initSubSub2D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			ISetData set = m_Session.openSet("U0");
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			f.restrict(0, set);
			f.restrict(1, "doce");
			Assert.AreEqual(set, f.getDomain(0));
			String s = f.ToString();
			// In this form a set restriction prints the set's name, a fixed element prints @
			// followed by the quoted label, and a free dimension prints *.
			Assert.AreEqual("Filter<U0,@'doce',*>", s);
			f.close();
			set.close();
			data.close();
		}
		[Test]
		public void testCopyCtor()
		{
			initSparse3D();
			initSubSub2D();
			m_MockSes.addData(getMockData3D("P", false), m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			ISetData set = m_Session.openSet("U0");
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			f.restrict(0, set);
			f.restrict(1, "doce");
			Assert.AreEqual(set, f.getDomain(0));
			String s1 = f.ToString();
			Assert.AreEqual("Filter<U0,@'doce',*>", s1);
			// The copy constructor carries over every restriction, which the identical ToString
			// output confirms; the copy is closed separately from the original.
			Filter f2 = new Filter(f);
			String s2 = f2.ToString();
			Assert.AreEqual(s1, s2);
			f2.close();
			f.close();
			set.close();
			data.close();
		}
		[Test]
		public void testCreateRapiFilter()
		{
			initSparse3D();
			initSubSub2D();
			MockMultiDim mt = getMockData3D("P", false);
			m_MockSes.addData(mt, m_RunThreadState);
			IMultiDimData data = m_Session.openMultiDim("P");
			ISetData set = m_Session.openSet("U0");
			Filter f = (Filter)data.createFilter();
			Assert.IsNotNull(f);
			f.restrict(0, set);
			f.restrict(1, "doce");
			// One base set per dimension, in dimension order, is passed to createRapiFilter.
			BaseSet[] bsets = new BaseSet[3];
			bsets[0] = (BaseSet)m_Session.openSet("T0");
			bsets[1] = (BaseSet)m_Session.openSet("T1");
			bsets[2] = (BaseSet)m_Session.openSet("T2");
			rapi4net.RAPI.Filter rf = new rapi4net.RAPI.Filter();
			int count = -1;
			try
			{
				count = f.createRapiFilter(bsets, rf);
			}
			catch (InternalException e)
			{
				Assert.Fail("This is not what this test is about!");
			}
			// Two dimensions are restricted (0 by set, 1 by element), so the count is 2; the third
			// stays free.
			Assert.AreEqual(2, count);
			Assert.AreEqual(3, rf.domains.Length);
			Assert.AreEqual(3, rf.elements.Length);
			Assert.AreEqual("U0", rf.domains[0]);
			// A dimension not restricted by a set gets an empty domain name, and one without a
			// fixed element gets FreeElement; 'doce' resolves to element number 12 in the mock
			// data.
			Assert.AreEqual("", rf.domains[1]);
			Assert.AreEqual("", rf.domains[2]);
			Assert.AreEqual(BaseElement.FreeElement, rf.elements[0]);
			Assert.AreEqual(12, rf.elements[1]);
			Assert.AreEqual(BaseElement.FreeElement, rf.elements[2]);
			// Sets and objects are closed in the reverse order of opening.
			bsets[2].close();
			bsets[1].close();
			bsets[0].close();
			f.close();
			set.close();
			data.close();
		}
	} // TestClass
}
