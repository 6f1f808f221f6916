/*
 * Receives a set's element ids from remote callbacks into `m_Set.m_Elements` and counts them
 * against the expected cardinality. Each prepare call bumps `m_nActiveReq` and returns it as the
 * request number. `onData` ignores callbacks carrying any other number, so a failing status or
 * `onTimeOut` cancels a request by bumping it again. `dataReceived` is true only once the set is
 * fully retrieved.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Spring.Threading;

namespace Bravoza.core
{
	internal sealed class SharedElementArray:GeneralDataReciever
	{
		private static readonly ILog logger= LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly ILog tracer= LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);

		internal enum DataStatus
		{
			none,
			retrieving,
			fullyRetrieved,
			shuttingDown
		};

		DataStatus m_DataStatus;
		BaseSet m_Set;
		int m_nRetrieved,
			m_Card;
		int m_nActiveReq;

		internal override void dtor()
		{
			m_Set= null;
			base.dtor ();
		}

		internal override bool dataReceived()
		{
			return m_DataStatus == DataStatus.fullyRetrieved;
		}

		public SharedElementArray(BaseSet set):base(set.Session, set.m_Name)
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: ctor", m_Name);
			}
			m_Set= set;
		}

		internal void setDataStatus(DataStatus newDataStatus)
		{
			dolock();
			try
			{
				m_DataStatus= newDataStatus;
				m_Condition.Signal();
			}
			finally
			{
				doUnlock();
			}
		}

		internal DataStatus getDataStatus()
		{
			dolock();
			DataStatus ret= m_DataStatus;
			doUnlock();
			return ret;
		}

		internal int prepareRetrieveElements(int nCard)
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: prepareRetrieveElements()", m_Name);
			}
			dolock();
			m_Set.m_Elements.Clear();
			// Capacity is preset to the expected count, so the list does not grow while chunks
			// arrive.
			m_Set.m_Elements.Capacity= nCard;
			m_Card= nCard;
			m_nRetrieved= 0;
			m_DataStatus= DataStatus.retrieving;
			int ret= ++m_nActiveReq;
			doUnlock();
			return ret;
		}

		internal int prepareEmpty()
		{
			dolock();
			m_Set.m_Elements.Clear();
			m_DataStatus= DataStatus.fullyRetrieved;
			m_nRetrieved= 0;
			int ret= ++m_nActiveReq;
			doUnlock();
			return ret;
		}

		internal void flushComplete(int requestNr, rapi4net.RAPI.Status status)
		{
			if(logger.IsInfoEnabled)
			{
				logger.InfoFormat("{0}: flushComplete(reqNr:{1})", m_Name, requestNr);
			}
			dolock();
			if(m_Session != null)
			{
				m_Session.flushOK(requestNr, status);
			}
			doUnlock();
		}
		internal void onData(int requestNr, int offset, int[] elements, rapi4net.RAPI.Status status)
		{
			if(logger.IsInfoEnabled)
			{
				logger.InfoFormat("{0}: onData(reqNr:{1})", m_Name, requestNr);
			}
			dolock();
			if(requestNr != m_nActiveReq)
			{
				doUnlock();
				return;
			}
			// On a failing status the request is retired and the set marked fully retrieved, so
			// waiters wake instead of blocking.
			if(!setStatus_nolock(status))
			{
				m_nActiveReq++;
				m_DataStatus= DataStatus.fullyRetrieved;
				m_Condition.Signal();
				doUnlock();
				return;
			}
			if(m_DataStatus == DataStatus.retrieving)
			{
				// The chunk at offset 0 goes to the front. Others are inserted where
				// `BinarySearch` places their first id; for example, list [2,5,9] with first id 7
				// gives ~(~2) = 2.
				if(offset == 0)
				{
					m_Set.m_Elements.InsertRange(0, elements);
				}
				else
				{
					int index= ~m_Set.m_Elements.BinarySearch(elements[0]);
					m_Set.m_Elements.InsertRange(index, elements);
				}
				m_nRetrieved+= elements.Length;
				// Completion is judged by count only; for example, `m_Card` 10 is reached by
				// chunks of 4 and 6.
				if(m_nRetrieved == m_Card)
				{
					m_DataStatus= DataStatus.fullyRetrieved;
					m_Condition.Signal();
				}
			}
			doUnlock();
		}

		/// <summary>
		/// Status goes back to none, and the request number moves on so late `onData` calls for the
		/// timed-out request are ignored.
		/// </summary>
		internal override void onTimeOut()
		{
			m_DataStatus= DataStatus.none;
			m_nActiveReq++;
		}
	}
}
