/*
 * Checks set data: root, sub and integer sets. It covers membership, adding and removing elements,
 * appending or replacing all labels, and emptying, reading the labels back through a set iterator.
 */
using System.Collections.Generic;
using NUnit.Framework;

namespace Bravoza.EndToEnd
{
    [TestFixture]
    class SetTests : SessionTest
    {
        private static List<string> labels(ISetData set)
        {
            List<string> result = new List<string>();
            ISetIterator it = set.createIterator();
            // One element object is reused and filled by getElement on each step; the iterator is
            // closed when done.
            IElement element = it.createElement();
            while (it.next())
            {
                it.getElement(element);
                result.Add(element.Label);
            }
            it.close();
            return result;
        }

        [Test]
        public void testRootSet()
        {
            ISetData cities = m_Session.openSet("Cities");
            CollectionAssert.AreEqual(new[] { "Amsterdam", "Rotterdam", "Utrecht", "Eindhoven" }, labels(cities));
            Assert.True(cities.contains("Utrecht"));
            Assert.False(cities.contains("Delft"));

            cities.add("Delft");
            cities.remove("Eindhoven");
            m_Session.updateData();
            // The added Delft comes last, in the place of the removed Eindhoven.
            CollectionAssert.AreEqual(new[] { "Amsterdam", "Rotterdam", "Utrecht", "Delft" }, labels(cities));

            cities.appendLabels("Leiden", "Delft");
            // Delft is already a member, so only Leiden is added: 4 + 1 = 5.
            Assert.AreEqual(5, cities.Cardinality);
            cities.setLabels("Zwolle", "Utrecht");
            m_Session.updateData();
            // setLabels replaces the whole content. Only membership is compared here, not order.
            CollectionAssert.AreEquivalent(new[] { "Zwolle", "Utrecht" }, labels(cities));
            cities.empty();
            Assert.AreEqual(0, cities.Cardinality);
        }

        [Test]
        public void testSubSet()
        {
            ISetData ports = m_Session.openSet("Ports");
            CollectionAssert.AreEqual(new[] { "Amsterdam", "Rotterdam" }, labels(ports));
            ports.add("Delft");
            ports.remove("Amsterdam");
            m_Session.updateData();

            CollectionAssert.AreEqual(new[] { "Rotterdam", "Delft" }, labels(ports));
            // An element added to the subset is added to its root too; one removed stays there.
            ISetData cities = m_Session.openSet("Cities");
            Assert.True(cities.contains("Delft"));
            Assert.True(cities.contains("Amsterdam"));
        }

        [Test]
        public void testIntegerSet()
        {
            ISetData years = m_Session.openSet("Years");
            Assert.AreEqual(3, years.Cardinality);
            Assert.True(years.contains(2025));
            years.add(2027);
            // One year is added and one removed, so Years still has 3 elements. appendLabels then
            // brings it to 5, and setLabels(1999) cuts it to 1.
            years.remove(2024);
            m_Session.updateData();
            Assert.False(years.contains(2024));
            Assert.True(years.contains(2027));
            years.appendLabels(2030, 2031);
            Assert.AreEqual(5, years.Cardinality);
            years.setLabels(1999);
            m_Session.updateData();
            Assert.AreEqual(1, years.Cardinality);
        }
    }
}
