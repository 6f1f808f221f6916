using System;
using System.Threading;

using log4net;

using Spring.Threading;
using Spring.Threading.Locks;

namespace Bravoza.core.tests
{
    /// <summary>
    /// ExampleThread with similar behaviour as the Beatbox Client.
    /// </summary>
    class ExampleThread
    {		
		internal ExampleThread()
		{
			// Fair lock: waiting threads acquire it in arrival order.
			m_Lock = new ReentrantLock(true);
			m_Cond = m_Lock.NewCondition();
		}

		/// <summary>
		/// Start the cycle.
		/// </summary>
		internal void startRunning() 
		{
            if (logger.IsDebugEnabled) {
                logger.Debug("startRunning");
            }

            m_Lock.Lock(); 
            try {
                // A second start while one is active returns at once and never creates a second
                // thread.
                if (m_bKeepRunning) {
                    return;
                }
                m_bKeepRunning = true;

                m_Thread = new Thread(run);
                m_Thread.Start();
                // Loop, not a single wait, so a spurious wakeup cannot return before run() has set
                // m_bIsRunning; the wait releases the lock so run() can take it.
                while (!m_bIsRunning) {
                    m_Cond.AwaitUninterruptibly();
                }
            }
            finally {
                m_Lock.Unlock();
            }
		}

		/// <summary>
		/// Stop the cycle.
		/// </summary>
		internal void stopRunning() 
		{
			if (logger.IsDebugEnabled) {
                logger.Debug("stopRunning()");
			}

            m_Lock.Lock(); // aquire the lock.
            try {
                // Only signals and waits if the worker reached its loop; otherwise waiting here
                // would block forever.
                if (m_bIsRunning) {
                    m_bKeepRunning = false;
                    m_Cond.Signal();

                    // Run loop is alive.  Let it gracefully shutdown.
                    while (m_bIsRunning) {
                        m_Cond.AwaitUninterruptibly();
                    }
                }
            }
            finally {
                m_Lock.Unlock();
            }

            //
            // This state is important as we need to know if the thread
            // was ever running before attempting to Join() otherwise 
            // an attempt to Join() a thread that was never started 
            // will hang the caller.
            //
            if (m_Thread != null) {
                try {
                    // Join happens after Unlock, so the worker can finish its finally block and
                    // release the lock instead of deadlocking.
                    m_Thread.Join();
                }
                catch (ThreadInterruptedException e) {
                    if (logger.IsWarnEnabled) {
                        logger.Warn("stopRunning", e);
                    }
                }

                // Allow thread to clean up.
                m_Thread = null;
            } 

		}

		/// <summary>
		/// The user action run by this cycle.
		/// </summary>
		private void run()
		{
            m_Lock.Lock();
            try {
                if (logger.IsDebugEnabled) {
                    logger.Debug("Enter run");
                }

                m_bIsRunning = true;
                m_Cond.Signal();
                do  {
                    DateTime waitUntil = DateTime.Now + TimeSpan.FromMilliseconds(50);
                    // Wakes every 50 ms or on Signal, so a stop request is noticed within about 50
                    // ms even if a signal is missed; the loop body runs at least once.
                    m_Cond.AwaitUntil(waitUntil);

                } while(m_bKeepRunning);

                if (logger.IsDebugEnabled) {
                    logger.Debug("Leaving run");
                }

                // Cleared before the final Signal so the waiter in stopRunning() sees false and
                // leaves its loop.
                m_bIsRunning = false;

                m_Cond.Signal();
            }
            finally {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// The logger. 
        /// </summary>
        private static readonly ILog logger =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region private members

        private Spring.Threading.Locks.ILock m_Lock;
        private Spring.Threading.Locks.ICondition m_Cond;
        private Thread m_Thread;

        /// <summary>
        /// Written and read under m_Lock only in the methods shown.
        /// </summary>
        internal bool m_bKeepRunning;
        internal bool m_bIsRunning;

        #endregion
    }
}
