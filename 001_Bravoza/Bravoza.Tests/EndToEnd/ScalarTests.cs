/*
 * Opens a child session and checks scalars of each kind, double, integer, string and element. It
 * writes a new value to each, calls updateData, and reads them all back.
 */
using NUnit.Framework;

namespace Bravoza.EndToEnd
{
    [TestFixture]
    class ScalarTests : EngineTest
    {
        [Test]
        public void testScalarsOfEachType()
        {
            ISession session = openChild();
            try
            {
                IScalarData rate = session.openScalar("Rate");
                IScalarData count = session.openScalar("Count");
                IScalarData title = session.openScalar("Title");
                IScalarData capital = session.openScalar("Capital");
                Assert.AreEqual(1.5, rate.Double);
                Assert.AreEqual(3, count.Int);
                Assert.AreEqual("test model", title.String);
                Assert.AreEqual("Amsterdam", capital.Element.Label);

                rate.setValue(2.25);
                count.setValue(11);
                title.setValue("changed");
                // An element value is made from the scalar itself with createElementValue, then
                // labelled before it is written.
                IElement utrecht = capital.createElementValue();
                utrecht.Label = "Utrecht";
                capital.setValue(utrecht);
                session.updateData();

                Assert.AreEqual(2.25, rate.Double);
                Assert.AreEqual(11, count.Int);
                Assert.AreEqual("changed", title.String);
                Assert.AreEqual("Utrecht", capital.Element.Label);
            }
            finally
            {
                session.close();
            }
        }
    }
}
