/*
 * Session mock keeping data objects and element spaces in lists searched by name. getLastId
 * reports changes one at a time: first changed element spaces, then changed data, then queued
 * message ids. The first two kinds return a fixed identifier. Test helpers add data and spaces,
 * start the pool, attach RunThreadState objects so callbacks are gated, and push values or labels
 * into the objects. close marks the session closed and closes every object.
 */
using System;
using System.Collections.Generic;
using rapi4net.RAPI;
using log4net;

namespace Bravoza.core.tests
{
	class MockSession : SessionSkeleton
	{

		List<MockBaseData> m_DataSets = new List<MockBaseData>();
	
		List<MockElementSpace> m_ElementSpaces = new List<MockElementSpace>();
		
		/// <summary>
		/// Appended by each setChanged call on a data object; one entry per change.
		/// </summary>
		internal List<MockBaseData> m_changedData = new List<MockBaseData>();
		
		/// <summary>
		/// Space names, one entry per added space or label change.
		/// </summary>
		internal List<string> m_changedElementSpaces = new List<string>();
		
		private int m_nextSpace = 1;
		
		/// <summary>
		/// Message ids handed out by getLastId once both change lists are empty.
		/// </summary>
		Queue<int> m_Messages = new Queue<int>();
		
		MockError m_ErrorSetter = new MockError();
		
		/// <summary>
		/// Worker pool, started by addScalar and addMultiDim while the block size is positive.
		/// </summary>
		internal MockThreadPool m_Pool = new MockThreadPool();
		
		/// <summary>
		/// Block size and block count are passed to the pool and also used to space out request
		/// numbers and values in the run helpers.
		/// </summary>
		private int m_WorkBlockSize = 1;

		private int m_WorkBlocks= 1;

		public MockSession(int blocksize,int blocks)
		{
			m_WorkBlockSize = blocksize;
			m_WorkBlocks = blocks;
		}
		
		/// <summary>
		/// Defaults: block size 1024 and 128 blocks.
		/// </summary>
		public MockSession() : this(1024,128)
		{
		}

		/// <summary>
		/// Attaches the callback by concrete type; any other type is left without one.
		/// </summary>
		private static void setDataCallBack(MockBaseData dso,IDataCallBack idCallBack)
		{
			MockScalar ms = dso as MockScalar;
			if(null != ms)
			{
				ms.attachCallBack(idCallBack);
				return;
			}
			MockMultiDim md = dso as MockMultiDim;
			if(null != md)
			{
				md.attachCallBack(idCallBack);
			}
		}

		/// <summary>
		/// Types other than MockScalar and MockMultiDim count as writable.
		/// </summary>
		private static bool isReadOnly(MockBaseData mbd)
		{
			MockScalar ms = mbd as MockScalar;
			if(null != ms)
			{
				return ms.isReadOnly();
			}
			MockMultiDim md = mbd as MockMultiDim;
			return null != md && md.isReadOnly();
		}

		public override IData openDataView(string name,Filter filter,IDataCallBack idCallBack,ref Status status)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		
		/// <summary>
		/// The first name match wins; an unknown name returns null and leaves status untouched.
		/// </summary>
		public override IData openData(string name,IDataCallBack idCallBack,ref Status status)
		{
			foreach(MockBaseData dso in m_DataSets)
			{
				if(dso.m_Name == name)
				{
					setDataCallBack(dso,idCallBack);
					m_ErrorSetter.copyStatus(status);
					return dso as IData;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Element space changes are drained before data changes, one per call, and 0 means nothing
		/// is pending. Each count is checked again inside the lock because another thread may take
		/// the entry between the check and locking.
		/// </summary>
		public override int getLastId()
		{
			if(m_changedElementSpaces.Count > 0)
			{
				lock (m_changedElementSpaces)
				{
					if(m_changedElementSpaces.Count > 0)
					{
						m_changedElementSpaces.RemoveAt(0);
					}
				}
				return MagicNumbers.STATIC_ELEMENTSPACE;
			}
			if(m_changedData.Count > 0)
			{
				lock (m_changedData)
				{
					if(m_changedData.Count > 0)
					{
						m_changedData.RemoveAt(0);
					}
				}
				return MagicNumbers.STATIC_DATA;
			}		

			if(0 == m_Messages.Count)
			{
				return 0;
			}
		
			return m_Messages.Dequeue();
		}
		
		public override MessageInfo waitForMsg(ref Status status)
		{			
			m_ErrorSetter.copyStatus(status);
			
			while(true){}
		}
		
		public override string getMessageString(int id,ref Status status)
		{
			Console.WriteLine("MockSession.getMessageString");
			return "Happens not to be implemented yet, since we're mocking...";
		}
		
		/// <summary>
		/// The closed flag is set first, so the final status copy includes the closed error.
		/// </summary>
		public override void close(ref Status status)
		{
			m_ErrorSetter.m_Closed = true;
			foreach(MockBaseData dso in m_DataSets)
			{
				dso.close();
			}
		
			foreach(MockElementSpace es in m_ElementSpaces)
			{
				es.close();
			}
				
			m_ErrorSetter.copyStatus(status);
		}
		
		/// <summary>
		/// initialSize is the label count and maxStringLength the longest label's length, 0 for an
		/// empty space; an unknown name returns null.
		/// </summary>
		public override IElementSpace openElementSpace(string name,IElementSpaceCallBack idCallBack,ref ElementSpaceInfo info,ref Status status)
		{
			foreach(MockElementSpace es in m_ElementSpaces)
			{
				if(es.m_Name == name)
				{
					es.setCallBack(idCallBack);
					info.initialSize = es.m_Labels.Count;
					info.maxStringLength = 0;
					foreach(string s in es.m_Labels)
					{
						if(s.Length > info.maxStringLength)
						{
							info.maxStringLength = s.Length;
						}
					}
					m_ErrorSetter.copyStatus(status);
					return es as IElementSpace;
				}
			}
			return null;
		}
		#region TestFunctions

		#region elementSpaces
		public void addElementSpace(string name,string[] labels)
		{
			addElementSpace(name,labels,0);
		}
	
		public void addElementSpace(string name,string[] labels,int delay)
		{
			// With a delay the space sends one label per block; without, it uses the defaults of
			// four labels and no delay.
			MockElementSpace mockElSp = delay == 0 ? new MockElementSpace(this,name,labels) : new MockElementSpace(this,name,labels,1,delay);
			m_ElementSpaces.Add(mockElSp);

			// A new space counts as a change, so getLastId reports it.
			m_changedElementSpaces.Add(name);
		}
		
		/// <summary>
		/// Loop i starts at blocksize*blocks*i and call j adds amount*j. With the defaults and
		/// amount 3, loop 1 sends 131072, 131075 and 131078. Every call sends label "a", so after
		/// the first call the existing index comes back.
		/// </summary>
		public void runElementSpaceThreads(int amount,int time,int loops)
		{
			for(int i=0;i<loops;i++)
			{
				foreach(MockElementSpace mES in m_ElementSpaces)
				{
					mES.m_delay=time;
					for(int j=0;j<amount;j++)
					{
						mES.sendNewLabels((m_WorkBlockSize * m_WorkBlocks * i) + (amount * j),new string[1]{"a"});
					}
				}
			}
		}
		
		/// <summary>
		/// Sets the delay on the named space, then sends amount labels under request 0.
		/// </summary>
		public void changeElementLabels(string name,int amount,int delay)
		{
			foreach(MockElementSpace mES in m_ElementSpaces)
			{
				if(mES.m_Name == name)
				{
					mES.m_delay = delay;
					mES.sendNewLabels(0,new string[amount]);
					return;
				}
			}	
		}

		/// <summary>
		/// Remove returns false once no entry is left, so every occurrence of the name goes.
		/// </summary>
		public void clearChangedElementSpaces(string elementSpaceName)
		{
			while(m_changedElementSpaces.Remove(elementSpaceName));	
		}

		/// <summary>
		/// Clears injected errors and sets the closed flag false, so later statuses from that space
		/// are clean.
		/// </summary>
		public void closeElementSpace(string name)
		{
			foreach(MockElementSpace mES in m_ElementSpaces)
			{
				if(mES.m_Name == name)
				{
					mES.m_ErrorSetter.resetErrors();
					mES.m_ErrorSetter.m_Closed = false;
				}
			}
		}
		#endregion

		#region datasets
		/// <summary>
		/// Starts the pool on each add while the block size is positive; the scalar is registered
		/// as changed so the next getLastId reports it.
		/// </summary>
		public void addScalar(string name,int initialValue,int type,bool readOnly)
		{
			MockScalar mds = new MockScalar(this,name,initialValue,type,readOnly);
			if(m_WorkBlockSize > 0 )
			{
				m_Pool.start(m_WorkBlockSize,m_WorkBlocks);
			}
		
			m_DataSets.Add(mds);
			mds.setChanged();
		}
	
		public void addMultiDim(string name,MockSet[] sets,Session.RemoteDataType type, int valType,bool readOnly)
		{
			MockMultiDim mmd = new MockMultiDim(this,name,sets,type,valType,readOnly);
			if(m_WorkBlockSize > 0 )
			{
				m_Pool.start(m_WorkBlockSize,m_WorkBlocks);
			}

			m_DataSets.Add(mmd);
			mmd.setChanged();
		}
	
		/// <summary>
		/// Each loop gives every data object a fresh running state. Writable multidimensional
		/// objects get amountOfInserts tuples with key k and value blocksize*blocks*loop+k; with
		/// the defaults, loop 1, insert 2 gives 131074 at key 2. Writable rtScalar objects get
		/// fixed values.
		/// </summary>
		public void runMultiDimThreads(int amountOfInserts,int time,int loops)
		{
			for(int i=0;i<loops;i++)
			{
				foreach(MockBaseData mbd in m_DataSets)
				{
					mbd.m_State = new RunThreadState(mbd.m_Name);
					mbd.m_State.stayRun();

					if(!isReadOnly(mbd))
					{
						switch(mbd.m_Type)
						{
							case Session.RemoteDataType.rtScalar :
							{
								MockScalar ms = (MockScalar) mbd;
								ms.m_Value.dval = 1.2;
								ms.m_Value.ival = 7;
								ms.m_Value.sval = "Hallo";
								break;
							}
							case Session.RemoteDataType.rtMDDouble :
							{
								MockMultiDim md = (MockMultiDim) mbd;
								for(int k=0;k<amountOfInserts;k++)
								{
									md.addTuple(new doubletuple((double) ((m_WorkBlockSize * m_WorkBlocks * i) + k),k));
								}
								break;
							}
							case Session.RemoteDataType.rtMDInt :
							{
								MockMultiDim md = (MockMultiDim) mbd;
								for(int k=0;k<amountOfInserts;k++)
								{
									md.addTuple(new inttuple( ((m_WorkBlockSize * m_WorkBlocks * i) + k),k));
								}
								break;
							}
							case Session.RemoteDataType.rtMDElement:
							{
								MockMultiDim md = (MockMultiDim) mbd;
								for(int k=0;k<amountOfInserts;k++)
								{
									md.addTuple(new elementtuple( ((m_WorkBlockSize * m_WorkBlocks * i) + k),k));
								}
								break;
							}
							case Session.RemoteDataType.rtMDString:
							{
								MockMultiDim md = (MockMultiDim) mbd;
								for(int k=0;k<amountOfInserts;k++)
								{
									md.addTuple(new stringtuple( ((m_WorkBlockSize * m_WorkBlocks * i) + k).ToString(),k));
								}
								break;
							}
							default:
							{
								throw new Exception("Not implemented yet");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds by name, clears errors, attaches a running state and builds a record by data type.
		/// Element data is sent with int type code 2, and an unknown type leaves the record at its
		/// defaults. The record is passed with request number 0.
		/// </summary>
		public void changeMultiDimValue(string name,tuple t,object val)
		{
			foreach(MockBaseData mbd in m_DataSets)
			{
				if(mbd.m_Name == name)
				{
					mbd.m_ErrorSetter.resetErrors();
					mbd.m_State = new RunThreadState(mbd.m_Name);
					mbd.m_State.stayRun();
					Valuerecord v = new Valuerecord();
					switch(mbd.m_Type)
					{
						case Session.RemoteDataType.rtMDDouble :
						{
							v.type = 1;
							v.dval = (double) val; 
							break;
						}
						case Session.RemoteDataType.rtMDInt :
						case Session.RemoteDataType.rtMDElement :
						{
							v.type = 2;
							v.ival = (int) val;
							break;
						}
						case Session.RemoteDataType.rtMDString :
						{	
							v.type = 5;
							v.sval = (string) val;
							break;
						}
					}
					((MockMultiDim)mbd).setValue(0,t,v);
					return;
				}
			}	
		}

		public void changeMultiDimTupleOrder(string name,int[] permutation)
		{
			foreach(MockBaseData mbd in m_DataSets)
			{
				if(mbd.m_Name == name)
				{
					mbd.m_ErrorSetter.resetErrors();
					mbd.m_State = new RunThreadState(mbd.m_Name);
					mbd.m_State.stayRun();
					((MockMultiDim)mbd).setTupleOrder(0,permutation);
					return;
				}
			}
		}
	
		/// <summary>
		/// Runs only if the named object has a state. It stops the pool without waiting, spins
		/// until no pool thread is running, stops it again with true and zeroes the running count.
		/// </summary>
		public void stopDataThreads(string dataName)
		{
			foreach(MockBaseData mbd in m_DataSets)
			{
				if(mbd.m_Name == dataName)
				{
					if(null != mbd.m_State)
					{
						m_Pool.stop(false);
						while(m_Pool.m_RunningThreadCount > 0){}
						m_Pool.stop(true);
						m_Pool.m_RunningThreadCount = 0;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Every object gets cleared errors and a running state, but only rtScalar objects change.
		/// Each change calls setChanged, so a scalar adds amountOfChanges*amountOfRuns entries to
		/// the changed list.
		/// </summary>
		public void runDataThreads(int amountOfChanges,int amountOfRuns)
		{
			foreach(MockBaseData mbd in m_DataSets)
			{
				mbd.m_ErrorSetter.resetErrors();
				mbd.m_State = new RunThreadState(mbd.m_Name);
				mbd.m_State.stayRun();
				for(int j=0;j<amountOfRuns;j++)
				{
					for(int i=0;i<amountOfChanges;i++)
					{
						if(mbd.m_Type == Session.RemoteDataType.rtScalar)
						{
							MockScalar ms = (MockScalar) mbd;
							ms.m_Value.dval = i * 3.5;
							ms.m_Value.ival = i*3;
							ms.m_Value.sval = "Hallo_" + i + "_, attempt " + j;
							ms.setChanged();
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes every queued change for that name.
		/// </summary>
		public void clearChangedData(string name)
		{
			m_changedData.RemoveAll(d => d.m_Name == name);
		}

		/// <summary>
		/// Dropping the state makes that object's flush callbacks synchronous again.
		/// </summary>
		public void clearData(string dataName)
		{
			foreach(MockBaseData mbd in m_DataSets)
			{
				if(mbd.m_Name == dataName)
				{
					mbd.m_ErrorSetter.resetErrors();
					mbd.m_State = null;
					return;
				}
			}
		}

		/// <summary>
		/// Clears injected errors and sets the closed flag false, so later replies from that object
		/// are clean.
		/// </summary>
		public void closeData(string name)
		{
			foreach(MockBaseData mbd in m_DataSets)
			{
				if(mbd.m_Name == name)
				{
					mbd.m_ErrorSetter.resetErrors();
					mbd.m_ErrorSetter.m_Closed = false;
				}
			}
		}
		#endregion

		#endregion
	}
}
