/*
 * Keeps multidimensional data in memory for the core tests. Tuples are held in m_Tuples in sorted
 * order, so BinarySearch can find them. When the base class's m_State is set, changes are not
 * applied; they are queued in m_TuplesToChange under a lock, with an offset code. A task is then
 * posted to the session's m_Pool, which calls sendTuples and then tuplesChanged on the callback.
 * Without a state, changes go straight into m_Tuples. Iterators opened over m_Tuples are kept in
 * m_Iterators until removeIterator drops them.
 */
using System;
using System.Collections.Generic;
using rapi4net.RAPI;
using log4net;

namespace Bravoza.core.tests
{
	class MockSet
	{
		public List<int> m_Elements = new List<int>();
	
		public MockSet(int[] elements)
		{
			m_Elements.AddRange(elements);
		}
	}

	/// <summary>
	/// m_offset is a code for the kind of change: 0 to 2 for a value's storage type from
	/// getStorageType, CHANGED_TUPLE_ORDER for a permutation, CHANGED_TUPLES for an added tuple.
	/// m_value is set only for value changes.
	/// </summary>
	struct tupleToChange
	{
		public int m_offset;
		public tuple m_tuple;

		public object m_value;
	}
	class MockMultiDim : MockBaseData
	{
		MockSet[] m_Sets = null;
		List<tuple> m_Tuples = new List<tuple>();

		List<tupleToChange> m_TuplesToChange = new List<tupleToChange>();

		List<MockIterator> m_Iterators = new List<MockIterator>();

		const int CHANGED_TUPLES = 7;
		const int CHANGED_TUPLE_ORDER = 5;

		public MockMultiDim(MockSession ses,string name,MockSet[] sets,Session.RemoteDataType type,int valuetype,bool readOnly) : base(ses,name,type,valuetype,readOnly)
		{
			m_Sets = sets;
		}

		internal void attachCallBack(IDataCallBack idCallBack)
		{
			setCallBack(idCallBack);
		}

		internal bool isReadOnly()
		{
			return m_Readonly;
		}

		internal void addTuple(tuple t)
		{
			if(m_State != null)
			{
				// With a state, the tuple is only queued; unlike setValue, no task is posted to
				// the pool.
				m_TuplesToChange.Add(new tupleToChange(){ m_tuple = t,m_offset = CHANGED_TUPLES});
			}
			else
			{
				m_Tuples.Add(t);
			}
		}

		/// <summary>
		/// Runs on the pool thread. It calls getRun on the request state it was given, then reports
		/// to the data's callback with a fresh Status.
		/// </summary>
		public void sendTuples(Object state)
		{
			MDThreadTuples mto = (MDThreadTuples) state;
			mto.getRun();
			m_CallBack.tuplesChanged(new Status());
		}

		static int getStorageType(Valuerecord value)
		{
			// Maps value types 1, 2 and 5 to storage codes 0, 1 and 2. Any other type throws,
			// including the element type 3, so a queued setValue with an element value fails
			// before anything is queued.
			switch(value.type)
			{
				case 1 : return 0;
				case 2 : return 1;
				case 5 : return 2;
				default : throw new Exception("type mismatch!");
			}
		}

		static tuple createTuple(Valuerecord value,int[] elements)
		{
			// The elements are cloned, so the new tuple does not share the caller's array.
			int[] elems = (int[]) elements.Clone();
			switch(value.type)
			{
				case 1 : return new doubletuple(value.dval,elems);
				case 2 : return new inttuple(value.ival,elems);
				case 3 : return new elementtuple(value.ival,elems);
				case 5 : return new stringtuple(value.sval,elems);
				default : throw new Exception("type missing");
			}
		}

		/// <summary>
		/// Rearranges a tuple's elements in place: position i takes the old element at map[i]. For
		/// example, map {1,0} turns [4,9] into [9,4]. A scratch array is used so no element is
		/// overwritten before it is read.
		/// </summary>
		static void reCluster(tuple t,int[] map)
		{
			int[] elems = new int[map.Length];
		
			for(int i=0;i< map.Length;i++)
			{
				elems[i] = t.m_elems[map[i]];
			}
		
			elems.CopyTo(t.m_elems,0);
		}

		/// <summary>
		/// With no run state, the value is written directly: an existing tuple is replaced, a new
		/// one is inserted at its sorted position.
		/// </summary>
		public void setValue(int requestNr,tuple t,Valuerecord val)
		{
			if(null != m_State)
			{
				lock(m_TuplesToChange)
				{
					// The value's storage code is worked out while the lock is held, so an
					// unsupported type throws before the task is posted.
					m_TuplesToChange.Add(new tupleToChange(){ m_tuple = t,m_value = val,m_offset = getStorageType(val)});
				}
				// The 3 passed here, and the 2 in setTupleOrder, go to MDThreadTuples as given.
				MDThreadTuples mto = new MDThreadTuples(requestNr,m_State,3);
				MockThreadPool mtp = m_MockSes.m_Pool;
				mtp.addTask(sendTuples,mto);
			}
			else
			{
				// The search uses the tuple's own ordering on m_Tuples. The stored tuple is then
				// built fresh from the value, not from t itself.
				int index = m_Tuples.BinarySearch(t);
				tuple tp = createTuple(val,t.m_elems);
				if(index < 0)
				{
					// The new tuple is inserted at ~index so the list stays sorted for later
					// BinarySearch calls.
					m_Tuples.Insert(~index,tp);
				}
				else
				{
					// Unlike setTupleOrder, this direct path leaves m_DataVersion unchanged.
					m_Tuples[index] = tp;
				}
			}
		}
	
		public override Filter createFilter(Domain[] domains)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override long filteredCardinality(Filter filter,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void freeFilter(Filter filter)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override int getDataVersion()
		{
			return m_DataVersion;
		}

		internal void removeIterator(MockIterator mockIterator)
		{
			m_Iterators.Remove(mockIterator);
		}

		/// <summary>
		/// With a state, the permutation is queued wrapped in a tuple. Without one, every tuple is
		/// rearranged, the list is sorted again so binary searches still work, and the data version
		/// is raised.
		/// </summary>
		public override void setTupleOrder(int requestNr,int[] permutation)
		{
			if(null != m_State)
			{
				lock(m_TuplesToChange)
				{
					m_TuplesToChange.Add(
						new tupleToChange(){ 
												m_tuple = new tuple(permutation),
												m_offset = CHANGED_TUPLE_ORDER
											}
						);
				}
				MDThreadTuples mto = new MDThreadTuples(requestNr,m_State,2);
				MockThreadPool mtp = m_MockSes.m_Pool;
				mtp.addTask(sendTuples,mto);
			}
			else
			{
				for(int i=0;i<m_Tuples.Count;i++)
				{
					reCluster(m_Tuples[i],permutation);
				}
				m_Tuples.Sort();
				// Iterators opened before the raise report the older version they were given.
				m_DataVersion++;
			}
		}
	
		public override IData openDataView(Filter filter,IDataCallBack idCallBack,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override DataInfo initData(IDataCallBack idCallBack,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void flushDeletes(int requestNr,int[] elements)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void flushInserts(int requestNr,int[] elements,bool clearFirst)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override int getCardinality(ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void getSetData(int requestNr)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void empty(ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void flushBools(int requestNr,int[] tuples,bool[] values)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void flushStrings(int requestNr,int[] tuples,string[] values)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void flushDoubles(int requestNr,int[] tuples,double[] values)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void flushInts(int requestNr,int[] tuples,int[] values)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override bool find(int[] tuple,ref Valuerecord val,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void initScalar(ref Valuerecord defvalue,ref Valuerecord val,ref bool readOnly,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override string getRange(ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override IIterator openIterator(IIteratorCallBack iteratorCallBack, ref int blocksize,ref int dataVersion,ref Status status)
		{
			// Opening without a filter is the same as opening a filtered iterator with a null
			// filter.
			return openFilteredIterator(iteratorCallBack,null,ref blocksize,ref dataVersion,ref status);
		}
	
		public override IIterator openFilteredIterator(IIteratorCallBack iteratorCallBack,Filter filter,ref int blocksize,ref int dataVersion,ref Status status)
		{
			// The iterator gets the current tuple list, the number of dimensions taken from
			// m_Sets, and blocksize by reference. It then gets the current status and data
			// version, and is registered so removeIterator can drop it later.
			var it = new MockIterator(this,m_Sets.Length,m_Tuples,iteratorCallBack,ref blocksize);
			m_ErrorSetter.copyStatus(status);
			dataVersion = m_DataVersion;
			m_Iterators.Add(it);
			return ( it as IIterator );
		}
	}
}
