/*
 * Base class for mock data objects that stand in for remote data in tests. It holds the owning
 * session, the name, the type codes, a version counter and an error setter whose status is copied
 * into each reply. Changes go through setChanged, which bumps the version and queues the object on
 * the session's changed-data list. endFlush reports flush completion in one of two ways. With no
 * RunThreadState attached it calls the callback directly; with one attached it queues a pool task
 * that first waits in getrun until the state allows running. Many interface members here only
 * throw and are overridden by subclasses.
 */
using System;
using System.Reflection;
using log4net;

namespace Bravoza.core.tests
{
    using rapi4net.RAPI;
	/* abstract class for every actual data implementation. 
	 * 
	 * scalars
	 * multi dimensional sets
	 * 
	 */
	abstract class MockBaseData : DataSkeleton
	{
		/// <summary>
		/// Owning session; it supplies the thread pool and the changed-data list that setChanged
		/// appends to.
		/// </summary>
		internal MockSession m_MockSes;

		internal string m_Name;

		protected bool m_Readonly;
	
		/// <summary>
		/// Incremented once per endFlush call.
		/// </summary>
		internal int m_FlushCount;
	
		/// <summary>
		/// Receives flushComplete; it is set through setCallBack, so on the synchronous path of
		/// endFlush it must be set before any flush.
		/// </summary>
		protected IDataCallBack m_CallBack;

		internal Session.RemoteDataType m_Type;

		protected int m_ValueType;

		/// <summary>
		/// Starts at 0 and is incremented by each setChanged call.
		/// </summary>
		protected int m_DataVersion;

		/// <summary>
		/// When non-null, flush callbacks are deferred to the pool and gated by this state; when
		/// null, endFlush calls back on the caller's thread.
		/// </summary>
		internal RunThreadState m_State;

		/// <summary>
		/// Subclasses decide where the version comes from; a filtered MockMultiDim view reports its
		/// parent's counter.
		/// </summary>
		public abstract int getDataVersion();

		/// <summary>
		/// Tests inject errors here, and replies copy its status; MockError starts with m_Closed
		/// true, so a new object reports the closed error until something sets m_Closed to false.
		/// </summary>
		public MockError m_ErrorSetter = new MockError();
	
		internal MockBaseData(MockSession ses,string name,Session.RemoteDataType type,int valuetype,bool readOnly)
		{
			m_MockSes = ses;
			m_Name = name;
			m_Readonly = readOnly;
			m_Type = type;
			m_ValueType = valuetype;
		}

		protected void setCallBack(IDataCallBack idCallBack)
		{
			m_CallBack = idCallBack;
		}

		/// <summary>
		/// Each call appends this object again, so the session list holds one entry per change, not
		/// one per object.
		/// </summary>
		internal void setChanged()
		{
			++m_DataVersion;
			m_MockSes.m_changedData.Add(this);
		}

		/// <summary>
		/// The version bump and change registration come before the callback, so a client reacting
		/// to flushComplete already sees the new version.
		/// </summary>
		protected void endFlush(int requestNr)
		{
			setChanged();

			++m_FlushCount;
		
			if(null != m_State)
			{
				// The status is snapshotted now with getStatus, so error changes made after
				// queueing do not alter this reply.
				MockThreadObject mto = new MockThreadObject(m_ErrorSetter.getStatus(),requestNr);
				m_MockSes.m_Pool.addTask(flushComplete,mto);
			}
			else
			{
				m_CallBack.flushComplete(requestNr,m_ErrorSetter.getStatus());
			}
		}

		/// <summary>
		/// Blocks the calling pool thread while the state's run flag is false, holding m_Lock only
		/// around the wait loop; m_State must be non-null.
		/// </summary>
		internal void getrun()
		{
			m_State.m_Lock.Lock();
			while(!m_State.getRun())
			{
				m_State.waitCatched();
			}
			m_State.m_Lock.Unlock();
			if(logger.IsDebugEnabled)
			{
				logger.DebugFormat("{0}  run",m_Name);
			}
		}

		/// <summary>
		/// Pool task for the deferred path of endFlush: it waits for the run gate, then forwards
		/// the request number and status captured when the task was queued.
		/// </summary>
		public virtual void flushComplete(Object state)
		{
			getrun();
		
			MockThreadObject mto = (MockThreadObject)state;
			m_CallBack.flushComplete(mto.m_requestNr,mto.m_Status);
		
		}
	
		/// <summary>
		/// Each negative entry adds one error message to this object's setter, so one flush can
		/// carry several identical messages; the flush itself still goes on.
		/// </summary>
		protected void checkNoTempElNr(int[] numbers)
		{
			for(int i=0;i<numbers.Length;i++)
			{
				if(numbers[i] < 0)
				{
					m_ErrorSetter.setCustomError(BravozaMessageCode.AM_Internal,"flushed temporary numbers!!!");
				}
			}
		}
	
		/// <summary>
		/// Fills defvalue with zero in every slot (0.0, 0, empty string) and stamps it with this
		/// object's value type.
		/// </summary>
		public void getDefault(Status status,Valuerecord defvalue)
		{
			status = m_ErrorSetter.getStatus();
			defvalue.type = m_ValueType;
			defvalue.dval = 0.0;
			defvalue.ival = 0;
			defvalue.sval = "";
		}

		#region this is some cruft

		/// <summary>
		/// These members throw on any call; subclasses override the ones they support.
		/// </summary>
		public override DataInfo initData(IDataCallBack idCallBack,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override SetDataInfo initSetData(IDataCallBack idCallBack,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void initScalar(ref Valuerecord defvalue,ref Valuerecord val,ref bool readOnly,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override IIterator openIterator(IIteratorCallBack iteratorCallBack, ref int blocksize,ref int dataVersion,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override IIterator openFilteredIterator(IIteratorCallBack iteratorCallBack,Filter filter,ref int blocksize,ref int dataVersion,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override IData openDataView(Filter filter,IDataCallBack idCallBack,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override int getCardinality(ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void empty(ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void getSetData(int requestNr)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override string getRange(ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override bool find(int[] tuple,ref Valuerecord val,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void setScalarValue(Valuerecord val,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void flushDoubles(int requestNr,int[] tuples,double[] values)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void flushInts(int requestNr,int[] tuples, int[] values)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void flushBools(int requestNr,int[] tuples, bool[] values)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	
		public override void flushStrings(int requestNr,int[] tuples, string[] values)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void flushInserts(int requestNr,int[] elements,bool clearFirst)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void flushDeletes(int requestNr,int[] elements)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion
	
		/// <summary>
		/// Sets the closed flag, so every later status copy from this object carries the closed
		/// error.
		/// </summary>
		public override void close()
		{
			m_ErrorSetter.m_Closed = true;
		}

		static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
