/*
 * Serves a tuple list to an iterator callback in blocks. Each requestNextBlock copies up to the
 * block size of tuples from the current position into a MockIteratorBlock, flattening the element
 * numbers row by row. It then queues a typed send task on the session pool, and that task waits on
 * the parent's run gate before calling the callback. Request numbers below the threshold set by
 * reset or requestSearchBlocks are dropped. requestSearchBlocks positions the cursor by binary
 * search and sends several blocks in a row.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using rapi4net.RAPI;

namespace Bravoza.core.tests
{
	sealed class MockIterator : IteratorSkeleton
	{
		/// <summary>
		/// Upper bound on the block size; a larger request is reduced, and the reduced value is
		/// reported back through the constructor's ref parameter.
		/// </summary>
		internal const int MOCK_BLOCKSIZE = 4;

		MockMultiDim m_Parent;
	
		IIteratorCallBack m_CallBack;
	
		int m_Dimension;
	
		int m_RequestNr;
		int m_BlockSize;

		/// <summary>
		/// Pre-incremented per block, so the first block after a reset or search has sequence
		/// number 0.
		/// </summary>
		int m_SeqNr = -1;
		/// <summary>
		/// Index in m_Tuples of the next tuple to send.
		/// </summary>
		int m_Current;

		static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Holds the list passed in; for openIterator that is the parent's own list, so later
		/// changes to the parent's tuples show through.
		/// </summary>
		internal List<tuple> m_Tuples = new List<tuple>();

		internal MockError m_ErrorSetter = new MockError();

		public MockIterator(MockMultiDim parent, int dim, List<tuple> tuples,IIteratorCallBack callBack,ref int	blockSize)
		{
			if(blockSize > MOCK_BLOCKSIZE)
			{
				blockSize = MOCK_BLOCKSIZE;
			}
			m_Parent = parent;
			m_Tuples = tuples;
			m_CallBack = callBack;
			m_BlockSize = blockSize;
			m_Dimension = dim;
			m_Current = 0;
		}
	
		public override void reset(int firstValidRequestNr,ref int dataVersion,ref Status status)
		{
			if(logger.IsDebugEnabled)
			{
				logger.Debug("reset");
			}
			// Restarts from the first tuple with sequence number 0; afterwards, requests numbered
			// below firstValidRequestNr are ignored.
			m_SeqNr = -1;
			m_RequestNr = firstValidRequestNr;
			m_ErrorSetter.copyStatus(status);
			m_Current = 0;
			dataVersion = m_Parent.getDataVersion();
		}

		#region senders
		public  void sendDoubleData(Object state)
		{
			MockIteratorBlock<double> mib = (MockIteratorBlock<double>)state;
			// Waits on the parent's RunThreadState gate before delivering.
			m_Parent.getrun();
			m_CallBack.onDoubleData(mib.m_requestNr,mib.m_SeqNr,mib.m_Tuples,mib.m_Values,mib.m_Status);
		}

		public void sendIntData(Object state)
		{
			MockIteratorBlock<Int32> mib = (MockIteratorBlock<Int32>)state;
			m_Parent.getrun();
			m_CallBack.onIntData(mib.m_requestNr,mib.m_SeqNr,mib.m_Tuples,mib.m_Values,mib.m_Status);
		}

		public void sendStringData(Object state)
		{
			MockIteratorBlock<string> mib = (MockIteratorBlock<string>)state;
			m_Parent.getrun();
			m_CallBack.onStringData(mib.m_requestNr,mib.m_SeqNr,mib.m_Tuples,mib.m_Values,mib.m_Status);
		}
		#endregion
	
		public override void requestNextBlock(int requestNr)
		{
			if(logger.IsDebugEnabled)
			{
				logger.Debug("requestNextBlock");
			}
			if(requestNr < m_RequestNr)
			{
				return;
			}
			// The remaining count is clamped to the block size. For example, 10 tuples, block size
			// 4 and m_Current 8 give 2; at the end s is 0 and an empty block is still sent.
			int s = m_Tuples.Count - m_Current;
			if(s > m_BlockSize)
			{
				s = m_BlockSize;
			}
			switch(m_Parent.m_Type)
			{
				case Session.RemoteDataType.rtMDDouble:
				{
					MockIteratorBlock<double> mib = new MockIteratorBlock<double>(m_ErrorSetter.getStatus(),requestNr,++m_SeqNr,s,m_Dimension);
					for(int i=0;i<s;i++)
					{
						doubletuple dt = (doubletuple) m_Tuples[m_Current];
						mib.m_Values[i] = dt.m_value;
						for(int j=0;j<m_Dimension;j++)
						{
							// Row-major layout: element j of tuple i lands at i*dim+j, so with dim
							// 2, tuple 1 fills indexes 2 and 3.
							mib.m_Tuples[i * m_Dimension + j] = dt.m_elems[j];
						}
						++m_Current;
					}
					m_Parent.m_MockSes.m_Pool.addTask(sendDoubleData,mib);
			
					break;
				}
				case Session.RemoteDataType.rtMDInt :
				// Element data is stored as elementtuple, which derives from inttuple, so it
				// shares the int path and the cast.
				case Session.RemoteDataType.rtMDElement:
				{
					MockIteratorBlock<int> mib = new MockIteratorBlock<int>(m_ErrorSetter.getStatus(),requestNr,++m_SeqNr,s,m_Dimension);
					for(int i=0;i<s;i++)
					{
						inttuple it = (inttuple) m_Tuples[m_Current];
						mib.m_Values[i] = it.m_value;
						for(int j=0;j<m_Dimension;j++)
						{
							mib.m_Tuples[i * m_Dimension + j] = it.m_elems[j];
						}
						++m_Current;
					}
					m_Parent.m_MockSes.m_Pool.addTask(sendIntData,mib);
			
					break;
				}
				case Session.RemoteDataType.rtMDString:
				{
					MockIteratorBlock<string> mib = new MockIteratorBlock<string>(m_ErrorSetter.getStatus(),requestNr,++m_SeqNr,s,m_Dimension);
					for(int i=0;i<s;i++)
					{
						stringtuple st = (stringtuple) m_Tuples[m_Current];
						mib.m_Values[i] = st.m_value;
						for(int j=0;j<m_Dimension;j++)
						{
							mib.m_Tuples[i * m_Dimension + j] = st.m_elems[j];
						}
						++m_Current;
					}
					m_Parent.m_MockSes.m_Pool.addTask(sendStringData,mib);
					break;
				}
				default:
				{
					throw new Exception("Not supported yet.");
				}
			}
		}

		/// <summary>
		/// Older request numbers are dropped; otherwise the threshold moves up to
		/// firstValidRequestNr and sequence numbers restart at 0.
		/// </summary>
		public override void requestSearchBlocks(int firstValidRequestNr, int nrBlocks, int[] tup)
		{
			if(logger.IsDebugEnabled)
			{
				logger.Debug("requestSearchBlock");
			}
			if(firstValidRequestNr < m_RequestNr)
			{
				return;
			}
			m_RequestNr = firstValidRequestNr;
			m_SeqNr = -1;
			tuple t = new tuple(tup);

			// Binary search assumes m_Tuples is sorted by tuple.CompareTo; on a miss it returns
			// the complement of the insertion point, so the cursor lands on the first tuple after
			// tup.
			m_Current = m_Tuples.BinarySearch(t);
			if(m_Current < 0)
			{
				m_Current = ~m_Current;
			}
			int tuples = m_Tuples.Count;
			// Sends up to nrBlocks blocks; once the list is exhausted, it sends one more (empty)
			// block and stops. For example, 6 tuples from position 4 with block size 4 and
			// nrBlocks 3 send a block of 2, then an empty block, then return.
			for(int i=0;i<nrBlocks;++i)
			{
				requestNextBlock(firstValidRequestNr);
				if(m_Current == tuples)
				{
					requestNextBlock(firstValidRequestNr);
					return;
				}
			}
		}
	
		/// <summary>
		/// Closing also removes this iterator from the parent's iterator list, under the parent's
		/// lock.
		/// </summary>
		public override void close()
		{
			m_ErrorSetter.m_Closed = true;
			m_Parent.removeIterator(this);
		}
	}
}
