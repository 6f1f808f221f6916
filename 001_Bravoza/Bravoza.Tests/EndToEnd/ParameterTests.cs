/*
 * Exercises multidimensional data against the model copy that each SessionTest opens. It covers
 * reads and writes of each value type, whole-domain setValues, iterators, filters and views,
 * refreshing from another session, and dropping buffered writes. Writes are held on the caller's
 * side until flushed, as the clearBuffers test shows, so most tests call updateData before they
 * read back. The entries helper turns an iterator into strings, so a whole result can be compared
 * in one CollectionAssert.
 */
using System.Collections.Generic;
using System.Diagnostics;
using NUnit.Framework;

namespace Bravoza.EndToEnd
{
    [TestFixture]
    class ParameterTests : SessionTest
    {
        /// <summary>Every tuple the iterator gives, as "label,label=value".</summary>
        private static List<string> entries(IDataView data, IIterator it)
        {
            // The iterator is consumed. A caller that walks it again must reset it first, as
            // testIterator does.
            List<string> result = new List<string>();
            while (it.next())
            {
                ITuple tuple = it.Tuple;
                List<string> labels = new List<string>();
                for (int i = 0; i < tuple.Dimension; i++)
                {
                    labels.Add(tuple[i].Label);
                }
                // Doubles use the invariant culture, so 57.5 prints as "57.5" on any machine and
                // 43.0 prints as "43". String and element values both go through it.String.
                string value = data.ValueType == ValueType.vtDouble ? it.Double.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    : data.ValueType == ValueType.vtInteger ? it.Int.ToString() : it.String;
                result.Add(string.Join(",", labels) + "=" + value);
            }
            return result;
        }

        [Test]
        public void testReadEachValueType()
        {
            IMultiDimData distance = m_Session.openMultiDim("Distance");
            Assert.AreEqual(2, distance.Dimension);
            Assert.AreEqual(3, distance.Cardinality);
            Assert.AreEqual(57.5, distance.getDouble(new Tuple("Amsterdam", "Rotterdam")));
            // This tuple lies in the domain but holds no value, so it reads as 0.0 rather than
            // throwing; compare testTupleOutsideTheDomain.
            Assert.AreEqual(0.0, distance.getDouble(new Tuple("Utrecht", "Amsterdam")));
            // createTuple gives a tuple of the data's dimension, and its labels are set by index
            // position.
            ITuple tuple = distance.createTuple();
            tuple[0].Label = "Rotterdam";
            tuple[1].Label = "Utrecht";
            Assert.AreEqual(57.0, distance.getDouble(tuple));

            Assert.AreEqual(921, m_Session.openMultiDim("Population").getInt(new Tuple("Amsterdam")));
            Assert.AreEqual("dom tower", m_Session.openMultiDim("Remark").getString(new Tuple("Utrecht")));
            Assert.AreEqual("Utrecht", m_Session.openMultiDim("Nearest").getElement(new Tuple("Amsterdam")).Label);
            // A Demand tuple mixes a city label with an integer label from Years.
            Assert.AreEqual(12.5, m_Session.openMultiDim("Demand").getDouble(new Tuple("Rotterdam", 2025)));
        }

        [Test]
        public void testWriteEachValueType()
        {
            IMultiDimData distance = m_Session.openMultiDim("Distance");
            IMultiDimData population = m_Session.openMultiDim("Population");
            IMultiDimData remark = m_Session.openMultiDim("Remark");
            IMultiDimData nearest = m_Session.openMultiDim("Nearest");
            distance.setValue(new Tuple("Utrecht", "Amsterdam"), 43.0);
            // Writing 0.0 removes a tuple. Distance starts with 3 tuples; adding
            // (Utrecht,Amsterdam), zeroing (Amsterdam,Rotterdam) and inserting (Delft,Amsterdam)
            // gives 3+1-1+1 = 4.
            distance.setValue(new Tuple("Amsterdam", "Rotterdam"), 0.0);
            population.setValue(new Tuple("Utrecht"), 361);
            remark.setValue(new Tuple("Rotterdam"), "harbour");
            IElement rotterdam = nearest.createElementValue();
            rotterdam.Label = "Rotterdam";
            nearest.setValue(new Tuple("Utrecht"), rotterdam);
            // Delft is not yet a city; inserting it as an index label also adds it to Cities.
            distance.insert(new Tuple("Delft", "Amsterdam"), 60.0);
            // With the third argument true, the value label Breda, unknown to the model, ends up
            // in Cities as well.
            nearest.insert(new Tuple("Eindhoven"), "Breda", true);
            Assert.True(distance.flush());
            m_Session.updateData();

            Assert.AreEqual(4, distance.Cardinality);
            Assert.AreEqual(43.0, distance.getDouble(new Tuple("Utrecht", "Amsterdam")));
            Assert.AreEqual(60.0, distance.getDouble(new Tuple("Delft", "Amsterdam")));
            Assert.True(m_Session.openSet("Cities").contains("Delft"));
            Assert.AreEqual(361, population.getInt(new Tuple("Utrecht")));
            Assert.AreEqual("harbour", remark.getString(new Tuple("Rotterdam")));
            Assert.AreEqual("Rotterdam", nearest.getElement(new Tuple("Utrecht")).Label);
            Assert.AreEqual("Breda", nearest.getElement(new Tuple("Eindhoven")).Label);
            Assert.True(m_Session.openSet("Cities").contains("Breda"));

            population.empty();
            Assert.AreEqual(0, population.Cardinality);
        }

        [Test]
        public void testSetValuesOverTheWholeDomain()
        {
            IMultiDimData population = m_Session.openMultiDim("Population");
            Assert.AreEqual(2, population.Cardinality);
            // The values go to the elements of Cities in set order: Amsterdam, Rotterdam, Utrecht,
            // Eindhoven. This fills 4 tuples where there were 2.
            population.setValues(1, 2, 3, 4);
            Assert.AreEqual(4, population.Cardinality);
            m_Session.updateData();
            CollectionAssert.AreEqual(new[] { "Amsterdam=1", "Rotterdam=2", "Utrecht=3", "Eindhoven=4" }, entries(population, population.createIterator()));
            // Eindhoven again takes the fourth value, 8, so in this model setValuesCMO follows the
            // same element order.
            population.setValuesCMO(5, 6, 7, 8);
            m_Session.updateData();
            Assert.AreEqual(8, population.getInt(new Tuple("Eindhoven")));
        }

        [Test]
        public void testIterator()
        {
            IMultiDimData distance = m_Session.openMultiDim("Distance");
            List<string> expected = new List<string> { "Amsterdam,Rotterdam=57.5", "Amsterdam,Utrecht=43", "Rotterdam,Utrecht=57" };
            IIterator it = distance.createIterator();
            CollectionAssert.AreEqual(expected, entries(distance, it));
            // After reset the same iterator yields the same three entries. An iterator made with
            // createIterator(1) yields them too.
            it.reset();
            CollectionAssert.AreEqual(expected, entries(distance, it));
            CollectionAssert.AreEqual(expected, entries(distance, distance.createIterator(1)));

            // Element values from a subset of the integers are shown by their integer label.
            IIterator peak = m_Session.openMultiDim("Peak").createIterator();
            Assert.True(peak.next());
            StringAssert.EndsWith(": 2025", peak.ToString());
        }

        [Test]
        public void testFilteredIteratorAndView()
        {
            IMultiDimData distance = m_Session.openMultiDim("Distance");
            IFilter filter = distance.createFilter();
            // A dimension restricted to a single label drops out of the tuples. Here the entries
            // carry only the first label, for example "Amsterdam=43".
            filter.restrict(0, m_Session.openSet("Ports"));
            filter.restrict(1, "Utrecht");
            CollectionAssert.AreEqual(new[] { "Amsterdam=43", "Rotterdam=57" }, entries(distance, distance.createIterator(filter)));

            IDataView view = distance.openView(filter);
            // The view keeps only the unrestricted dimension, so it is addressed with one label.
            Assert.AreEqual(1, view.Dimension);
            Assert.AreEqual(43.0, view.getDouble(new Tuple("Amsterdam")));
            view.setValue(new Tuple("Rotterdam"), 58.0);
            view.flush();
            m_Session.updateData();
            // Writing 58.0 through the view at Rotterdam changes the underlying tuple
            // (Rotterdam,Utrecht).
            Assert.AreEqual(58.0, distance.getDouble(new Tuple("Rotterdam", "Utrecht")));

            // This replaces the earlier Ports restriction on dimension 0. With both dimensions
            // fixed, openView returns a scalar view, which the cast relies on.
            filter.restrict(0, "Amsterdam");
            IScalarDataView scalar = (IScalarDataView)distance.openView(filter);
            Assert.AreEqual(43.0, scalar.Double);
            scalar.setValue(44.0);
            // The scalar view is not flushed explicitly here, yet updateData still brings 44.0
            // into the base data.
            m_Session.updateData();
            Assert.AreEqual(44.0, distance.getDouble(new Tuple("Amsterdam", "Utrecht")));

            IMultiDimData demand = m_Session.openMultiDim("Demand");
            IFilter byYear = demand.createFilter();
            // An integer label and an element with IntLabel set both restrict the Years dimension;
            // they pick 2025 and 2024 respectively.
            byYear.restrict(1, 2025);
            CollectionAssert.AreEqual(new[] { "Rotterdam=12.5" }, entries(demand, demand.createIterator(byYear)));
            IFilter byElement = demand.createFilter();
            IElement year = m_Session.openSet("Years").createElement();
            year.IntLabel = 2024;
            byElement.restrict(1, year);
            CollectionAssert.AreEqual(new[] { "Amsterdam=10" }, entries(demand, demand.createIterator(byElement)));
        }

        [Test]
        public void testUpdateDataBringsInChangesOfAnotherSession()
        {
            string uri;
            Process engine = startEngine(out uri);
            try
            {
                string project = projectCopy();
                // Both sessions share one listening engine and one project copy, so a change made
                // by the writer can reach the reader.
                ISession reader = BRAVOZA.openSession(uri, project, config());
                ISession writer = BRAVOZA.openSession(uri, project, config());
                ISetData cities = reader.openSet("Cities");
                Assert.False(cities.contains("Delft"));

                writer.openSet("Cities").add("Delft");
                writer.updateData(10);
                // The change list is fetched when the reader flushes a change of its own.
                reader.openScalar("Rate").setValue(2.0);
                List<IData> changed = new List<IData>();
                // The changed list is filled with the reader's own data objects. The same cities
                // instance that was opened earlier is found in it and now contains Delft.
                reader.updateData(changed, 10);
                CollectionAssert.Contains(changed, cities);
                Assert.True(cities.contains("Delft"));
                writer.close();
                reader.close();
            }
            finally
            {
                stopEngine(engine);
            }
        }

        [Test]
        public void testClearBuffersDropsUnflushedWrites()
        {
            IMultiDimData population = m_Session.openMultiDim("Population");
            population.setValue(new Tuple("Amsterdam"), 1);
            // The write to Amsterdam was never flushed, so clearBuffers discards it and the value
            // read is still 921.
            m_Session.clearBuffers();
            m_Session.updateData();
            Assert.AreEqual(921, population.getInt(new Tuple("Amsterdam")));
        }

        [Test]
        public void testTupleOutsideTheDomain()
        {
            IMultiDimData demand = m_Session.openMultiDim("Demand");
            // Unlike the empty Distance tuple, which reads 0.0, this tuple is refused with
            // BravozaRuntimeException.
            Assert.Throws<BravozaRuntimeException>(() => demand.getDouble(new Tuple("Utrecht", 2024)));
        }
    }
}
