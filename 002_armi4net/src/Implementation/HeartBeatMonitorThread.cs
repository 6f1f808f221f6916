/*
 * Runs one worker thread that pings each registered HeartBeatMonitor once its expiry time passes.
 * The list is kept sorted by next expiry, so the worker sleeps on the condition until the head is
 * due. It then collects the expired prefix, resets and re-sorts, and runs each monitor's execute
 * with the lock released, removing any that return false. addMonitor, remove and stopMonitoring
 * signal the condition to wake the worker early. startMonitoring and stopMonitoring hand off with
 * the worker through m_bIsRunning, so each returns only after the worker has started or finished.
 */
using System;
using Spring.Threading.Locks;

using System.Collections.Generic;
using log4net;
using System.Reflection;

namespace armi4net.Implementation
{
    internal class HeartBeatMonitorThread
    {
        private static readonly ILog logger =
                LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private ILock         m_Lock;
        private ICondition    m_Cond;
        private IConfig        m_Config;
        private System.Threading.Thread      m_Thread;
        /// <summary>
        /// Requested state: set by startMonitoring and cleared by stopMonitoring; the worker loop
        /// repeats while it is true.
        /// </summary>
        private bool            m_bKeepRunning;
        /// <summary>
        /// Actual state, set and cleared only by the worker; start and stop wait on the condition
        /// for it to change.
        /// </summary>
        private bool            m_bIsRunning;
        /// <summary>
        /// Kept sorted by NextExpiryTime, because the worker only inspects the head and the expired
        /// prefix; each insert or reset is followed by Sort.
        /// </summary>
        internal List<HeartBeatMonitor> m_vectorHeartbeatMonitor;

        internal HeartBeatMonitorThread(IConfig config)
        {
            m_Lock    = new ReentrantLock(true);
            m_Cond    = m_Lock.NewCondition();
            m_Config = config;

            m_vectorHeartbeatMonitor = new List<HeartBeatMonitor>();
        }

        internal void startMonitoring()
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("startMonitoring");
            }

            m_Lock.Lock();
            try {
                // A second call while a start is in effect returns at once without creating
                // another thread.
                if (m_bKeepRunning) {
                    return;
                }

                m_bKeepRunning = true;

                // The new worker must take the lock held here, so it cannot set m_bIsRunning until
                // the wait below releases the lock.
                m_Thread = new System.Threading.Thread(run);

                m_Thread.Start();

                // Monitors retained by stopMonitoring(true) still carry expiry times from before
                // the stop; moving them all to now plus their poll delay keeps a restart from
                // firing every overdue monitor at once.
                if (m_vectorHeartbeatMonitor.Count > 0) {
                    DateTime now = DateTime.Now;
                    foreach (HeartBeatMonitor hbm in m_vectorHeartbeatMonitor) {
                        hbm.reset(now);
                    }

                    m_vectorHeartbeatMonitor.Sort();
                }

                while (!(m_bIsRunning)) {
                    m_Cond.AwaitUninterruptibly();
                }
            }
            finally {
                m_Lock.Unlock();
            }
        }

        internal void stopMonitoring()
        {
            stopMonitoring(false);
        }

        internal void stopMonitoring(bool bRetainMonitors)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("stopMonitoring("+bRetainMonitors+")");
            }

            m_Lock.Lock();
            try {
                // Only a running worker is signalled and waited for; with m_bKeepRunning false its
                // loop exits after the current pass.
                if (m_bIsRunning) {
                    m_bKeepRunning = false;

                    m_Cond.Signal();

                    while (m_bIsRunning) {
                        m_Cond.AwaitUninterruptibly();
                    }
                }
            }
            finally {
                m_Lock.Unlock();
            }

            // Waits for the worker to return from run, which it does after clearing m_bIsRunning
            // and releasing the lock.
            if (m_Thread != null) {
                try {
                    m_Thread.Join();
                } catch (System.Threading.ThreadInterruptedException ex) {
                    if (logger.IsWarnEnabled) {  logger.Warn("stopMonitoring:", ex);  }
                }
                m_Thread = null;
            }

            // Without retention every monitor is dropped, so a later start begins with an empty
            // schedule.
            if (!bRetainMonitors)
            {
                m_Lock.Lock();
                try {
                    m_vectorHeartbeatMonitor.Clear();
                } finally {
                    m_Lock.Unlock();
                }
            }
        }

        internal HeartBeatMonitor addMonitor(IObject theObject,
                                             IRemoteObject remoteObject,
                                             IHeartbeatMonitorCallback hmcb,
                                             int nMsPollDelay)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("addMonitor()");
            }

            if (theObject == null) {
                throw new InvalidUseException("HeartbeatMonitorThread::addMonitor: "+
                                         "argument 'theObject' cannot be null");
            }

            if (hmcb == null) {
                throw new InvalidUseException("HeartbeatMonitorThread::addMonitor: "+
                                         "argument 'hmcb' cannot be null");
            }

            // Every monitor takes its invoke timeout from config; only the poll delay can be
            // chosen per call.
            int nMsInvokeTimeout = m_Config.HeartbeatInvokeTimeout;

            HeartBeatMonitor hm = new HeartBeatMonitor(this, theObject, remoteObject, hmcb,
                                                       nMsPollDelay, nMsInvokeTimeout);

            // Sets the expiry to now plus the poll delay before insertion, so the sort below
            // places the monitor correctly.
            hm.reset(DateTime.Now);

            m_Lock.Lock();
            try {
                m_vectorHeartbeatMonitor.Add(hm);
                m_vectorHeartbeatMonitor.Sort();
                // Wakes a worker that waits on an empty list, so the new monitor is scheduled.
                m_Cond.Signal();
            } finally {
                m_Lock.Unlock();
            }

            return hm;
        }

        internal HeartBeatMonitor addMonitor(IObject theObject,
                                             IRemoteObject remoteObject,
                                             IHeartbeatMonitorCallback hmcb)
        {
            // Uses config.HeartbeatPollDelay as the poll delay.
            return addMonitor(theObject, remoteObject,
                              hmcb, m_Config.HeartbeatPollDelay);
        }

        internal void remove(HeartBeatMonitor hm)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("remove");
            }

            m_Lock.Lock();
            try {
                // Signals only if the monitor was in the list; removing an unknown or already
                // removed monitor does nothing.
                if (m_vectorHeartbeatMonitor.Remove(hm)) {
                    m_Cond.Signal();
                }
            } finally {
                m_Lock.Unlock();
            }
        }

        private void run()
        {
            m_Lock.Lock();
            try {
                if (logger.IsDebugEnabled) {
                    logger.Debug("Enter run");
                }
                
                // Tells startMonitoring, which waits on the condition, that the worker is up.
                m_bIsRunning = true;

                m_Cond.Signal();

                do
                {
                    if (m_vectorHeartbeatMonitor.Count == 0)
                    {
                        // With no monitors, waits without a deadline until addMonitor, remove or
                        // stopMonitoring signals.
                        m_Cond.AwaitUninterruptibly();
                    }
                    else
                    {
                        //---------------------------//
                        // === AWAIT CLOSEST TIME === //
                        //---------------------------//
                        try
                        {
                            DateTime nextExpiryTime = 
                                m_vectorHeartbeatMonitor[0].NextExpiryTime;
                            if (logger.IsDebugEnabled) {
                                logger.Debug("awaiting "+nextExpiryTime);
                            }
                            // Sleeps until the head monitor is due, or earlier if signalled; an
                            // interrupt is logged and the pass goes on.
                            m_Cond.AwaitUntil(nextExpiryTime);
                        }
                        catch (System.Threading.ThreadInterruptedException ex)
                        {
                            if (logger.IsWarnEnabled) {  logger.Warn("run:", ex);  }
                        }

                        if (logger.IsDebugEnabled) {
                            logger.Debug("examining {"+m_vectorHeartbeatMonitor.Count+"} monitors");
                        }

                        // After a stop request or when the list has emptied, the pass ends and the
                        // do-while condition decides whether to exit.
                        if ((!m_bKeepRunning) || m_vectorHeartbeatMonitor.Count == 0)
                        {
                            continue;
                        }

                        //-------------------------------------//
                        // === COLLECT ALL EXPIRED MONITORS === //
                        //-------------------------------------//
                        int        cur = 0;
                        DateTime   now = DateTime.Now;
                        List<HeartBeatMonitor> vectorExpired = 
                            new List<HeartBeatMonitor>();
                        // Stops at the first monitor not yet due; since the list is sorted, no
                        // later one is due. E.g. expiries 10:00:01, 10:00:03 and 10:00:09 at
                        // 10:00:04 collect the first two. A monitor due exactly at now waits for
                        // the next pass.
                        while (cur < m_vectorHeartbeatMonitor.Count &&
                              m_vectorHeartbeatMonitor[cur].NextExpiryTime < now)
                        {
                            vectorExpired.Add(m_vectorHeartbeatMonitor[cur]);
                            cur++;
                        }

                        //---------------------------------------//
                        // === CHECK LIST OF EXPIRED MONITORS == //
                        //---------------------------------------//
                        if (vectorExpired.Count > 0)
                        {
                            foreach (HeartBeatMonitor hm in vectorExpired)
                            {
                                // Expired monitors move to now plus their poll delay before they
                                // run, so a slow execute does not leave them at the head; the list
                                // is then re-sorted for the new times.
                                hm.reset(now);
                            }

                            m_vectorHeartbeatMonitor.Sort();

                            try {
                                // The lock is released while monitors run, because execute makes a
                                // remote call and invokes callbacks. Other threads may meanwhile
                                // add, remove or cancel monitors, but vectorExpired is a separate
                                // list, so those changes do not disturb the loop.
                                m_Lock.Unlock();
                                checkMonitors(vectorExpired);
                            }
                            finally {
                                m_Lock.Lock();
                            }
                        }
                    }
                } while (m_bKeepRunning);

                if (logger.IsDebugEnabled) {
                    logger.Debug("Leaving run");
                }
        
                // Cleared and signalled so that the wait in stopMonitoring ends.
                m_bIsRunning = false;
                m_Cond.Signal();
            }
            finally {
                m_Lock.Unlock();
            }
        }

        private void checkMonitors(IList<HeartBeatMonitor> vectorMonitor)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("checkMonitors");
            }

            foreach (HeartBeatMonitor hm in vectorMonitor)
            {
                // A false result (cancelled or abandoned) drops the monitor; remove takes the
                // lock, which the worker does not hold here. A monitor that cancel already removed
                // is simply not found.
                if (!hm.execute()) {
                    remove(hm);
                }
            }
        }
    }
}
