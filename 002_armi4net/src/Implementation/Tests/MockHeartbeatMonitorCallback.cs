/*
 * Records heartbeat callbacks in three lists and lets a test wait for them. Each callback appends
 * its object under one fair lock and signals one shared condition. awaitEventCount waits on that
 * condition until the combined size of the three lists reaches the requested count or the deadline
 * passes.
 */
using System;
using System.Collections.Generic;
using Spring.Threading.Locks;
using log4net;

namespace armi4net.Implementation.Tests
{
	class MockHeartbeatMonitorCallback : IHeartbeatMonitorCallback
	{
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		// monitor object
		private ILock m_Lock;
		private ICondition m_Cond;

		internal int m_nFailsToCancel;
		internal List<IObject> m_vectorSuccess;
		internal List<IObject> m_vectorFail;
		internal List<IObject> m_vectorCancelled;

		internal MockHeartbeatMonitorCallback()
		{
			m_Lock = new ReentrantLock(true);
			m_Cond = m_Lock.NewCondition();

			m_nFailsToCancel = 0;
			m_vectorSuccess = new List<IObject>();
			m_vectorFail = new List<IObject>();
			m_vectorCancelled = new List<IObject>();
		}


		public void heartbeatSuccess(IObject theObject)
		{
			if (logger.IsDebugEnabled) logger.Debug("heartbeatSuccess");

			m_Lock.Lock();
			try
			{
				m_vectorSuccess.Add(theObject);
				m_Cond.Signal();
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		public bool heartbeatFail(IObject theObject)
		{
			if (logger.IsDebugEnabled) logger.Debug("heartbeatFail");

			m_Lock.Lock();
			try
			{
				m_vectorFail.Add(theObject);
				m_Cond.Signal();
			}
			finally
			{
				m_Lock.Unlock();
			}

			// cancel if we wanted it
			return (m_vectorFail.Count < m_nFailsToCancel);
		}

		public void heartbeatCancelled(IObject theObject)
		{
			if (logger.IsDebugEnabled) logger.Debug("heartbeatCancelled");

			m_Lock.Lock();
			try
			{
				m_vectorCancelled.Add(theObject);
				m_Cond.Signal();
			}
			finally
			{
				m_Lock.Unlock();
			}
		}


		// test don't have to handle interruption
		internal void awaitEventCount(int nEvent)
		{
			awaitEventCount(nEvent, /*default=1000ms*/1000);
		}

		// test don't have to handle interruption
		internal void awaitEventCount(int nEvent, int nMaxDurationMs)
		{
			if (logger.IsDebugEnabled) logger.Debug("enter awaitEventCount(" + nEvent + ", " + nMaxDurationMs + ")");

			m_Lock.Lock();
			try
			{
				TimeSpan ts = TimeSpan.FromMilliseconds(nMaxDurationMs);
				DateTime until = DateTime.Now + ts;
				try
				{
					if (logger.IsDebugEnabled) logger.Debug("waiting till '" + until + "' for '" + nEvent + "' events to happen");
					while ((totalEventCount() < nEvent) && m_Cond.AwaitUntil(until)) ;
				}
				catch (System.Threading.ThreadInterruptedException ti)
				{
					if (logger.IsWarnEnabled) logger.Warn("awaitEventCount:", ti);
				}
			}
			finally
			{
				m_Lock.Unlock();
			}

			if (logger.IsDebugEnabled) logger.Debug("leave awaitEventCount, totalEventCount =" + totalEventCount());
		}

		private int totalEventCount()
		{
			// Cancels, fails and successes all count, so a wait for n events is satisfied by any
			// mix of them.
			return m_vectorCancelled.Count + m_vectorFail.Count + m_vectorSuccess.Count;
		}
	}
}
