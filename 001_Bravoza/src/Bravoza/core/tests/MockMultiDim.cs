/*
 * Mock multidimensional data: a list of typed tuples, each holding element numbers plus a double,
 * int, element or string value, with domain and root set names per dimension. With dimension 0 it
 * acts as a scalar of at most one tuple, where a zero or empty value is stored as no tuple.
 * Filtered views are separate instances built from a parent by filterTuplesTo. That method
 * resolves domain sets through the session as MockSet objects and keeps only matching tuples, with
 * fixed positions removed; a view reports its parent's data version. Iterators and views are kept
 * in lists so close can shut them down. The flush methods only validate element numbers and report
 * completion through the base class.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Spring.Threading.Locks;




namespace Bravoza.core.tests
{
    using rapi4net.RAPI;
    /// <summary>
    /// test multi dimensional data
    /// </summary>
    // ReSharper disable InconsistentNaming
    class MockMultiDim : MockBaseData
    {
        /// <summary>
        /// dimension of data
        /// </summary>
        internal int m_Dimension;

        /// <summary>
        /// possible range of values
        /// </summary>
        internal string m_Range;

        /// <summary>
        /// Non-null only for a filtered view; it makes initData, nested views and filtered
        /// iterators throw.
        /// </summary>
        private MockMultiDim m_Parent;

        /// <summary>
        /// Filter the view was built from; null on base data.
        /// </summary>
        private Filter m_Filter;


        /// <summary>
        /// tuples, typed by value type 
        /// </summary>
        internal List<tuple> m_Tuples = new List<tuple>();
        /// <summary>
        /// Domain set name per dimension; for a view, one entry per free filter position.
        /// </summary>
        private List<string> m_DomainNames = new List<string>();
        /// <summary>
        /// Root set name per dimension, kept aligned with m_DomainNames.
        /// </summary>
        private List<string> m_RootNames = new List<string>();

        private List<MockIterator> m_Iterators = new List<MockIterator>();
        internal List<MockBaseData> m_Views = new List<MockBaseData>();

        /// <summary>
        /// Fair reentrant locks guarding the view list and the iterator list.
        /// </summary>
        private ReentrantLock m_ViewLock = new ReentrantLock(true);
        private ReentrantLock m_IteratorLock = new ReentrantLock(true);

        /// <summary>
        /// Value type codes matched by the typed constructors below: 1 double, 2 int, 3 element, 5
        /// string.
        /// </summary>
        public MockMultiDim(Session.RemoteDataType type, int valuetype, MockSession ses, 
            string name, int dimension, bool readOnly)
            : base(ses, name, type, valuetype, readOnly)
        {
            m_Dimension = dimension;
        }


        /// <summary>
        /// filtered constructor
        /// </summary>
        public MockMultiDim(MockMultiDim parent, Filter filter, IDataCallBack callBack)
            : base(parent.m_MockSes, parent.m_Name, parent.m_Type, parent.m_ValueType, parent.m_Readonly)
        {
            // The view takes session, name, type, value type and read-only flag from its parent,
            // but has its own callback, error setter and tuple list.
            m_Parent = parent;
            m_Filter = filter;
            m_Range = m_Parent.m_Range;
            m_CallBack = callBack;

            // Copies the matching tuples into this view and takes the number of free filter
            // positions as its dimension.
            m_Dimension = m_Parent.filterTuplesTo(m_Filter, m_Tuples);

            // For each free filter position, the domain name is the filter's domain if one is
            // given, otherwise the parent's, and the root name always comes from the parent;
            // filter.elements needs at least as many entries as the parent has domain names.
            for (int i = 0; i < m_Parent.m_DomainNames.Count; i++)
            {
                if (m_Filter.elements[i] == BaseElement.FreeElement)
                {
                    if (m_Filter.domains[i] != null && m_Filter.domains[i].Length > 0)
                    {
                        m_DomainNames.Add(m_Filter.domains[i]);
                    }
                    else
                    {
                        m_DomainNames.Add(m_Parent.m_DomainNames[i]);
                    }
                    m_RootNames.Add(m_Parent.m_RootNames[i]);
                }
            }
        }



        /// <summary>
        /// create typed tuples
        /// </summary>
        public MockMultiDim(MockSession ses, string name, int[][] tuples, double[] values, bool readOnly)
            : this(Session.RemoteDataType.rtMDDouble, 1, ses, name, tuples[0].Length, readOnly)
        {
            // The dimension comes from the first tuple, so tuples must be non-empty and of equal
            // length, and values is read in step with tuples. Tuples are kept in the given order,
            // and find and the iterator search use binary search, so callers must pass them
            // sorted.
            for (int i = 0; i < tuples.Length; i++)
            {
                m_Tuples.Add(new doubletuple(values[i], tuples[i]));
            }             
        }


        /// <summary>
        /// One-dimensional form: each int becomes a one-element key.
        /// </summary>
        public MockMultiDim(MockSession ses, string name, int[] tuples, double[] values, bool readOnly)
            : this(Session.RemoteDataType.rtMDDouble, 1, ses, name, 1, readOnly)
        {
            for (int i = 0; i < tuples.Length; i++)
            {
                m_Tuples.Add(new doubletuple(values[i], new int[] {tuples[i]}));
            }
        }

        /// <summary>
        /// Int form with value type 2, stored as inttuple.
        /// </summary>
        public MockMultiDim(MockSession ses, string name, int[][] tuples, int[] values, bool readOnly)
            : this(Session.RemoteDataType.rtMDInt, 2, ses, name, tuples[0].Length,
                   readOnly)
        {
            for (int i = 0; i < tuples.Length; i++)
            {
                m_Tuples.Add(new inttuple(values[i], tuples[i]));
            }
        }

        public MockMultiDim(MockSession ses, string name, int[] tuples, int[] values, bool readOnly)
            : this(Session.RemoteDataType.rtMDInt, 2, ses, name, 1,readOnly)
        {
            for (int i = 0; i < tuples.Length; i++)
            {
                m_Tuples.Add(new inttuple(values[i], new int[] {tuples[i]}));
            }
        }

        /// <summary>
        /// String form with value type 5, stored as stringtuple.
        /// </summary>
        public MockMultiDim(MockSession ses, string name, int[][] tuples, string[] values, bool readOnly)
            : this(Session.RemoteDataType.rtMDString, 5, ses, name, tuples[0].Length, readOnly)
        {
            for (int i = 0; i < tuples.Length; i++)
            {
                m_Tuples.Add(new stringtuple(values[i], tuples[i]));
            }
        }

        public MockMultiDim(MockSession ses, string name, int[] tuples, string[] values, bool readOnly)
            : this(Session.RemoteDataType.rtMDString, 5, ses, name, 1, readOnly)
        {
            for (int i = 0; i < tuples.Length; i++)
            {
                m_Tuples.Add(new stringtuple(values[i], new int[] {tuples[i]}));
            }
        }

        /// <summary>
        /// Element form with value type 3; the range string is returned as is by getRange.
        /// </summary>
        public MockMultiDim(MockSession ses, string name, string range, int[][] tuples, int[] values, bool readOnly)
            : this(Session.RemoteDataType.rtMDElement, 3, ses, name, tuples[0].Length, readOnly)
        {
            m_Range = range;
            for (int i = 0; i < tuples.Length; i++)
            {
                m_Tuples.Add(new elementtuple(values[i], tuples[i]));
            }
        }

        public MockMultiDim(MockSession ses, string name, string range, int[] tuples, int[] values, bool readOnly)
            : this(Session.RemoteDataType.rtMDElement, 3, ses, name, 1, readOnly)
        {
            m_Range = range;
            for (int i = 0; i < tuples.Length; i++)
            {
                m_Tuples.Add(new elementtuple(values[i], new int[] {tuples[i]}));
            }
        }


        /// <summary>
        ///  close 
        /// </summary>
        public override void close()
        {
            // Iterators are closed under the iterator lock and views under the view lock, and each
            // list is cleared afterwards.
            m_IteratorLock.Lock();
            for (int i = 0; i < m_Iterators.Count; i++)
            {
                m_Iterators[i].close();
            }
            m_Iterators.Clear();
            m_IteratorLock.Unlock();

            m_ViewLock.Lock();
            foreach (MockBaseData view in m_Views)
            {
                view.close();
            }
            m_Views.Clear();
            m_ViewLock.Unlock();

            if (m_Parent!=null)
            {
                removeView(this);
            }

            // The base close sets the closed flag, so later status copies carry the closed error.
            base.close();
        }

        void removeView(MockBaseData view)
        {
            m_ViewLock.Lock();
            m_Views.Remove(view);
            m_ViewLock.Unlock();
        }

        internal void removeIterator(MockIterator it)
        {
            m_IteratorLock.Lock();
            m_Iterators.Remove(it);
            m_IteratorLock.Unlock();
        }


        /// <summary>
        /// Zeroes the three value slots and leaves the type as it is.
        /// </summary>
        void setdefault(Valuerecord val)
        {
            val.dval = 0;
            val.ival = 0;
            val.sval = "";
        }

        /// <summary>
        /// Both arrays need at least m_Dimension entries; names are appended, so a second call adds
        /// a second set of names.
        /// </summary>
        internal void setDomainNames(string[] domains, string[] roots)
        {
            for (int i = 0; i < m_Dimension; i++)
            {
                m_DomainNames.Add(domains[i]);
                m_RootNames.Add(roots[i]);
            }
        }

        /// <summary>
        /// If no names were set, it generates them. For example, dimension 2 gives roots S0, S1 and
        /// domains T0, T1, and these are kept for later calls.
        /// </summary>
        public override DataInfo initData(IDataCallBack idCallBack, ref Status status)
        {
            if (m_Parent != null)
            {
                throw new Exception("initData should not be called on DataViews");
            }
            setCallBack(idCallBack);
            DataInfo info = new DataInfo();
            info.DomainSets = new string[m_Dimension];
            info.RootSets = new string[m_Dimension];
            info.Dimension = m_Dimension;
            info.ReadOnly = m_Readonly;
            if (m_RootNames.Count==0)
            {
                for (int i = 0; i < m_Dimension; i++)
                {
                    m_RootNames.Add("S" + i);
                    m_DomainNames.Add("T" + i);
                }
            }
            for (int i = 0; i < m_Dimension; i++)
            {
                info.DomainSets[i] = m_DomainNames[i];
                info.RootSets[i] = m_RootNames[i];
            }
            m_ErrorSetter.copyStatus(status);
            return info;
        }

        /// <summary>
        /// Number of stored tuples; for a scalar this is 0 or 1.
        /// </summary>
        public override int getCardinality(ref Status status)
        {
            m_ErrorSetter.copyStatus(status);
            return m_Tuples.Count;
        }

        /// <summary>
        /// Clearing counts as a change, so the version rises and the session lists this object.
        /// </summary>
        public override void empty(ref Status status)
        {
            m_ErrorSetter.copyStatus(status);
            m_Tuples.Clear();
            setChanged();
        }

        /// <summary>
        /// A scalar returns its single tuple, if any. Otherwise binary search needs tup to have
        /// exactly m_Dimension entries, or CompareTo throws. On a miss, val's slots are zeroed but
        /// its type is left unchanged.
        /// </summary>
        public override bool find(int[] tup, ref Valuerecord val, ref Status status)
        {
            m_ErrorSetter.copyStatus(status);
            if (m_Dimension == 0)
            {
                if (m_Tuples.Count != 0)
                {
                    m_Tuples[0].setValue(val);
                    return true;
                }
                return false;
            }
            tuple t = new tuple(tup);
            int index = m_Tuples.BinarySearch(t);
            if (index < 0)
            {
                setdefault(val);
                return false;
            }
            m_Tuples[index].setValue(val);
            return true;
        }


        /// <summary>
        /// Double scalar: magnitudes below 1E-8 count as zero and remove the tuple; otherwise the
        /// single tuple is updated or created.
        /// </summary>
        void assignValue(double dval)
        {
            if (m_Dimension!=0)
            {
                throw new Exception("cannot assign scalar value on multidimensional data");
            }
            if (m_ValueType!=1)
            {
                throw new Exception("cannot assign double scalar value onto other value type");
            }
            if (Math.Abs(dval) < 1E-8)
            {
                m_Tuples.Clear();
            }
            else if (m_Tuples.Count == 0)
            {
                // The created tuple's key is a single 0.
                doubletuple dt = new doubletuple(dval, new int[1]);
                m_Tuples.Add(dt);
            }
            else
            {
                ((doubletuple)m_Tuples[0]).m_value =dval;
            }
        }


        /// <summary>
        /// Int and element scalars share this path; 0 removes the tuple.
        /// </summary>
        void assignValue(int ival)
        {
            if (m_Dimension != 0)
            {
                throw new Exception("cannot assign scalar value on multidimensional data");
            }
            if (m_ValueType != 2 && m_ValueType!=3)
            {
                throw new Exception("cannot assign int scalar value onto other value type");
            }
            if (ival == 0)
            {
                m_Tuples.Clear();
                return;
            }
            // The tuple class follows the value type, so setValue later reports int or element
            // type accordingly.
            switch (m_ValueType)
            {
                case 2:
                    if (m_Tuples.Count == 0)
                    {
                        inttuple tt = new inttuple(ival, new int[1]);
                        m_Tuples.Add(tt);
                    }
                    else
                    {
                        ((inttuple)m_Tuples[0]).m_value = ival;
                    }
                    break;
                case 3:
                     if (m_Tuples.Count == 0)
                     {
                         elementtuple el = new elementtuple(ival, new int[1]);
                         m_Tuples.Add(el);
                     }
                     else
                     {
                         ((elementtuple) m_Tuples[0]).m_value = ival;
                     }
                    break;

            }
        }
        /// <summary>
        /// A null or empty string removes the tuple.
        /// </summary>
        void assignValue(string sval)
        {
            if (m_Dimension != 0)
            {
                throw new Exception("cannot assign scalar value on multidimensional data");
            }
            if (m_ValueType != 5)
            {
                throw new Exception("cannot assign string scalar value onto other value type");
            }
            if (sval == null || sval.Length == 0)
            {
                m_Tuples.Clear();
                return;
            }
            if (m_Tuples.Count == 0)
            {
                stringtuple st = new stringtuple(sval, new int[1]);
                m_Tuples.Add(st);
            }
            else
            {
                ((stringtuple)m_Tuples[0]).m_value = sval;
            }
        }


        /// <summary>
        /// Dispatches on the value type to the matching assignValue. Only after that succeeds is
        /// the status copied and the change registered; an unknown type throws before anything
        /// changes.
        /// </summary>
        public override void setScalarValue(Valuerecord val, ref Status status)
        {
            if (m_Dimension!=0)
            {
                throw new Exception("setScalarValue cannot be called on non-scalar data");
            }
            switch (m_ValueType)
            {
                    case 2:
                    assignValue(val.ival);
                    break;
                    case 3:
                    assignValue(val.ival);
                    break;
                    case 1:
                    assignValue(val.dval);
                    break;
                    case 5:
                    assignValue(val.sval);
                    break;                        
                default:
                    throw new Exception("setScalarValue: unhandled value type");
            }
            m_ErrorSetter.copyStatus(status);
            setChanged();
        }

        /// <summary>
        /// Values are not stored; the flush only checks for negative element numbers, then endFlush
        /// bumps the version and reports completion with any error collected.
        /// </summary>
        public override void flushDoubles(int requestNr, int[] tuples, double[] values)
        {
            checkNoTempElNr(tuples);
            endFlush(requestNr);
        }

        /// <summary>
        /// flush ints
        /// </summary>
        public override void flushInts(int requestNr, int[] tuples, int[] values)
        {
            checkNoTempElNr(tuples);
            // Element values are element numbers too, so they get the same check.
            if (m_ValueType==3) //elements
            {
                checkNoTempElNr(values);
            }
            endFlush(requestNr);
        }
        /// <summary>
        /// flush strings
        /// </summary>
        public override void flushStrings(int requestNr, int[] tuples, string[] values)
        {
            checkNoTempElNr(tuples);
            endFlush(requestNr);
        }
        /// <summary>
        /// flush bools
        /// </summary>
        public override void flushBools(int requestNr, int[] tuples, bool[] values)
        {
            throw new Exception("Not supported yet.");
        }

        /// <summary>
        /// flush Deletes
        /// </summary>
        public override void flushDeletes(int requestNr, int[] tuples)
        {
            checkNoTempElNr(tuples);
            endFlush(requestNr);
        }

        /// <summary>
        /// The iterator reads m_Tuples directly and is marked open so its replies are clean; the
        /// returned version lets the client detect later changes.
        /// </summary>
        public override IIterator openIterator(IIteratorCallBack iteratorCallBack, ref int blocksize, ref int dataversion, ref Status status)
        {
            MockIterator it = new MockIterator(this,m_Dimension,m_Tuples,iteratorCallBack, ref blocksize);
            m_Iterators.Add(it);
            it.m_ErrorSetter.m_Closed = false;
            m_ErrorSetter.copyStatus(status);
            dataversion = getDataVersion();

            return it;
        }

        /// <summary>
        /// Throws if no iterator has been opened.
        /// </summary>
        internal MockIterator getFirstIterator()
        {
            MockIterator result;
            m_IteratorLock.Lock();
            result = m_Iterators[0];
            m_IteratorLock.Unlock();
            return result;
        }

        public override string getRange(ref Status status)
        {
            m_ErrorSetter.copyStatus(status);
            return m_Range;
        }

        /// <summary>
        /// filter testdata and copy result to testdata dest
        /// </summary>
        /// <returns>new dimension of filtered dataview</returns>
        private int filterTuplesTo(Filter f, List<tuple> tuplesDest)
        {
            //construct new filtered dimension
            int newDim = 0;
            // The new dimension is the count of FreeElement positions; for example, filter {Free,
            // 7, Free} gives 2.
            for (int j = 0; j < f.elements.Length; j++)
            {
                if (f.elements[j] == BaseElement.FreeElement)
                {
                    newDim++;
                }
            }
            // Every position gets a set, fixed ones included. The filter's domain is used if
            // given, otherwise this data's domain name, resolved through getMockData, which throws
            // on unknown names. The result must be a MockSet for the cast.
            MockSet[] searchSets = new MockSet[f.domains.Length];
            for (int j = 0; j < f.domains.Length; j++)
            {
                if (f.domains[j] != null && f.domains[j].Length > 0)
                {
                    MockBaseData domainData = m_MockSes.getMockData(f.domains[j]);
                    searchSets[j] = (MockSet)domainData;
                }
                else
                {
                    MockBaseData parentDomainData = m_MockSes.getMockData(m_DomainNames[j]);
                    searchSets[j] = (MockSet)parentDomainData; 
                }
            }
            //filter
            foreach (tuple t in m_Tuples)
            {
                // clone returns null on any mismatch. Kept tuples agree on every fixed position,
                // so they stay in source order on the remaining positions, and a view of sorted
                // data stays sorted for binary search.
                tuple tt = t.clone(newDim, f.elements, searchSets);
                if (tt != null)
                {
                    tuplesDest.Add(tt);
                }
            }

            return newDim;
        }

        /// <summary>
        /// The view shares this object's RunThreadState, so its flush callbacks are gated the same
        /// way, and it is tracked so close reaches it.
        /// </summary>
        public override IData openDataView(Filter filter, IDataCallBack idCallBack, ref Status status)
        {
            if (m_Parent != null)
            {
                throw new Exception("opening data view on data view is not suppported");
            }
            MockMultiDim view = new MockMultiDim(this,filter,idCallBack);
            view.m_ErrorSetter.m_Closed = false;
            view.m_State = m_State;
            m_Views.Add(view);
            m_ErrorSetter.copyStatus(status);
            return view;
        }

        /// <summary>
        /// Filters into a new list, so unlike openIterator, this iterator does not see later
        /// changes to m_Tuples.
        /// </summary>
        public override IIterator openFilteredIterator(IIteratorCallBack iteratorCallBack, Filter filter,
                                                       ref int blocksize, ref int dataVersion, ref Status status)
        {
            if (m_Parent != null)
            {
                throw new Exception("opening filtered iterator on data view is not supported");
            }
            List<tuple> tuples = new List<tuple>();
            int dimension = filterTuplesTo(filter, tuples);

            MockIterator it = new MockIterator(this, dimension, tuples, iteratorCallBack, ref blocksize);
            it.m_ErrorSetter.m_Closed = false;

            m_Iterators.Add(it);
            m_ErrorSetter.copyStatus(status);
            dataVersion = getDataVersion();

            return it;
        }

        /// <summary>
        /// A view returns its parent's counter, not its own.
        /// </summary>
        public override int getDataVersion()
        {
            if (m_Parent != null)
            {
                return m_Parent.getDataVersion();
            }
            return m_DataVersion;
        }

        /// <summary>
        /// Scalar only: defvalue gets zeros of this value type, and val gets the stored tuple's
        /// value or the same zero default when no tuple exists, matching how assignValue stores
        /// zero.
        /// </summary>
        public override void initScalar(ref Valuerecord defvalue, ref Valuerecord val, ref bool readOnly, ref Status status)
        {
            if (m_Dimension != 0)
            {
                throw new Exception("initscalar cannot be called on non-scalar data");
            }
            getDefault(status, defvalue);
            if (m_Tuples.Count == 0)
            {
                getDefault(status, val);
            }
            else
            {
                m_Tuples[0].setValue(val);
            }
            readOnly = m_Readonly;
            m_ErrorSetter.copyStatus(status);
        }
    } 
}
