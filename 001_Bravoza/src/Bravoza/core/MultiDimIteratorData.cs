/*
 * Keeps a ring of data blocks for a multi-dimensional iterator. Remote callbacks fill the ring
 * with double, int or string values, and the iterator reads it by sequence number. Each callback
 * takes the slot `seqNr % m_nBlocks` out under the lock, fills it outside the lock, and puts it
 * back only if `m_RequestCycleNr` is unchanged. `reset` and `terminate` bump that cycle so late
 * callbacks are dropped. A slot counts as present only when its block's `m_SequenceNr` equals the
 * wanted sequence. `init` must run first, because it allocates the array the other methods index.
 */
using System.Reflection;
using log4net;

namespace Bravoza.core
{
	sealed class MultiDimIteratorData:GeneralDataReciever
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);

		DataBlockBase [] m_DataBlocks;
		internal int m_CurrentSequenceNr= - 1;
		internal int m_RequestCycleNr;

		internal int m_nRequestedBlocks;
		internal int m_nBlocks, m_nBlocksAhead;

		int m_nDimension;
		int m_nActiveFillingThreads= 0;

		internal MultiDimIteratorData(Session session, string name) : base(session, name)
		{

		}

		/// <summary>
		/// On success this returns true with the lock still held, and the caller must unlock. It
		/// returns false, already unlocked, for a request from an earlier cycle or when
		/// `setStatus_nolock` rejects the status.
		/// </summary>
		bool startData(int requestNr, rapi4net.RAPI.Status status)
		{
			dolock();
			if(requestNr < m_RequestCycleNr)
			{
				doUnlock();
				return false;
			}
			if(!setStatus_nolock(status))
			{
				doUnlock();
				return false;
			}
			return true;
		}

		internal void ondoubleData(int requestNr, int seqNr, int[] tuples, double[] values, rapi4net.RAPI.Status status)
		{
			if(logger.IsInfoEnabled)
			{
				logger.InfoFormat("{0}: ondoubleData(reqNr:{1})", m_Name, requestNr);
			}
			if(!startData(requestNr, status))
				return;
			// The slot is cleared so no reader sees a block while it is being filled outside the
			// lock, and the counter lets `terminate` wait for the fill. For example, with 4
			// blocks, seqNr 9 uses slot 1.
			DoubleBlock block= (DoubleBlock)m_DataBlocks[seqNr % m_nBlocks];
			m_DataBlocks[seqNr % m_nBlocks]= null;
			m_nActiveFillingThreads++;
			doUnlock();
			if(block != null)
			{
				// An existing block is reused only if its capacity holds every value; otherwise a
				// fresh block of exactly `values.Length` is made.
				if(block.getCapacity() < values.Length)
				{
					block= new DoubleBlock(values.Length, m_nDimension);
				}
			}
			else
			{
				block= new DoubleBlock(values.Length, m_nDimension);
			}
			block.update(tuples, values, seqNr);
			dolock();
			m_nActiveFillingThreads--;
			endData(requestNr, block);
		}

		internal void onintData(int requestNr, int seqNr, int[] tuples, int[] values, rapi4net.RAPI.Status status)
		{
			if(logger.IsInfoEnabled)
			{
				logger.InfoFormat("{0}: onIntData(reqNr:{1})", m_Name, requestNr);
			}
			if(!startData(requestNr, status))
				return;
			IntBlock block= (IntBlock)m_DataBlocks[seqNr % m_nBlocks];
			m_DataBlocks[seqNr % m_nBlocks]= null;
			m_nActiveFillingThreads++;
			doUnlock();
			if(block != null)
			{
				if(block.getCapacity() < values.Length)
				{
					block= new IntBlock(values.Length, m_nDimension);
				}
			}
			else
			{
				block= new IntBlock(values.Length, m_nDimension);
			}
			block.update(tuples, values, seqNr);
			dolock();
			m_nActiveFillingThreads--;
			endData(requestNr, block);
		}

		internal void onstringData(int requestNr, int seqNr, int[] tuples, string[] values, rapi4net.RAPI.Status status)
		{
			if(logger.IsInfoEnabled)
			{
				logger.InfoFormat("{0}: onstringData(reqNr:{1})", m_Name, requestNr);
			}
			if(!startData(requestNr, status))
				return;
			StringBlock block= (StringBlock)m_DataBlocks[seqNr % m_nBlocks];
			m_DataBlocks[seqNr % m_nBlocks]= null;
			m_nActiveFillingThreads++;
			doUnlock();
			if(block != null)
			{
				if(block.getCapacity() < values.Length)
				{
					block= new StringBlock(values.Length, m_nDimension);
				}
			}
			else
			{
				block= new StringBlock(values.Length, m_nDimension);
			}
			block.update(tuples, values, seqNr);
			dolock();
			m_nActiveFillingThreads--;
			endData(requestNr, block);
		}

		/// <summary>
		/// Must be called with the lock held, and it releases it. The block goes back into its slot
		/// only if no `reset` or `terminate` happened meanwhile; otherwise it is dropped. The
		/// condition is signalled either way, so waiters re-check.
		/// </summary>
		void endData(int requestNr, DataBlockBase block)
		{
			if(requestNr == m_RequestCycleNr)
			{
				m_DataBlocks[block.m_SequenceNr % m_nBlocks]= block;
			}
			m_Condition.Signal();
			doUnlock();
		}

		internal void init(int nBlocks, int nBlocksAhead, int nDimension)
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: init", m_Name);
			}
			dolock();
			m_nBlocks= nBlocks;
			m_nBlocksAhead= nBlocksAhead;
			m_nDimension= nDimension;
			m_DataBlocks= new DataBlockBase[nBlocks];
			doUnlock();
		}

		/// <summary>
		/// Bumping the cycle makes in-flight fills discard their blocks. The loop then waits until
		/// none is filling, and only after that is the array dropped, so every later index into it
		/// needs a new `init`.
		/// </summary>
		internal void terminate()
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: terminate", m_Name);
			}
			dolock();
			m_RequestCycleNr++;
			while(m_nActiveFillingThreads != 0)
			{
				waitSafe();
			}
			m_DataBlocks= null;
			doUnlock();
		}

		/// <summary>
		/// Returns the new cycle number. Blocks are marked invalid with sequence -1 rather than
		/// freed, so later callbacks can reuse their storage.
		/// </summary>
		internal int reset()
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: reset", m_Name);
			}
			dolock();
			int ret= ++m_RequestCycleNr;
			doUnlock();
			resetError();
			dolock();
			for(int i= 0; i < m_nBlocks; i++)
			{
				if(m_DataBlocks[i] != null)
				{
					m_DataBlocks[i].m_SequenceNr= - 1;
				}
			}
			m_nRequestedBlocks= 0;
			m_CurrentSequenceNr= -1;
			doUnlock();
			return ret;
		}

		/// <summary>
		/// Advances and returns at once: null means the slot does not yet hold this sequence, and
		/// there is no waiting.
		/// </summary>
		internal DataBlockBase cyclicNextBlock()
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: cyclicNextBlock", m_Name);
			}
			dolock();
			m_CurrentSequenceNr++;
			DataBlockBase ret= m_DataBlocks[m_CurrentSequenceNr % m_nBlocks];
			doUnlock();
			if(ret != null && ret.m_SequenceNr == m_CurrentSequenceNr)
			{
				return ret;
			}
			return null;
		}

		/// <summary>
		/// Unlike `cyclicNextBlock`, this waits up to the timeout; `dataReceived` below gives the
		/// test for the current sequence.
		/// </summary>
		internal DataBlockBase newBlock(int timeout)
		{
			m_CurrentSequenceNr++;
			waitForData(timeout, "data for the iterator");
			return m_DataBlocks[m_CurrentSequenceNr % m_nBlocks];
		}

		internal override bool dataReceived()
		{
			DataBlockBase block= m_DataBlocks[m_CurrentSequenceNr % m_nBlocks];
			return block != null && block.m_SequenceNr == m_CurrentSequenceNr;
		}

		internal DataBlockBase cyclicPrevBlock()
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: cyclicPrevBlock", m_Name);
			}
			dolock();
			m_CurrentSequenceNr--;
			// Adding `m_nBlocks` keeps the index non-negative when stepping back to -1, because C#
			// `%` keeps the sign. For example, -1 + 4 = 3 gives slot 3.
			DataBlockBase ret= m_DataBlocks[(m_CurrentSequenceNr + m_nBlocks) % m_nBlocks];
			doUnlock();
			if(ret != null && ret.m_SequenceNr == m_CurrentSequenceNr)
			{
				return ret;
			}
			return null;
		}

		/// <summary>
		/// Returns how many sequence numbers up to current + blocks ahead (+1 for `onOld`) are not
		/// yet requested, and invalidates their slots. Example: current 2, ahead 3, requested 4
		/// gives nPrepare 6, marks sequences 4 and 5, and returns 2.
		/// </summary>
		internal int PrepareBlocks(bool onOld)
		{
			int nPrepare= m_CurrentSequenceNr + m_nBlocksAhead + 1;
			if(onOld)
				nPrepare++;
			int nrequest= nPrepare - m_nRequestedBlocks;
			dolock();
			while(m_nRequestedBlocks < nPrepare)
			{
				int index= m_nRequestedBlocks % m_nBlocks;
				if(m_DataBlocks[index] != null)
				{
					m_DataBlocks[index].m_SequenceNr= - 1;
				}
				m_nRequestedBlocks++;
			}
			doUnlock();
			return nrequest;
		}
	}
}
