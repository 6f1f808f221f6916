// Stand-in for the modelling engine (not the engine itself): one data object the client opened, a
// set, a scalar, a parameter or a view on a parameter, reading and writing the model in memory.
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using rapi4net.RAPI;

namespace EngineStandIn
{
    internal class EngineData : DataSkeleton
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Marks a dimension that a filter leaves free.</summary>
        internal const int FreeElement = -1161502462;

        private readonly EngineSession m_Session;
        internal readonly Item m_Item;
        private readonly Model m_Model;
        /// <summary>Per dimension of a view: the fixed element or FreeElement; null for the whole data.</summary>
        private readonly int[] m_Fixed;
        /// <summary>Per dimension of a view: the set a free dimension is restricted to, or null.</summary>
        private readonly SetItem[] m_Restrict;
        private IDataCallBack m_CallBack;

        internal EngineData(EngineSession session, Item item, Filter filter)
        {
            m_Session = session;
            m_Item = item;
            m_Model = session.m_Model;
            if (filter != null)
            {
                m_Fixed = filter.elements;
                m_Restrict = new SetItem[m_Fixed.Length];
                for (int i = 0; i < m_Fixed.Length; i++)
                {
                    if (m_Fixed[i] == FreeElement && !string.IsNullOrEmpty(filter.domains[i]))
                    {
                        m_Restrict[i] = (SetItem)m_Model.find(filter.domains[i]);
                    }
                }
            }
        }

        private DataItem Data
        {
            get { return (DataItem)m_Item; }
        }

        private SetItem Set
        {
            get { return (SetItem)m_Item; }
        }

        private static readonly Status Ok = new Status();

        /// <summary>The dimension the client sees: the free dimensions of a view.</summary>
        internal int Dimension
        {
            get
            {
                if (m_Fixed == null)
                {
                    return Data.Dimension;
                }
                int dim = 0;
                foreach (int e in m_Fixed)
                {
                    dim += e == FreeElement ? 1 : 0;
                }
                return dim;
            }
        }

        /// <summary>The full tuple of a tuple given in the free dimensions of this view.</summary>
        private int[] expand(int[] tuples, int offset)
        {
            int[] full = new int[Data.Dimension];
            for (int i = 0, j = offset; i < full.Length; i++)
            {
                full[i] = (m_Fixed == null || m_Fixed[i] == FreeElement) ? tuples[j++] : m_Fixed[i];
            }
            return full;
        }

        /// <summary>The tuple in the free dimensions, or null where the entry is outside this view.</summary>
        private int[] reduce(int[] full)
        {
            if (m_Fixed == null)
            {
                return full;
            }
            int[] reduced = new int[Dimension];
            for (int i = 0, j = 0; i < full.Length; i++)
            {
                if (m_Fixed[i] != FreeElement)
                {
                    if (full[i] != m_Fixed[i])
                    {
                        return null;
                    }
                }
                else if (m_Restrict[i] != null && !m_Restrict[i].contains(full[i]))
                {
                    return null;
                }
                else
                {
                    reduced[j++] = full[i];
                }
            }
            return reduced;
        }

        /// <summary>The entries of this data or view in order, each with its tuple in the view's dimensions.</summary>
        internal List<KeyValuePair<int[], Cell>> entries()
        {
            List<KeyValuePair<int[], Cell>> result = new List<KeyValuePair<int[], Cell>>();
            lock (m_Model.Lock)
            {
                foreach (KeyValuePair<int[], Cell> entry in Data.Values)
                {
                    int[] tuple = reduce(entry.Key);
                    if (tuple != null)
                    {
                        result.Add(new KeyValuePair<int[], Cell>(tuple, entry.Value));
                    }
                }
            }
            return result;
        }

        internal int ValueType
        {
            get { return Data.ValueType; }
        }

        internal int Version
        {
            get { return m_Item.Version; }
        }

        private void fill(Valuerecord rec, Cell cell)
        {
            rec.type = Data.ValueType;
            rec.dval = cell.D;
            rec.ival = cell.I;
            rec.sval = cell.S ?? "";
        }

        private void store(int[] tuple, Cell cell)
        {
            if (cell.isDefault)
            {
                Data.Values.Remove(tuple);
            }
            else
            {
                Data.Values[tuple] = cell;
            }
        }

        private bool refuseWrite(ref Status status)
        {
            if (m_Item.ReadOnly)
            {
                EngineSession.fail(ref status, EngineSession.InvalidUse, "Write attempt on read only data.");
            }
            return m_Item.ReadOnly;
        }

        private void flushed(int requestNr, Status status)
        {
            m_CallBack.flushComplete(requestNr, status);
        }

        private delegate Cell CellAt(int index);

        /// <summary>Writes flat tuples with their values, then answers with one flushComplete.</summary>
        private void flush(int requestNr, int[] tuples, int count, CellAt cellAt)
        {
            Status status = new Status();
            lock (m_Model.Lock)
            {
                if (!refuseWrite(ref status))
                {
                    int dim = Dimension;
                    for (int k = 0; k < count; k++)
                    {
                        store(expand(tuples, k * dim), cellAt(k));
                    }
                    m_Item.Version++;
                }
            }
            flushed(requestNr, status);
        }

        public override DataInfo initData(IDataCallBack idCallBack, ref Status status)
        {
            m_CallBack = idCallBack;
            DataInfo info = new DataInfo { Dimension = Dimension, ReadOnly = m_Item.ReadOnly };
            List<string> roots = new List<string>();
            List<string> domains = new List<string>();
            for (int i = 0; i < Data.Dimension; i++)
            {
                if (m_Fixed == null || m_Fixed[i] == FreeElement)
                {
                    SetItem domain = (m_Restrict != null && m_Restrict[i] != null) ? m_Restrict[i] : Data.Domains[i];
                    SetItem root = domain;
                    while (root.Parent != null)
                    {
                        root = root.Parent;
                    }
                    domains.Add(domain.Name);
                    roots.Add(root.IsInteger ? m_Model.Integers.Name : root.Name);
                }
            }
            info.RootSets = roots.ToArray();
            info.DomainSets = domains.ToArray();
            return info;
        }

        public override SetDataInfo initSetData(IDataCallBack idCallBack, ref Status status)
        {
            m_CallBack = idCallBack;
            return new SetDataInfo { ParentSet = Set.Parent == null ? "" : Set.Parent.Name, ReadOnly = m_Item.ReadOnly };
        }

        public override void initScalar(ref Valuerecord defvalue, ref Valuerecord val, ref bool readOnly, ref Status status)
        {
            fill(defvalue, new Cell());
            find(new int[0], ref val, ref status);
            readOnly = m_Item.ReadOnly;
        }

        public override IIterator openIterator(IIteratorCallBack iteratorCallBack, ref int blocksize, ref int dataversion, ref Status status)
        {
            dataversion = m_Item.Version;
            return m_Session.hand(new EngineIterator(this, iteratorCallBack, blocksize));
        }

        public override IIterator openFilteredIterator(IIteratorCallBack iteratorCallBack, Filter filter, ref int blocksize, ref int dataversion, ref Status status)
        {
            dataversion = m_Item.Version;
            return m_Session.hand(new EngineIterator(new EngineData(m_Session, m_Item, filter), iteratorCallBack, blocksize));
        }

        public override int getCardinality(ref Status status)
        {
            if (m_Item is SetItem)
            {
                lock (m_Model.Lock)
                {
                    return Set.Elements.Count;
                }
            }
            return entries().Count;
        }

        public override void empty(ref Status status)
        {
            if (refuseWrite(ref status))
            {
                return;
            }
            lock (m_Model.Lock)
            {
                if (m_Item is SetItem)
                {
                    remove(Set, null);
                    return;
                }
                foreach (KeyValuePair<int[], Cell> entry in new List<KeyValuePair<int[], Cell>>(Data.Values))
                {
                    if (reduce(entry.Key) != null)
                    {
                        Data.Values.Remove(entry.Key);
                    }
                }
                m_Item.Version++;
            }
        }

        public override void getSetData(int requestNr)
        {
            int[] elements;
            lock (m_Model.Lock)
            {
                elements = new int[Set.Elements.Count];
                Set.Elements.CopyTo(elements);
            }
            m_CallBack.onData(requestNr, 0, elements, Ok);
        }

        public override string getRange(ref Status status)
        {
            return Data.Range.Name;
        }

        public override bool find(int[] tuple, ref Valuerecord val, ref Status status)
        {
            Cell cell;
            bool found;
            lock (m_Model.Lock)
            {
                found = Data.Values.TryGetValue(expand(tuple, 0), out cell);
            }
            fill(val, found ? cell : new Cell());
            return found;
        }

        public override void setScalarValue(Valuerecord val, ref Status status)
        {
            lock (m_Model.Lock)
            {
                if (!refuseWrite(ref status))
                {
                    store(expand(new int[0], 0), new Cell { D = val.dval, I = val.ival, S = val.sval });
                    m_Item.Version++;
                }
            }
        }

        public override void flushDoubles(int requestNr, int[] tuples, double[] values)
        {
            flush(requestNr, tuples, values.Length, k => new Cell { D = values[k] });
        }

        public override void flushInts(int requestNr, int[] tuples, int[] values)
        {
            flush(requestNr, tuples, values.Length, k => new Cell { I = values[k] });
        }

        public override void flushBools(int requestNr, int[] tuples, bool[] values)
        {
            Status status = new Status();
            EngineSession.fail(ref status, EngineSession.InvalidUse, "The engine holds no boolean data.");
            flushed(requestNr, status);
        }

        public override void flushStrings(int requestNr, int[] tuples, string[] values)
        {
            flush(requestNr, tuples, values.Length, k => new Cell { S = values[k] });
        }

        public override void flushInserts(int requestNr, int[] elements, bool clearFirst)
        {
            Status status = new Status();
            lock (m_Model.Lock)
            {
                if (!refuseWrite(ref status))
                {
                    if (clearFirst)
                    {
                        List<int> others = new List<int>(Set.Elements);
                        others.RemoveAll(elnr => Array.IndexOf(elements, elnr) >= 0);
                        remove(Set, others.ToArray());
                    }
                    // An element added to a subset is added to every set above it too.
                    foreach (SetItem set in Set.andAncestors())
                    {
                        foreach (int elnr in elements)
                        {
                            set.Elements.Add(elnr);
                        }
                        set.Version++;
                    }
                }
            }
            flushed(requestNr, status);
        }

        public override void flushDeletes(int requestNr, int[] elements)
        {
            Status status = new Status();
            lock (m_Model.Lock)
            {
                if (!refuseWrite(ref status))
                {
                    remove(Set, elements);
                }
            }
            flushed(requestNr, status);
        }

        /// <summary>
        /// Removes elements (null: all) from a set and from every set below it; an element taken
        /// out of a root loses its label.
        /// </summary>
        private void remove(SetItem from, int[] elements)
        {
            if (from.Parent == null && !from.IsInteger)
            {
                foreach (int elnr in elements ?? new List<int>(from.Elements).ToArray())
                {
                    from.Space.drop(elnr);
                }
            }
            foreach (Item item in m_Model.Items.Values)
            {
                SetItem set = item as SetItem;
                if (set == null || !new List<SetItem>(set.andAncestors()).Contains(from))
                {
                    continue;
                }
                if (elements == null)
                {
                    set.Elements.Clear();
                }
                else
                {
                    set.Elements.ExceptWith(elements);
                }
                set.Version++;
            }
        }

        public override IData openDataView(Filter filter, IDataCallBack idCallBack, ref Status status)
        {
            EngineData view = new EngineData(m_Session, m_Item, filter);
            view.m_CallBack = idCallBack;
            return m_Session.hand(view);
        }

        public override void close()
        {
            logger.DebugFormat("{0}: close", m_Item.Name);
            m_Session.release(this);
        }
    }
}
