/*
 * Shared state between a procedure's calling thread and its remote callbacks, with all flags read
 * and written under the lock. `prepareNewRun` starts a new run number and clears the flags.
 * `finished` and `cancelled` act only when their run number matches the current one, and `abort`
 * sets a flag that wakes the waiter. The two wait methods block in slices of HeartbeatPollDelay,
 * checking after each expired slice whether the remote side is alive. Two failed checks in a row
 * throw away the session.
 */
using System;
using System.Threading;
using System.Reflection;
using log4net;
using rapi4net.RAPI;
using Spring.Threading;

namespace Bravoza.core
{
	internal sealed class ProcedureShared:ErrorHandler
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);

		public enum FinishStatus:int
		{
			waiting,
			finished,
			timeout,
			aborted,
			hearbeatFail
		};

		/// <summary>
		/// Starts as the error value and is overwritten only by a `finished` call for the current
		/// run.
		/// </summary>
		int m_Result= Procedure.RETURN_ERROR;
		bool m_Cancelled;
		bool m_Finished;
		int m_runNr;
		bool m_Aborted;
		bool m_Running;
		internal ProcedureShared(Session session, string name)
			: base(session, name)
		{
		}

		internal int prepareNewRun()
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: prepareNewRun", m_Name);
			}
			dolock();
			int ret= ++m_runNr;
			m_Finished= false;
			m_Cancelled= false;
			m_Running= true;
			m_Aborted= false;
			doUnlock();
			return ret;
		}

		internal void finished(int runNr, int result, Status status)
		{
			if(logger.IsInfoEnabled)
			{
				logger.InfoFormat("{0}: finished(runNr:{1})", m_Name, runNr);
			}
			dolock();
			// The status is recorded even for a stale run number; only the current run is marked
			// finished.
			setStatus_nolock(status);
			if(runNr == m_runNr)
			{
				m_Finished= true;
				m_Result= result;
				m_Condition.Signal();
			}
			doUnlock();
		}

		internal void cancelled(int runNr)
		{
			if(logger.IsInfoEnabled)
			{
				logger.InfoFormat("{0}: cancelled(runNr:{1})", m_Name, runNr);
			}
			dolock();
			if(runNr == m_runNr)
			{
				m_Cancelled= true;
				m_Condition.Signal();
			}
			doUnlock();
		}

		/// <summary>
		/// Negative timeout means no limit. The result favours finished, then aborted, then
		/// heartbeat failure, then timeout. It stays `waiting` only if the thread is interrupted.
		/// </summary>
		internal FinishStatus waitForFinish(int timeout, ref int returnValue)
		{
			FinishStatus fretval= FinishStatus.waiting;
			dolock();
			int pollDelay= m_Session.Core.getConfig().HeartbeatPollDelay;
			int failcount= 0;
			// A successful alive check resets `failcount`, so only consecutive failures reach this
			// limit. That takes at least two expired poll slices.
			const int nFailsBeforeException= 2;
			try
			{
				if(timeout < 0)
				{
					while(!m_Finished && !m_Aborted && failcount < nFailsBeforeException)
					{
						DateTime pend= DateTime.Now.AddMilliseconds(pollDelay);
						if(!m_Condition.AwaitUntil(pend))
						{
							// m_Condition.AwaitUntil(pend) returned false, pend has passed
							if(!m_Session.isRemoteAlive())
							{
								failcount++;
							}
							else
							{
								failcount= 0;
							}
						}
					}
				}
				else
				{
					DateTime timeoutpend= DateTime.Now.AddMilliseconds(timeout);
					while(!m_Finished && !m_Aborted && failcount < nFailsBeforeException)
					{
						// check heartbeat every polling time when waiting for timeout
						DateTime pend= DateTime.Now.AddMilliseconds(pollDelay);
						// Clamping makes the last slice end exactly at the deadline. For example,
						// timeout 2500 with poll 1000 gives slices of 1000, 1000 and 500.
						if(timeoutpend < pend)
							pend= timeoutpend;
						if(!m_Condition.AwaitUntil( pend))
						{
							// m_Condition.AwaitUntil(pend) returned false, pend has passed
							if(DateTime.Now >= timeoutpend)
							{
								// timeout pend has really expired
								break;
							}
							if(!m_Session.isRemoteAlive())
							{
								failcount++;
							}
							else
							{
								failcount= 0;
							}
						}
					}
				}

				if(failcount >= nFailsBeforeException)
				{
					m_Session.throwAwaySession();
				}
				fretval= (m_Finished) ? FinishStatus.finished 
								: ( m_Aborted) ? FinishStatus.aborted
									: (failcount >= nFailsBeforeException) ? FinishStatus.hearbeatFail
										: FinishStatus.timeout;
				if(m_Finished)
					returnValue= m_Result;
				// Cleared only on a normal return, not when interrupted, so `abort` may still
				// report the procedure as running.
				m_Running= false;
			}
			catch(ThreadInterruptedException e)
			{
				if(logger.IsWarnEnabled)
				{
					logger.WarnFormat("{0}: InterruptedException: {1}", m_Name, e);
				}
			}
			finally
			{
				doUnlock();
			}
			return fretval;
		}

		/// <summary>
		/// Also stops when the run finished, since a finished run may never send a cancel. It
		/// returns true only if the cancel was confirmed; timeout, heartbeat failure and
		/// interruption give false.
		/// </summary>
		internal bool waitForCancel(int timeout)
		{
			bool retcanceled= false;
			dolock();
			int pollDelay= m_Session.Core.getConfig().HeartbeatPollDelay;
			int failcount= 0;
			const int nFailsBeforeException= 2;
			try
			{
				if(timeout < 0)
				{
					while(!m_Cancelled && !m_Finished && failcount < nFailsBeforeException)
					{
						DateTime pend= DateTime.Now.AddMilliseconds(pollDelay);
						if(!m_Condition.AwaitUntil(pend))
						{
							// m_Condition.AwaitUntil(pend) returned false, pend has passed
							if(!m_Session.isRemoteAlive())
							{
								failcount++;
							}
							else
							{
								failcount= 0;
							}
						}
					}
				}
				else
				{
					DateTime timeoutpend= DateTime.Now.AddMilliseconds(timeout);
					while(!m_Cancelled && !m_Finished && failcount < nFailsBeforeException)
					{
						// check heartbeat every polling time when waiting for timeout
						DateTime pend= DateTime.Now.AddMilliseconds(pollDelay);
						if(timeoutpend < pend)
							pend= timeoutpend;
						if(!m_Condition.AwaitUntil( pend))
						{
							// m_Condition.AwaitUntil(pend) returned false, pend has passed
							if(DateTime.Now >= timeoutpend)
							{
								// timeout pend has really expired
								break;
							}
							if(!m_Session.isRemoteAlive())
							{
								failcount++;
							}
							else
							{
								failcount= 0;
							}
						}
					}
				}

				if(failcount >= nFailsBeforeException)
				{
					m_Session.throwAwaySession();
				}
				retcanceled= m_Cancelled;
			}
			catch(ThreadInterruptedException e)
			{
				if(logger.IsWarnEnabled)
				{
					logger.WarnFormat("{0}: InterruptedException: {1}", m_Name, e);
				}
			}
			finally
			{
				doUnlock();
			}
			return retcanceled;
		}

		/// <summary>
		/// Returns whether a run was in progress. `m_Aborted` stays set until the next
		/// `prepareNewRun`, so a later wait in the same run ends at once.
		/// </summary>
		internal bool abort()
		{
			bool retVal= false;
			dolock();
			try
			{
				m_Aborted= true;
				retVal= m_Running;
				signal();
			}
			catch(ThreadInterruptedException e)
			{
				if(logger.IsWarnEnabled)
				{
					logger.WarnFormat("{0}: InterruptedException: {1}", m_Name, e);
				}
			}
			finally
			{
				doUnlock();
			}
			return retVal;
		}
	}
}
