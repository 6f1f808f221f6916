/*
 * Tracks one remote object's heartbeat for HeartBeatMonitorThread. When NextExpiryTime passes, the
 * thread calls execute, which pings the remote object and reports success or failure to the
 * callback. Monitors compare by next expiry time, so the thread's List.Sort keeps the soonest-due
 * one first. A monitor leaves the schedule when it is cancelled, or abandoned after heartbeatFail
 * returns false; execute then returns false and the thread removes it. The lock guards the
 * cancelled and abandoned flags, while the remote call itself runs without it.
 */
using System;
using Spring.Threading.Locks;
using log4net;
using System.Reflection;

namespace armi4net.Implementation
{
    
    internal class HeartBeatMonitor
        : IHeartbeatMonitor, IComparable, IComparable<HeartBeatMonitor>
    {
        private ILock         m_Lock;
        private HeartBeatMonitorThread m_HeartBeatMonitorThread;
        private IObject               m_Object;
        private IRemoteObject         m_RemoteObject;
        private IHeartbeatMonitorCallback m_HeartbeatMonitorCallback;
        private int                   m_nMsInvokeTimeout;
        private TimeSpan              m_PollDelay;
        /// <summary>
        /// Absolute time of the next ping: reset sets it to the given time plus the poll delay,
        /// e.g. a reset at 12:00:00 with a 5000 ms delay gives 12:00:05.
        /// </summary>
        private DateTime              m_NextExpiryTime;
        private bool                  m_bAbandoned;
        private bool                  m_bCancelled;

        internal HeartBeatMonitor(HeartBeatMonitorThread hbmt,
                                  IObject theObject, IRemoteObject remoteObject,
                                  IHeartbeatMonitorCallback hmcb,
                                  int nMsPollDelay,
                                  int nMsInvokeTimeout)
        {
            m_Lock                    = new ReentrantLock(true);
            m_HeartBeatMonitorThread  = hbmt;
            m_Object                  = theObject;
            m_RemoteObject            = remoteObject;
            m_HeartbeatMonitorCallback= hmcb;
            m_nMsInvokeTimeout        = nMsInvokeTimeout;
            m_PollDelay               = TimeSpan.FromMilliseconds(nMsPollDelay);
            m_NextExpiryTime          = (DateTime.Now + m_PollDelay);
            m_bAbandoned              = false;
            m_bCancelled              = false;
        }

        public void cancel()
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("cancel");
            }
            m_Lock.Lock();
            try {
                if (m_bCancelled) {
                    return;
                }
                // Removal and the flag happen before heartbeatCancelled runs, all under this lock,
                // so a repeated cancel returns above without a second callback.
                m_HeartBeatMonitorThread.remove(this);
                m_bCancelled = true;
                m_HeartbeatMonitorCallback.heartbeatCancelled(m_Object);
            }
            finally {
                m_Lock.Unlock();
            }
        }

        public IObject Object
        {
            get
            {
                return m_Object;
            }
        }

        public IHeartbeatMonitorCallback Callback
        {
            get
            {
                return m_HeartbeatMonitorCallback;
            }
        }

        internal void reset(DateTime now)
        {
            m_NextExpiryTime = (now + m_PollDelay);
        }

        internal DateTime NextExpiryTime
        {
            get
            {
                return m_NextExpiryTime;
            }
        }

        /// <summary>
        /// Turns each error reported for the ping into the matching exception; complete does
        /// nothing with the reply.
        /// </summary>
        private class Async_heartbeat_CompletionHandler : ICompletionHandler {
            public void complete(IPacketExtractor pe)
            {
            }

            public void timeOutException(string strErrorMessage)
            {
                throw new TimeOutException(strErrorMessage);
            }

            public void remoteNullPointerException(string strErrorMessage)
            {
                throw new RemoteNullPointerException(strErrorMessage);
            }

            public void remoteException(string strErrorMessage)
            {
                throw new RemoteException(strErrorMessage);
            }

            public void userException(int nErrorCode, string strErrorMessage)
            {
                throw new UserException(nErrorCode, strErrorMessage);
            }
        };  

        /// <returns>true: continue monitoring; false: remove monitor</returns>
        internal bool execute()
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("execute");
            }

            IRemoteObject   remote;
            IHeartbeatMonitorCallback callb;
            IObject            theObj;
            bool               bUserFail = false;
            bool               bPingPassed = false;

            m_Lock.Lock();
            try {
                // The fields are copied under the lock so that the remote call below can run
                // without holding it.
                if (m_bCancelled || m_bAbandoned) {
                    return false;
                }

                remote   = m_RemoteObject;
                callb    = m_HeartbeatMonitorCallback;
                theObj   = m_Object;
            }
            finally {
                m_Lock.Unlock();
            }

            try {
                Async_heartbeat_CompletionHandler cb = new Async_heartbeat_CompletionHandler();

                // Getting past this call counts as a pass. UserException and TimeOutException
                // count as a failed ping, and any other exception leaves execute.
                remote.createRequest(0, cb, m_nMsInvokeTimeout).execute();

                bPingPassed = true;
            }
            catch (UserException) {
                bPingPassed = false;
            }
            catch (TimeOutException) {
                bPingPassed = false;
            }
            
            m_Lock.Lock();
            try {
                // Re-checked after the call: a cancel made while the ping ran suppresses both the
                // success and the failure callback.
                if (m_bCancelled || m_bAbandoned) {
                    return false;
                }
            }
            finally {
                m_Lock.Unlock();
            }

            if (bPingPassed) {
                callb.heartbeatSuccess(theObj);
            }
            else
            {
                // The callback's return value decides whether monitoring continues: false marks
                // the monitor abandoned. The lock is held across both, so a cancel() made once
                // the failure is reported already sees the monitor abandoned.
                m_Lock.Lock();
                try {
                    bUserFail = callb.heartbeatFail(theObj);
                    m_bAbandoned = !(bUserFail);
                } finally {
                    m_Lock.Unlock();
                }
            }

            // On success m_bAbandoned is still false from the check above, so this returns true;
            // on failure the callback's answer decides.
            return !(m_bAbandoned);
        }

        public bool Abandoned
        {
            get
            {
                return m_bAbandoned;
            }
        }

        public int CompareTo(HeartBeatMonitor other)
        {
            // Orders by NextExpiryTime, earliest first; reset changes this key, so the list must
            // be re-sorted after every reset.
            return m_NextExpiryTime.CompareTo(other.m_NextExpiryTime);
        }

        public int CompareTo(object obj)
        {
            // Any argument that is not a monitor throws ArgumentException instead of being
            // compared.
            if (obj is HeartBeatMonitor) {
                return CompareTo((HeartBeatMonitor)obj);
            } else {
                throw new ArgumentException("Object is not a HeartBeatMonitor");
            }
        }

        private static readonly ILog logger =
                LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
