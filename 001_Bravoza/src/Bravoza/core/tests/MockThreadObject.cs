/*
 * Reply records queued on the mock thread pool, each carrying a request number, a status snapshot
 * and, for some, a RunThreadState. getRun blocks the pool thread until that state allows running,
 * which lets tests delay or hold callbacks. Subclasses add payloads for scalar notices, tuple
 * flags, label blocks and new element numbers.
 */
using System.Threading;
using System.Collections.Generic;
using rapi4net.RAPI;

namespace Bravoza.core.tests
{
	class MockThreadObject
	{
		public RunThreadState m_ThreadState;
		public int m_requestNr;
		public Status m_Status;
		public Valuerecord m_Value;

		public MockThreadObject(Status status,int requestNr)
		{
			m_Status = status;
			m_requestNr = requestNr;
		}

		public MockThreadObject(Status status)
		{
			m_Status = status;
		}

		/// <summary>
		/// Needs m_ThreadState set; the base constructors leave it null.
		/// </summary>
		public void getRun()
		{
			m_ThreadState.m_Lock.Lock();
			while(!m_ThreadState.getRun())
			{
				m_ThreadState.waitCatched();
			}
			m_ThreadState.m_Lock.Unlock();
		}
	}

	class MDScalarThread : MockThreadObject
	{
		public MDScalarThread(Status status,RunThreadState state)
			:base(status)
		{
			m_ThreadState = state;
		}
	}
	class MDThreadTuples : MockThreadObject
	{
		public int m_Flag;
		/// <summary>
		/// Carries no status; only the request number, state and flag are set.
		/// </summary>
		public MDThreadTuples(int requestNr, RunThreadState state,int flag) :base(null,requestNr)
		{
			m_ThreadState = state;
			m_Flag = flag;
		}
	}
	
	class MESThreadBlock : MockThreadObject
	{

		/// <summary>
		/// Unless offset is SEND_ALL, the total length is reported relative to the offset; for
		/// example, 10 labels at offset 8 give 2.
		/// </summary>
		public MESThreadBlock(Status status,int requestNr,RunThreadState state,int totalLength, int offset) : base(status,requestNr)
		{
			if(offset != ElementSpaceSkeleton.SEND_ALL)
			{
				m_totalLength = totalLength - offset;
			}
			else
			{
				m_totalLength = totalLength;
			}
			m_offset = offset;
			m_ThreadState = state;
		}
	
		public int m_totalLength;
	
		public int m_offset ;
	}

	class MESThreadOnElementNames : MESThreadBlock
	{
		public List<string> m_strings = new List<string>();
		public MESThreadOnElementNames(Status status,int requestNr,RunThreadState state,int totalLength,int offset) : base(status,requestNr,state,totalLength,offset)
		{
		}
	}

	class MESThreadNewElements : MockThreadObject
	{
		/// <summary>
		/// One slot per requested label, filled in by sendNewLabels.
		/// </summary>
		public int[] m_newNumbers=null;
	
		public MESThreadNewElements(Status status,int requestNr,RunThreadState state,int amount) : base(status,requestNr)
		{
			m_ThreadState = state;
			m_newNumbers = new int[amount];
		}
	}
}
