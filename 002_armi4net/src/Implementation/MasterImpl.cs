/*
 * Lets a master wait for slaves to register and unregister under string ids. Slaves call
 * registerSlave and unregisterSlave, which update the id map under the lock and wake every waiter
 * through the condition. awaitSlaveRegistered and awaitSlaveUnregistered wait on that condition
 * until the id appears or disappears or a deadline passes, and throw TimeOutException otherwise.
 * When a registration wait times out, the id is recorded so that a later registration is refused
 * once.
 */
using System;
using Spring.Threading.Locks;
using armi4net.SlaveMaster;
using log4net;
using System.Reflection;

using System.Collections.Generic;

namespace armi4net.Implementation
{
    internal class MasterImpl : MasterSkeleton
    {
        private static readonly ILog logger =
                LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        internal ILock m_Lock;
        private ICondition m_Cond;
        private Dictionary<string, ISlave> m_mapId2Slave;
        /// <summary>
        /// Ids whose registration wait timed out; the next registerSlave call for each id removes
        /// its entry.
        /// </summary>
        private Dictionary<string, bool> m_mapId2TimedOutSlaveIds;

        internal MasterImpl()
        {
            m_Lock = new ReentrantLock(true);
            m_Cond = m_Lock.NewCondition();
            m_mapId2Slave = new Dictionary<string, ISlave>();
            m_mapId2TimedOutSlaveIds = new Dictionary<string, bool>();
        }

        public override void registerSlave(ISlave slave, string slaveId)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("registerSlave( ..., '"+slaveId+"' )");
            }

             m_Lock.Lock();
             try {
                 // Example: awaitSlaveRegistered("a", 3000) times out and records "a"; a later
                 // registerSlave for "a" removes the mark and throws, and that slave is not added.
                 // A further registration for "a" then succeeds.
                 if (m_mapId2TimedOutSlaveIds.ContainsKey(slaveId))
                 {
                     m_mapId2TimedOutSlaveIds.Remove(slaveId);

                     throw new InternalException("wait for slave registration was abandoned");
                 }

                 // A duplicate id is rejected and the first registration stays in place.
                 if (m_mapId2Slave.ContainsKey(slaveId))
                 {
                     string strError = "registerSlave: duplicate id '"+slaveId+"' found";
                     if (logger.IsErrorEnabled) {  logger.Error(strError);  }
                     throw new InternalException(strError);
                 }
                 else
                 {
                     m_mapId2Slave.Add(slaveId, slave);
                 }
                 // SignalAll wakes every waiter, since waiters may be waiting for different ids.
                 m_Cond.SignalAll();
             } finally  {
                 m_Lock.Unlock();
             }
        }

        public override void unregisterSlave(string slaveId)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("unregisterSlave( '"+slaveId+"' )");
            }
            
            m_Lock.Lock();
            try {
                if (m_mapId2Slave.ContainsKey(slaveId)) {
                    m_mapId2Slave.Remove(slaveId);
                } else if (logger.IsWarnEnabled) {
                    logger.Warn("unregisterSlave: slave with id '"+slaveId+"' was not found");
                }
                // Waiters are woken even when the id was unknown; each rechecks its own id.
                m_Cond.SignalAll();
            } finally  {
                m_Lock.Unlock();
            }
        }

        internal ISlave awaitSlaveRegistered(string strSlaveId, int slaveRegisterTimeout)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("awaitSlaveRegistered( '"+strSlaveId+"', "+
                             slaveRegisterTimeout+")");
            }
            
            // The deadline is absolute, so wakeups for other ids do not extend the wait.
            DateTime timeOutTime =
                DateTime.Now + TimeSpan.FromMilliseconds(slaveRegisterTimeout);
            try {
                // Loops until the id is present or AwaitUntil returns false at the deadline; each
                // SignalAll from a register or unregister call wakes it to recheck.
                while (!m_mapId2Slave.ContainsKey(strSlaveId) && m_Cond.AwaitUntil(timeOutTime)) {}
            }
            catch (System.Threading.ThreadInterruptedException ex)
            {
                // An interrupt ends the wait early and falls through to the final check below.
                if (logger.IsErrorEnabled) {
                    logger.Error("InterruptedException : "+ex);
                }
            }
            ISlave theSlave = null;
            if (!(m_mapId2Slave.TryGetValue(strSlaveId, out theSlave))) {
                if (m_mapId2TimedOutSlaveIds.ContainsKey(strSlaveId) && logger.IsWarnEnabled) {
                    logger.Warn("awaitSlaveRegistered: id '"+strSlaveId+"' already in timed-out map ");
                }
                // Recorded so that registerSlave refuses a registration for this id that arrives
                // after the timeout.
                m_mapId2TimedOutSlaveIds.Add(strSlaveId, true);
                throw new TimeOutException("timeout while waiting for child process to register");
            }
            return theSlave;
        }

        internal void awaitSlaveUnregistered(string strSlaveId, int slaveUnregisterTimeout)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("awaitSlaveRegistered( '"+strSlaveId+"', "+
                             slaveUnregisterTimeout+")");
            }
            
            DateTime timeOutTime =
                DateTime.Now + TimeSpan.FromMilliseconds(slaveUnregisterTimeout);
            try {
                // The reverse of the registration wait: loops while the id is still present.
                while (m_mapId2Slave.ContainsKey(strSlaveId) && m_Cond.AwaitUntil(timeOutTime)) {}
            }
            catch (System.Threading.ThreadInterruptedException ex)
            {
                if (logger.IsErrorEnabled)
                    logger.Error("InterruptedException : "+ex);
            }
            // No id is recorded here on timeout; an id that is still present just raises
            // TimeOutException.
            if (m_mapId2Slave.ContainsKey(strSlaveId)) {
                throw new TimeOutException("timeout while waiting for child process to unregister");
            }
        }
    }
}
